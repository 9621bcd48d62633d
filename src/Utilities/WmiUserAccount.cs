using System;
using System.Management;
using System.Xml.Serialization;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    [XmlRoot("UserAccount")]
    public class WmiUserAccount
    {
        [XmlIgnore]
        private readonly static object InstanceLock = new object();
        [XmlIgnore]
        private static IWmiUserAccount _instance = null;
        [XmlIgnore]
        public static IWmiUserAccount Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (_instance != null)
                        return _instance;

                    // Operating System Independent
                    Platform.Family osFamily = Platform.Instance.Family;

                    _instance = new WmiUserAccountWindows();

                    // Return instance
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

        public WmiUserAccount()
        {
            // NOTE: Set things to be non-null by default to avoid some of the hassle that consuming
            // applications might encounter. This is left up to the application to null-check strings,
            // since there isn't a reliable way to tell if a property is or isn't null otherwise.
            // If you don't want these set to empty strings by default, you can remove these lines
            this.Domain = string.Empty;
            this.UserName = string.Empty;
            this.SID = string.Empty;
            this.IsLocalAccount = false;
        }

        [XmlAttribute]
        public string Domain { get; set; }
        [XmlAttribute]
        public string UserName { get; set; }
        [XmlAttribute]
        public string SID { get; set; }
        [XmlAttribute]
        public bool IsLocalAccount { get; set; }

        public static WmiUserAccount Discover(string domain, string userName)
        {
            return Instance.Discover(domain, userName);
        }

        public static WmiUserAccount Discover(string computerName, string domain, string userName)
        {
            return Instance.Discover(computerName, domain, userName);
        }
    }

    public class WmiUserAccountWindows : IWmiUserAccount
    {
        public WmiUserAccount Discover(string domain, string userName)
        {
            return this.Discover(".", domain, userName);
        }

        public WmiUserAccount Discover(string computerName, string domain, string userName)
        {
            WmiUserAccount account = new WmiUserAccount();
            using (WmiHelper wmi = new WmiHelper(@"root\cimv2", "Win32_UserAccount", computerName))
            {
                if (wmi.Collection != null)
                {
                    //NOTE: Can't use a query with indexed fields because the Domain field is a foreign key that ISN'T indexed.
                    foreach (var item in wmi.Collection)
                    {
                        if (string.Compare(WmiExtractionHelpers.ExtractString(item, "Domain"), domain, StringComparison.OrdinalIgnoreCase) == 0 &&
                            string.Compare(WmiExtractionHelpers.ExtractString(item, "Name"), userName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            account.Domain = domain;
                            account.UserName = userName;
                            account.SID = WmiExtractionHelpers.ExtractString(item, "SID");
                            account.IsLocalAccount = WmiExtractionHelpers.ExtractBool(item, "LocalAccount");
                            break;
                        }
                    }
                }
            }
            return account;
        }
    }
}
