using System.Runtime.InteropServices;

namespace Torritix.Remediation.Agent.Common.PathIntegrity
{
    /// <summary>
    /// The REPARSE_DATA_BUFFER structure contains reparse point data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ReparseDataBuffer
    {
        /// <summary>
        /// The reparse point tag. The tag uniquely identifies the owner of the reparse point.
        /// </summary>
        public uint ReparseTag;
        /// <summary>
        /// The size, in bytes, of the reparse data
        /// </summary>
        internal ushort ReparseDataLength;
        /// <summary>
        /// Reserved; do not use.
        /// </summary>
        internal ushort Reserved;
        /// <summary>
        /// Offset, in bytes, of the substitute name string in the PathBuffer array.
        /// </summary>
        public ushort SubstituteNameOffset;
        /// <summary>
        /// Length, in bytes, of the substitute name string.
        /// </summary>
        public ushort SubstituteNameLength;
        /// <summary>
        /// Offset, in bytes, of the print name string in the PathBuffer array.
        /// </summary>
        internal ushort PrintNameOffset;
        /// <summary>
        /// Length, in bytes, of the print name string.
        /// </summary>
        internal ushort PrintNameLength;
        /// <summary>
        /// Reserved; do not use.
        /// </summary>
        internal uint Flags;
        /// <summary>
        /// Buffer that contains an array of Unicode characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x3FF0)]
        public byte[] PathBuffer;  // 16368

        /// <summary>
        /// Buffer that contains associated reparse point data.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x0800)]//2048
        internal byte[] DataBuffer;
    }
}
