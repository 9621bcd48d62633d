using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Torritix.Remediation.Agent.Common.Interop
{
    /// <summary>
    /// Creates a wrapper to the Powrprof.dll and Secur32.dll for use by clent
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// Registers to receive power event notifications.
        /// </summary>
        /// <param name="p_flags"></param>
        /// <param name="p_recipient"></param>
        /// <param name="p_registrationHandle"></param>
        /// <returns></returns>
        [DllImport("Powrprof.dll", SetLastError = true)]
        internal static extern uint PowerRegisterSuspendResumeNotification(uint p_flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS p_recipient, ref IntPtr p_registrationHandle);

        /// <summary>
        /// Cancels notifications previously registered by calling PowerRegisterSuspendResumeNotification.
        /// </summary>
        /// <param name="p_registrationHandle"></param>
        /// <returns></returns>
        [DllImport("Powrprof.dll", SetLastError = true)]
        internal static extern uint PowerUnregisterSuspendResumeNotification(IntPtr p_registrationHandle);

        /// <summary>
        /// Registers to receive power setting notifications.
        /// </summary>
        /// <param name="settingGuid"></param>
        /// <param name="flags"></param>
        /// <param name="recipient"></param>
        /// <param name="registrationHandle"></param>
        /// <returns></returns>
        [DllImport("Powrprof.dll", SetLastError = true)]
        internal static extern int PowerSettingRegisterNotification(ref Guid settingGuid, uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, ref IntPtr registrationHandle);

        /// <summary>
        /// Cancels notifications previously registered by calling PowerSettingRegisterNotification.
        /// </summary>
        /// <param name="registrationHandle"></param>
        /// <returns></returns>
        [DllImport("Powrprof.dll", SetLastError = true)]
        internal static extern int PowerSettingUnregisterNotification(IntPtr registrationHandle);

        /// <summary>
        /// Gets the current Logon Session
        /// </summary>
        /// <param name="LogonSessionCount"></param>
        /// <param name="LogonSessionList"></param>
        /// <returns></returns>
        [DllImport("Secur32.dll", SetLastError = true)]
        public static extern uint LsaEnumerateLogonSessions(out ulong LogonSessionCount, out IntPtr LogonSessionList);

        /// <summary>
        /// Free the Logon Session
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        [DllImport("Secur32.dll")]
        public static extern uint LsaFreeReturnBuffer(IntPtr buffer);

        /// <summary>
        /// Gets the Logon ession data
        /// </summary>
        /// <param name="luid"></param>
        /// <param name="ppLogonSessionData"></param>
        /// <returns></returns>
        [DllImport("Secur32.dll")]
        public static extern uint LsaGetLogonSessionData(IntPtr luid, out IntPtr ppLogonSessionData);

        /// <summary>
        /// Retrieves the connected state of the local system.
        /// </summary>
        /// <param name="lpdwFlags"></param>
        /// <param name="dwReserved"></param>
        /// <returns></returns>
        [DllImport("wininet.dll", SetLastError = true)]
        internal static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        /// <summary>
        /// Attempts to make a connection to the Internet.
        /// </summary>
        /// <param name="dwReserved"></param>
        /// <returns></returns>
        [DllImport("wininet.dll", SetLastError = true)]
        internal static extern uint InternetAttemptConnect(uint dwReserved);
    }
}
