/*
 * Logging wrappers over native calls for session users, internet connectivity, power notifications
 * and remote logon sessions. Each method takes an ILog.
 */
using Torritix.Client.Framework.Common;
using System;

namespace Torritix.Remediation.Agent.Common.Interop
{
    public interface IRemediationNativeMethods
    {
        bool GetUsernameBySessionId(ILog log, uint sessionId, out string username, out string domainname);

        /// <summary>
        /// Unlike GetUsernameBySessionId, this method returns no success flag.
        /// </summary>
        void GetUserSIDAndUPNBySessionId(ILog log, uint sessionId, out string sid, out string upn);

        bool InternetGetConnectedState(ILog log);
        bool InternetAttemptConnect(ILog log);

        /// <summary>
        /// Each register method returns a handle that must be passed to the matching unregister
        /// method, which reports success as a bool.
        /// </summary>
        IntPtr PowerRegisterSuspendResumeNotification(ILog log, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS p_registrationParams);

        bool PowerUnregisterSuspendResumeNotification(ILog log,IntPtr p_registrationHandle);

        IntPtr PowerSettingRegisterNotification(ILog log,
            ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS p_registrationParams,
            ref Guid PowerSettingGuid);

        bool PowerSettingUnregisterNotification(ILog log,IntPtr handle);

        bool RemoteLogonSessionsArePresent(ILog log);
    }
}
