/*
 * Sequential 64-bit locally unique id, with the low half stored first.
 */
using System.Runtime.InteropServices;

namespace Torritix.Remediation.Agent.Common.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct LUID
    {
        public uint LowPart;
        public uint HighPart;
    }
}
