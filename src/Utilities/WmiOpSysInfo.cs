/*
 * Reads the Win32_OperatingSystem WMI class on the local or a named machine into an
 * XML-serializable record of OS caption, version, architecture, serial number, organization,
 * registered user, install date and last boot time. Static Discover calls on WmiOpSysInfo forward
 * to an IWmiOpSysInfo kept under a lock and created on first use. WmiOpSysInfoWindows fills a new
 * record from the first WMI result, or returns null when there is none.
 */
using System;
using System.Management;
using System.Xml.Serialization;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.Utilities;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    [XmlRoot("OperatingSystem")]
    public class WmiOpSysInfo
    {
        [XmlIgnore]
        private readonly static object InstanceLock = new object();
        [XmlIgnore]
        private static IWmiOpSysInfo _instance = null;
        [XmlIgnore]
        public static IWmiOpSysInfo Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (_instance != null)
                        return _instance;

                    // Operating System Independent
                    Platform.Family osFamily = Platform.Instance.Family;

                    // With no implementation set, the Windows WMI one is always built; a value
                    // assigned through the setter takes its place for all later static calls.
                    _instance = new WmiOpSysInfoWindows();
                    
                    return _instance;
                }
            }
            set
            {
                lock (InstanceLock)
                {
                    _instance = value;
                }
            }
        }

        public WmiOpSysInfo()
        {
            // NOTE: Set things to be non-null by default to avoid some of the hassle that consuming
            // applications might encounter. This is left up to the application to null-check strings,
            // since there isn't a reliable way to tell if a property is or isn't null otherwise.
            // If you don't want these set to empty strings by default, you can remove these lines
            this.Name = string.Empty;
            this.Version = string.Empty;
            this.Architecture = string.Empty;
            this.SerialNumber = string.Empty;
            this.Organization = string.Empty;
            this.RegisteredUser = string.Empty;
            // new DateTime() is DateTime.MinValue, so an unfilled record carries that value rather
            // than null, and callers must compare against it to detect missing dates.
            this.InstallDate = new DateTime();
            this.LastBootTime = new DateTime();
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Version { get; set; }
        [XmlAttribute]
        public string Architecture { get; set; }
        [XmlAttribute]
        public string SerialNumber { get; set; }
        [XmlAttribute]
        public string Organization { get; set; }
        [XmlAttribute]
        public string RegisteredUser { get; set; }
        [XmlAttribute]
        public DateTime InstallDate { get; set; }
        [XmlAttribute]
        public DateTime LastBootTime { get; set; }

        public static WmiOpSysInfo Discover()
        {
            return Instance.Discover();
        }

        public static WmiOpSysInfo Discover(string computerName)
        {
            return Instance.Discover(computerName);
        }
    }

    public class WmiOpSysInfoWindows : IWmiOpSysInfo
    {
        public WmiOpSysInfo Discover()
        {
            // The dot is the WMI name for the local machine.
            return this.Discover(".");
        }

        public WmiOpSysInfo Discover(string computerName)
        {
            using (WmiHelper wmi = new WmiHelper(@"root\cimv2", "Win32_OperatingSystem", computerName))
            {
                // A null collection leaves the enumerator null, which using tolerates, so the
                // method falls through to return null.
                using (ManagementObjectCollection.ManagementObjectEnumerator moEnumerator = wmi.Collection?.GetEnumerator())
                {
                    // Several names differ from the WMI ones: Name comes from Caption,
                    // Architecture from OSArchitecture and LastBootTime from LastBootUpTime, and
                    // the two dates go through WmiHelper.GetDateTime instead of GetProp.
                    if (moEnumerator != null && moEnumerator.MoveNext())
                        return new WmiOpSysInfo()
                        {
                            Name = WmiHelper.GetProp(moEnumerator.Current, "Caption"),
                            Version = WmiHelper.GetProp(moEnumerator.Current, "Version"),
                            SerialNumber = WmiHelper.GetProp(moEnumerator.Current, "SerialNumber"),
                            Organization = WmiHelper.GetProp(moEnumerator.Current, "Organization"),
                            Architecture = WmiHelper.GetProp(moEnumerator.Current, "OSArchitecture"),
                            RegisteredUser = WmiHelper.GetProp(moEnumerator.Current, "RegisteredUser"),
                            InstallDate = WmiHelper.GetDateTime(moEnumerator.Current, "InstallDate"),
                            LastBootTime = WmiHelper.GetDateTime(moEnumerator.Current, "LastBootUpTime"),
                        };
                }
            }

            // Null means no operating-system object came back, so callers must check before
            // reading fields.
            return null;
        }
    }
}
