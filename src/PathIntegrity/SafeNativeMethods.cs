using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Torritix.Remediation.Agent.Common.PathIntegrity
{
    /// <summary>
    /// Native windows API calls
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal class SafeNativeMethods
    {
        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa363858(v=vs.85).aspx
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeFileHandle kernel32_CreateFile(
        [MarshalAs(UnmanagedType.LPWStr)]string lpFileName,
           UInt32 dwDesiredAccess,
           FileShare dwShareMode,
           IntPtr lpSecurityAttributes,
           FileMode dwCreationDisposition,
           UInt32 dwFlagsAndAttributes,
           IntPtr hTemplateFile);

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa363216(v=vs.85).aspx
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool kernel32_DeviceIoControl(
            SafeFileHandle hDevice,
            UInt32 dwIoControlCode,
            IntPtr lpInBuffer, UInt32 nInBufferSize,
            IntPtr lpOutBuffer, UInt32 nOutBufferSize,
            out UInt32 lpBytesReturned,
            IntPtr lpOverlapped);
    };
}
