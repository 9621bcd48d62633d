/*
 * Tests RemediationNativeMethods with FakeLsa passed in as its native wrapper, so the test itself
 * answers the LSA and power calls. FakeLsa keeps logon sessions in a list:
 * LsaEnumerateLogonSessions hands out an unmanaged array of LUIDs whose LowPart is each session's
 * index, and LsaGetLogonSessionData turns such a LUID back into a freshly allocated session
 * record. Both count each buffer they allocate in Allocated, and LsaFreeReturnBuffer counts each
 * release in Freed, so a test can check that every buffer handed out was freed. The power calls
 * return PowerResult with the fixed handles 42 and 43, so one field switches them all between
 * success and failure.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torritix.Remediation.Agent.Common.Interop;
using Xunit;

namespace Torritix.Remediation.Agent.Common.Tests
{
    public class RemediationNativeMethodsTests
    {
        /// <summary>
        /// Answers the LSA calls from a list of logon sessions laid out in unmanaged memory, as
        /// Secur32.dll would, and counts the buffers freed.
        /// </summary>
        private sealed class FakeLsa : IRemediationSafeNativeMethodsWrapper
        {
            /// <summary>
            /// The position in this list is the LowPart of the LUID handed out for a session, which
            /// is how LsaGetLogonSessionData finds the session again.
            /// </summary>
            private readonly List<SECURITY_LOGON_SESSION_DATA> _sessions = new List<SECURITY_LOGON_SESSION_DATA>();
            public int Allocated, Freed;
            /// <summary>
            /// Result code of all four power calls; 0 counts as success, and a test sets 5 to make
            /// them fail.
            /// </summary>
            public uint PowerResult;

            public void AddSession(uint session, SECURITY_LOGON_TYPE type, string user, string domain, string sid, string upn)
            {
                IntPtr sidPtr = IntPtr.Zero;
                if (sid != null)
                {
                    // Binary SID: revision, sub-authority count, 6-byte big-endian authority, sub-authorities.
                    string[] parts = sid.Split('-');
                    // For S-1-5-21-1-2-3-1001 the parts are S, 1, 5, 21, 1, 2, 3 and 1001, which
                    // give revision 1, five sub-authorities and a 28-byte buffer. Authority 5 goes
                    // in the buffer's eighth byte, and 21, 1, 2, 3 and 1001 follow as four-byte
                    // values in the machine's byte order. Only the authority's low byte is set, so
                    // authorities above 255 do not fit.
                    byte[] binary = new byte[8 + 4 * (parts.Length - 3)];
                    binary[0] = byte.Parse(parts[1]);
                    binary[1] = (byte)(parts.Length - 3);
                    binary[7] = byte.Parse(parts[2]);
                    for (int i = 3; i < parts.Length; i++)
                    {
                        BitConverter.GetBytes(uint.Parse(parts[i])).CopyTo(binary, 8 + 4 * (i - 3));
                    }
                    sidPtr = Marshal.AllocHGlobal(binary.Length);
                    Marshal.Copy(binary, 0, sidPtr, binary.Length);
                }
                _sessions.Add(new SECURITY_LOGON_SESSION_DATA
                {
                    Session = session, LogonType = type, Username = Lsa(user), LoginDomain = Lsa(domain), Upn = Lsa(upn), PSiD = sidPtr
                });
            }

            /// <summary>
            /// Length and MaximumLength count bytes, two per UTF-16 character with no terminator:
            /// alice gives 10 and the empty UPN gives 0.
            /// </summary>
            private static LSA_UNICODE_STRING Lsa(string text) => new LSA_UNICODE_STRING
            {
                Length = (ushort)(text.Length * 2), MaximumLength = (ushort)(text.Length * 2), buffer = Marshal.StringToHGlobalUni(text)
            };

            public uint LsaEnumerateLogonSessions(out ulong logonSessionCount, out IntPtr logonSessionListPtr)
            {
                logonSessionCount = (ulong)_sessions.Count;
                // Room for at least one LUID is allocated, so an empty session list still yields a
                // buffer the caller can free, while the count reported stays 0.
                logonSessionListPtr = Marshal.AllocHGlobal(Marshal.SizeOf<LUID>() * Math.Max(1, _sessions.Count));
                for (int i = 0; i < _sessions.Count; i++)
                {
                    Marshal.StructureToPtr(new LUID { LowPart = (uint)i }, IntPtr.Add(logonSessionListPtr, i * Marshal.SizeOf<LUID>()), false);
                }
                Allocated++;
                return 0;
            }

            public uint LsaGetLogonSessionData(IntPtr luidPtr, out IntPtr logonSessionDataPtr)
            {
                var luid = Marshal.PtrToStructure<LUID>(luidPtr);
                logonSessionDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf<SECURITY_LOGON_SESSION_DATA>());
                // StructureToPtr copies the session record with its pointer fields as they are, so
                // the strings and the SID stay shared, and freeing this buffer releases only the
                // record.
                Marshal.StructureToPtr(_sessions[(int)luid.LowPart], logonSessionDataPtr, false);
                Allocated++;
                return 0;
            }

            /// <summary>
            /// Frees buffers from both LSA calls and counts each one, for comparison with
            /// Allocated.
            /// </summary>
            public uint LsaFreeReturnBuffer(IntPtr buffer)
            {
                Marshal.FreeHGlobal(buffer);
                Freed++;
                return 0;
            }

            public uint PowerRegisterSuspendResumeNotification(uint p_flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS p_recipient, ref IntPtr p_registrationHandle)
            {
                p_registrationHandle = new IntPtr(42);
                return PowerResult;
            }

            public uint PowerUnregisterSuspendResumeNotification(IntPtr p_registerationHandle) => PowerResult;

            public int PowerSettingRegisterNotification(ref Guid settingGuid, uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, ref IntPtr registrationHandle)
            {
                registrationHandle = new IntPtr(43);
                return (int)PowerResult;
            }

            public int PowerSettingUnregisterNotification(IntPtr registrationHandle) => (int)PowerResult;
        }

        [Fact]
        public void SessionUser_SidAndUpn_ComeFromTheInteractiveLogonOfThatSession()
        {
            var lsa = new FakeLsa();
            lsa.AddSession(1, SECURITY_LOGON_TYPE.Service, "svc", "NT AUTHORITY", "S-1-5-18", "");
            lsa.AddSession(2, SECURITY_LOGON_TYPE.Interactive, "alice", "CORP", "S-1-5-21-1-2-3-1001", "alice@corp.example");
            var native = new RemediationNativeMethods(lsa);
            var log = new TestLog();

            Assert.True(native.GetUsernameBySessionId(log, 2, out string user, out string domain));
            Assert.Equal(("alice", "CORP"), (user, domain));
            native.GetUserSIDAndUPNBySessionId(log, 2, out string sid, out string upn);
            Assert.Equal(("S-1-5-21-1-2-3-1001", "alice@corp.example"), (sid, upn));
            // Session 1 has only a Service logon, so no user is found for it: the call returns
            // false and leaves user null.
            Assert.False(native.GetUsernameBySessionId(log, 1, out user, out _));
            Assert.Null(user);
            // Every buffer from the enumerations and session lookups of all three calls must have
            // been freed.
            Assert.Equal(lsa.Allocated, lsa.Freed);
        }

        [Fact]
        public void RemoteLogonSessions_ArePresentOnlyWithARemoteInteractiveLogon()
        {
            var lsa = new FakeLsa();
            lsa.AddSession(1, SECURITY_LOGON_TYPE.Interactive, "alice", "CORP", null, "");
            var native = new RemediationNativeMethods(lsa);
            Assert.False(native.RemoteLogonSessionsArePresent(new TestLog()));

            // Session 3 is added after RemediationNativeMethods was built, and the next call sees
            // it, so the sessions are enumerated anew on each call.
            lsa.AddSession(3, SECURITY_LOGON_TYPE.RemoteInteractive, "bob", "CORP", null, "");
            Assert.True(native.RemoteLogonSessionsArePresent(new TestLog()));
        }

        [Fact]
        public void PowerNotifications_ReturnTheHandle_OrZeroAndFalseOnFailure()
        {
            var lsa = new FakeLsa();
            var native = new RemediationNativeMethods(lsa);
            var parameters = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS();
            var setting = Guid.NewGuid();

            Assert.Equal(new IntPtr(42), native.PowerRegisterSuspendResumeNotification(new TestLog(), ref parameters));
            Assert.Equal(new IntPtr(43), native.PowerSettingRegisterNotification(new TestLog(), ref parameters, ref setting));
            Assert.True(native.PowerUnregisterSuspendResumeNotification(new TestLog(), new IntPtr(42)));

            // With a nonzero result each call fails: the register call returns IntPtr.Zero and the
            // unregister call returns false, and each failure logs one error, two in all.
            lsa.PowerResult = 5;
            var log = new TestLog();
            Assert.Equal(IntPtr.Zero, native.PowerRegisterSuspendResumeNotification(log, ref parameters));
            Assert.False(native.PowerSettingUnregisterNotification(log, new IntPtr(43)));
            Assert.Equal(2, log.Errors.Count);
        }
    }
}
