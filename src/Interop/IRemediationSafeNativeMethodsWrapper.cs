/*
 * Raw Win32 signatures for power notification registration and LSA logon session enumeration,
 * returning numeric status codes.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace Torritix.Remediation.Agent.Common.Interop
{
    public interface IRemediationSafeNativeMethodsWrapper
    {
        /// <summary>
        /// The registration handle comes back through the ref parameter, not through the return
        /// value.
        /// </summary>
        uint PowerRegisterSuspendResumeNotification(
            uint p_flags,
            ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS p_recipient,
            ref IntPtr p_registrationHandle);

        uint PowerUnregisterSuspendResumeNotification(IntPtr p_registerationHandle);

        int PowerSettingRegisterNotification(
            ref Guid settingGuid,
            uint flags,
            ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient,
            ref IntPtr registrationHandle);

        int PowerSettingUnregisterNotification(IntPtr registrationHandle);

        /// <summary>
        /// Buffers from LsaEnumerateLogonSessions and LsaGetLogonSessionData must be released with
        /// LsaFreeReturnBuffer.
        /// </summary>
        uint LsaEnumerateLogonSessions(out ulong logonSessionCount, out IntPtr logonSessionListPtr);

        uint LsaFreeReturnBuffer(IntPtr buffer);

        uint LsaGetLogonSessionData(IntPtr luidPtr, out IntPtr logonSessionDataPtr);
    }
}
