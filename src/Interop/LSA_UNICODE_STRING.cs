/*
 * Sequential LSA counted string. Length is in bytes, and the buffer may not be null-terminated.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Remediation.Agent.Common.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct LSA_UNICODE_STRING
    {
        public UInt16 Length;
        public UInt16 MaximumLength;
        public IntPtr buffer;
    }
}
