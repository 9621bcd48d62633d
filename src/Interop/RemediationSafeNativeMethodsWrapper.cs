/*
 * Forwards each Powrprof power-notification call and each LSA logon-session call unchanged to the
 * declarations in SafeNativeMethods, returning their status codes as they are. As an instance
 * behind IRemediationSafeNativeMethodsWrapper, it is what RemediationNativeMethods.Instance uses,
 * and RemediationNativeMethods' constructor accepts another implementation in its place.
 */
using System;

namespace Torritix.Remediation.Agent.Common.Interop
{
    /// <summary>
    /// Passes each call on to the native methods of Powrprof.dll and Secur32.dll.
    /// </summary>
    public class RemediationSafeNativeMethodsWrapper : IRemediationSafeNativeMethodsWrapper
    {
        public uint PowerRegisterSuspendResumeNotification(uint p_flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS p_recipient, ref IntPtr p_registrationHandle)
        {
            return SafeNativeMethods.PowerRegisterSuspendResumeNotification(p_flags, ref p_recipient, ref p_registrationHandle);
        }

        public uint PowerUnregisterSuspendResumeNotification(IntPtr p_registerationHandle)
        {
            return SafeNativeMethods.PowerUnregisterSuspendResumeNotification(p_registerationHandle);
        }

        public int PowerSettingRegisterNotification(ref Guid settingGuid, uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, ref IntPtr registrationHandle)
        {
            return SafeNativeMethods.PowerSettingRegisterNotification(ref settingGuid, flags, ref recipient, ref registrationHandle);
        }

        public int PowerSettingUnregisterNotification(IntPtr registrationHandle)
        {
            return SafeNativeMethods.PowerSettingUnregisterNotification(registrationHandle);
        }

        /// <summary>
        /// The list it returns must be released with LsaFreeReturnBuffer; RemediationNativeMethods
        /// does this in a finally block.
        /// </summary>
        public uint LsaEnumerateLogonSessions(out ulong logonSessionCount, out IntPtr logonSessionListPtr)
        {
            return SafeNativeMethods.LsaEnumerateLogonSessions(out logonSessionCount, out logonSessionListPtr);
        }

        public uint LsaFreeReturnBuffer(IntPtr buffer)
        {
            return SafeNativeMethods.LsaFreeReturnBuffer(buffer);
        }

        /// <summary>
        /// Each session data buffer returned here must also be released with LsaFreeReturnBuffer by
        /// the caller.
        /// </summary>
        public uint LsaGetLogonSessionData(IntPtr luidPtr, out IntPtr logonSessionDataPtr)
        {
            return SafeNativeMethods.LsaGetLogonSessionData(luidPtr, out logonSessionDataPtr);
        }
    }
}
