/*
 * Answers questions about logon sessions, network state and power notifications through Windows
 * native calls. Every logon-session query goes through FindLogonSession, which enumerates sessions
 * through the injected wrapper, marshals each session's data and hands it to a predicate that both
 * filters the session and copies values into locals of the calling method; the first session the
 * predicate accepts ends the walk. The power methods pass the callback flag to the wrapper and
 * turn a non-zero status into a logged error with a zero handle or false. The two wininet checks
 * call SafeNativeMethods directly rather than the wrapper, so a different wrapper does not replace
 * them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Torritix.Client.Framework.Common;

namespace Torritix.Remediation.Agent.Common.Interop
{
    /// <summary>
    /// Native calls of the remediation agent: logon sessions through the LSA, network state through
    /// wininet and power notifications through Powrprof.
    /// </summary>
    public class RemediationNativeMethods : IRemediationNativeMethods
    {
        /// <summary>
        /// Passed as the flags of both registrations; this is DEVICE_NOTIFY_CALLBACK, which tells
        /// Powrprof that the recipient structure holds a callback rather than a window handle.
        /// </summary>
        private const uint DeviceNotifyCallback = 2;

        private readonly IRemediationSafeNativeMethodsWrapper _nativeMethods;

        /// <summary>
        /// The shared default instance, built on the real wrapper; the constructor takes another
        /// wrapper implementation instead.
        /// </summary>
        public static IRemediationNativeMethods Instance { get; } = new RemediationNativeMethods(new RemediationSafeNativeMethodsWrapper());

        public RemediationNativeMethods(IRemediationSafeNativeMethodsWrapper nativeMethods)
        {
            _nativeMethods = nativeMethods;
        }

        /// <summary>
        /// Returns true only for an interactive session with this id and a non-empty user name. If
        /// a matching session has an empty name, the walk goes on, so on false the outputs can hold
        /// that session's empty values rather than null.
        /// </summary>
        public bool GetUsernameBySessionId(ILog log, uint sessionId, out string username, out string domainname)
        {
            string user = null, domain = null;
            // The lambda fills locals because C# does not allow out parameters to be captured in a
            // lambda; they are copied to the outputs afterwards.
            bool found = FindLogonSession(log, data =>
            {
                if (data.Session != sessionId || !IsInteractive(data.LogonType))
                {
                    return false;
                }
                user = ReadLsaString(data.Username);
                domain = ReadLsaString(data.LoginDomain);
                return !string.IsNullOrEmpty(user);
            });
            username = user;
            domainname = domain;
            return found;
        }

        /// <summary>
        /// The first interactive session with this id and a non-null SID pointer wins; if none
        /// exists, both outputs stay null, and the UPN is an empty string when its buffer is null.
        /// </summary>
        public void GetUserSIDAndUPNBySessionId(ILog log, uint sessionId, out string sid, out string upn)
        {
            string userSid = null, userUpn = null;
            FindLogonSession(log, data =>
            {
                if (data.Session != sessionId || !IsInteractive(data.LogonType) || data.PSiD == IntPtr.Zero)
                {
                    return false;
                }
                userSid = ReadSid(data.PSiD);
                userUpn = ReadLsaString(data.Upn);
                return true;
            });
            sid = userSid;
            upn = userUpn;
        }

        public bool RemoteLogonSessionsArePresent(ILog log)
        {
            return FindLogonSession(log, data => data.LogonType == SECURITY_LOGON_TYPE.RemoteInteractive);
        }

        public bool InternetGetConnectedState(ILog log)
        {
            // The reserved argument must be 0; the returned connection flags are only logged.
            bool connected = SafeNativeMethods.InternetGetConnectedState(out int flags, 0);
            log?.Trace($"{nameof(InternetGetConnectedState)}: {connected}, flags {flags}");
            return connected;
        }

        public bool InternetAttemptConnect(ILog log)
        {
            uint result = SafeNativeMethods.InternetAttemptConnect(0);
            log?.Trace($"{nameof(InternetAttemptConnect)}: {result}");
            return result == 0;
        }

        public IntPtr PowerRegisterSuspendResumeNotification(ILog log, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS p_registrationParams)
        {
            IntPtr handle = IntPtr.Zero;
            // On failure the handle is left at zero and zero is returned, so callers must treat
            // IntPtr.Zero as "not registered".
            uint result = _nativeMethods.PowerRegisterSuspendResumeNotification(DeviceNotifyCallback, ref p_registrationParams, ref handle);
            if (result != 0)
            {
                log?.Error($"{nameof(PowerRegisterSuspendResumeNotification)}: failed with {result}");
                return IntPtr.Zero;
            }
            return handle;
        }

        public bool PowerUnregisterSuspendResumeNotification(ILog log, IntPtr p_registrationHandle)
        {
            uint result = _nativeMethods.PowerUnregisterSuspendResumeNotification(p_registrationHandle);
            if (result != 0)
            {
                log?.Error($"{nameof(PowerUnregisterSuspendResumeNotification)}: failed with {result}");
            }
            return result == 0;
        }

        public IntPtr PowerSettingRegisterNotification(ILog log, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS p_registrationParams, ref Guid PowerSettingGuid)
        {
            IntPtr handle = IntPtr.Zero;
            int result = _nativeMethods.PowerSettingRegisterNotification(ref PowerSettingGuid, DeviceNotifyCallback, ref p_registrationParams, ref handle);
            if (result != 0)
            {
                log?.Error($"{nameof(PowerSettingRegisterNotification)}: failed with {result}");
                return IntPtr.Zero;
            }
            return handle;
        }

        public bool PowerSettingUnregisterNotification(ILog log, IntPtr handle)
        {
            int result = _nativeMethods.PowerSettingUnregisterNotification(handle);
            if (result != 0)
            {
                log?.Error($"{nameof(PowerSettingUnregisterNotification)}: failed with {result}");
            }
            return result == 0;
        }

        private static bool IsInteractive(SECURITY_LOGON_TYPE logonType)
        {
            return logonType == SECURITY_LOGON_TYPE.Interactive || logonType == SECURITY_LOGON_TYPE.RemoteInteractive;
        }

        private static string ReadLsaString(LSA_UNICODE_STRING value)
        {
            // LSA string lengths are counted in bytes and the buffer need not be null-terminated,
            // so the length is halved to get UTF-16 characters; for example, a Length of 10 reads
            // 5 characters.
            return value.buffer == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(value.buffer, value.Length / 2);
        }

        /// <summary>
        /// Formats a binary SID as S-revision-authority-subauthorities.
        /// </summary>
        private static string ReadSid(IntPtr sid)
        {
            // SID layout: byte 0 is the revision, byte 1 the sub-authority count, bytes 2 to 7 a
            // big-endian 48-bit authority, then 32-bit sub-authorities from offset 8. For example,
            // revision 1, authority bytes 0,0,0,0,0,5 and sub-authorities 32 and 544 give
            // S-1-5-32-544.
            long authority = 0;
            for (int i = 2; i < 8; i++)
            {
                authority = (authority << 8) | Marshal.ReadByte(sid, i);
            }
            var text = new StringBuilder($"S-{Marshal.ReadByte(sid)}-{authority}");
            for (int i = 0; i < Marshal.ReadByte(sid, 1); i++)
            {
                // The cast to uint keeps sub-authorities above int.MaxValue positive, and
                // ReadInt32 uses the machine's byte order, which matches how the SID stores them.
                text.Append('-').Append((uint)Marshal.ReadInt32(sid, 8 + 4 * i));
            }
            return text.ToString();
        }

        /// <summary>
        /// Walks the logon sessions until the predicate accepts one.
        /// </summary>
        private bool FindLogonSession(ILog log, Func<SECURITY_LOGON_SESSION_DATA, bool> predicate)
        {
            // When the enumeration reports zero sessions, the loop is skipped and the result is
            // false.
            uint status = _nativeMethods.LsaEnumerateLogonSessions(out ulong count, out IntPtr list);
            if (status != 0)
            {
                log?.Error($"LsaEnumerateLogonSessions failed with {status}");
                return false;
            }

            try
            {
                for (ulong i = 0; i < count; i++)
                {
                    // The LUIDs lie in one contiguous array, so entry i starts i times the LUID
                    // size from the list start; for example, index 3 is at byte 24.
                    IntPtr luid = IntPtr.Add(list, (int)i * Marshal.SizeOf<LUID>());
                    // A session whose data cannot be read is skipped rather than ending the walk.
                    if (_nativeMethods.LsaGetLogonSessionData(luid, out IntPtr dataPtr) != 0 || dataPtr == IntPtr.Zero)
                    {
                        continue;
                    }

                    try
                    {
                        // PtrToStructure copies the struct, but its string and SID fields still
                        // point into the buffer at dataPtr, so the predicate must read them before
                        // the finally block frees that buffer.
                        if (predicate(Marshal.PtrToStructure<SECURITY_LOGON_SESSION_DATA>(dataPtr)))
                        {
                            return true;
                        }
                    }
                    finally
                    {
                        // Freed on every path, whether the predicate accepts, rejects or throws.
                        _nativeMethods.LsaFreeReturnBuffer(dataPtr);
                    }
                }
            }
            finally
            {
                // The session list is freed on every exit once enumeration has succeeded; it is
                // not touched when enumeration fails.
                _nativeMethods.LsaFreeReturnBuffer(list);
            }
            return false;
        }
    }
}
