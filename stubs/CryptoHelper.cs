// Stand-in for the agent framework's CryptoHelper and HashType (Torritix.Client.Framework.Security):
// random bytes from the system's generator and hashes from .NET's own algorithms.
using System;
using System.Security.Cryptography;

namespace Torritix.Client.Framework.Security
{
    public enum HashType
    {
        SHA256
    }

    public static class CryptoHelper
    {
        public static byte[] GenerateRandomBytes(int length)
        {
            return RandomNumberGenerator.GetBytes(length);
        }

        /// <summary>
        /// Hashes the data; with clearData the input is wiped once hashed.
        /// </summary>
        public static byte[] GenerateHashBytes(byte[] data, HashType hashType, bool clearData)
        {
            byte[] hash = hashType switch
            {
                HashType.SHA256 => SHA256.HashData(data),
                _ => throw new ArgumentOutOfRangeException(nameof(hashType))
            };
            if (clearData)
            {
                Array.Clear(data);
            }
            return hash;
        }
    }
}
