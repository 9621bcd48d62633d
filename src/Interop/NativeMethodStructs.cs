using System;
using System.Runtime.InteropServices;

namespace Torritix.Remediation.Agent.Common.Interop
{
    /// <summary>
    /// Container for Interop call to recieve PBT_POWERSETTINGCHANGE
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa372719(v=vs.85).aspx
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct POWERBROADCAST_SETTING
    {
        /// <summary>
        /// The power setting. This parameter can be one of the following values.
        /// </summary>
        public Guid PowerSetting;

        /// <summary>
        /// The length of the Data member, in bytes.
        /// </summary>
        public uint DataLength;

        /// <summary>
        /// The setting value, whose format depends on the type. For more information, see PowerSettingRegisterNotification.
        /// </summary>
        public byte Data;
    }

    public enum SECURITY_LOGON_TYPE : uint
    {
        ///<summary>
        /// Undefined Logon Type
        /// </summary>
        UndefinedLogonType = 0,
        /// <summary>
        /// Local Logon
        /// </summary>
        Interactive = 2,
        /// <summary>
        /// Network Logon
        /// </summary>
        Network = 3,
        /// <summary>
        /// Batch Logon
        /// </summary>
        Batch = 4,
        /// <summary>
        /// Service Logon
        /// </summary>
        Service = 5,
        /// <summary>
        /// Proxy Logon
        /// </summary>
        Proxy = 6,
        /// <summary>
        /// Unlocked Logon
        /// </summary>
        Unlock = 7,
        /// <summary>
        /// Network logon with cleartext, This support is for IIS only.
        /// Windows never caches network cleartext logons. For IIS, the basic authentication package sets Cleartext network logons to
        /// Type 3 (Network) or Type 8 (NetworkCleartext) logons with a clear text password. With type 8,
        /// Local Security Authority (LSA) authentication packages store the password.
        /// </summary>
        NetworkCleartext = 8,
        /// <summary>
        /// This logon type allows the caller to clone its current token and specify new credentials for outbound connections.
        /// The new logon session has the same local identifier but uses different credentials for other network connections.
        /// The NewCredentials logon type uses the NewCredentials security package. NewCredentials is supported by the Negotiate security package
        /// </summary>
        NewCredentials = 9,
        /// <summary>
        /// Terminal Services, this logon type is for when a user connects by using the Remote Desktop client
        /// </summary>
        RemoteInteractive = 10,
        /// <summary>
        /// Logon is cached for previously logged on user. (Local machine and Domain logons are cached)
        /// </summary>
        CachedInteractive = 11,
        /// <summary>
        /// Cached remote interactive, similar to CachedInteractive, but for RemoteInteractive logon.
        /// </summary>
        CachedRemoteInteractive = 12,
        /// <summary>
        /// Cached unlock, cached logon type for a previously usedr's unlock of their machine.
        /// </summary>
        CachedUnlock = 13
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_LOGON_SESSION_DATA
    {
        public UInt32 Size;
        public LUID LoginID;
        public LSA_UNICODE_STRING Username;
        public LSA_UNICODE_STRING LoginDomain;
        public LSA_UNICODE_STRING AuthenticationPackage;
        public SECURITY_LOGON_TYPE LogonType;
        public UInt32 Session;
        public IntPtr PSiD;
        public UInt64 LoginTime;
        public LSA_UNICODE_STRING LogonServer;
        public LSA_UNICODE_STRING DnsDomainName;
        public LSA_UNICODE_STRING Upn;
    };
}
