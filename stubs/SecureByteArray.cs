// Stand-in for the agent framework's secure buffers (Torritix.Client.Framework.Security):
// SecureByteArray holds a copy of its bytes and PinnedArray<T> holds an array pinned in memory;
// both clear their contents when disposed.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Torritix.Client.Framework.Security
{
    public sealed class PinnedArray<T> : IDisposable where T : struct
    {
        private GCHandle _handle;

        public PinnedArray(int length)
        {
            Data = new T[length];
            _handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
        }

        public T[] Data { get; }

        public int Length => Data.Length;

        public void Dispose()
        {
            if (_handle.IsAllocated)
            {
                Array.Clear(Data);
                _handle.Free();
            }
        }
    }

    public sealed class SecureByteArray : IDisposable
    {
        private byte[] _data;

        public SecureByteArray(byte[] data)
        {
            _data = (byte[])(data ?? throw new ArgumentNullException(nameof(data))).Clone();
        }

        public PinnedArray<byte> ToDecryptedBytes(DataProtectionScope scope)
        {
            ObjectDisposedException.ThrowIf(_data == null, this);
            var bytes = new PinnedArray<byte>(_data.Length);
            Buffer.BlockCopy(_data, 0, bytes.Data, 0, _data.Length);
            return bytes;
        }

        public void Dispose()
        {
            if (_data != null)
            {
                Array.Clear(_data);
                _data = null;
            }
        }
    }
}
