/*
 * Holds firmware details (name, manufacturer, serial number, version, SMBIOS version) as an
 * XML-serializable record, and gives static Discover calls that pass through to a process-wide
 * IWmiBiosInfo provider. The provider is created on first use, under a lock that also guards the
 * setter, and the setter lets another implementation be put in its place.
 */
using System;
using System.Linq;
using System.Management;
using System.Xml.Serialization;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Wmi Bios Info Class
    /// </summary>
    [XmlRoot("BiosInfo")]
    public class WmiBiosInfo
    {
        /// <summary>
        /// Lock for the instance.
        /// </summary>
        [XmlIgnore]
        private static readonly object InstanceLock = new object();

        /// <summary>
        /// Instance of Wmi Bios Info Class
        /// </summary>
        [XmlIgnore]
        private static IWmiBiosInfo _instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="WmiBiosInfo"/> class.
        /// </summary>
        public WmiBiosInfo()
        {
            // Starting every property as an empty string means XmlSerializer writes each attribute
            // even when discovery fills nothing in, since it leaves out null string attributes.
            Name = string.Empty;
            Manufacturer = string.Empty;
            SerialNumber = string.Empty;
            Version = string.Empty;
            SMBiosVersion = string.Empty;
        }

        /// <summary>
        /// Gets or sets the Wmi Bios Info instance.
        /// </summary>
        [XmlIgnore]
        public static IWmiBiosInfo Instance
        {
            get
            {
                // The lock makes the create-on-first-use step thread-safe, so concurrent first
                // calls still produce one shared instance.
                lock (InstanceLock)
                {
                    if (_instance != null)
                        return _instance;

                    var currentDevicePlatform = Platform.Instance.Family;

                    // A WmiBiosInfoWindows provider is created whatever the platform family
                    // reports.
                    _instance = new WmiBiosInfoWindows();

                    return _instance;

                }
            }

            set
            {
                lock (InstanceLock)
                {
                    // A value set here replaces the provider for all later Discover calls; setting
                    // null makes the next get create a new WmiBiosInfoWindows.
                    _instance = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets Name
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Manufacturer
        /// </summary>
        [XmlAttribute]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets SerialNumber
        /// </summary>
        [XmlAttribute]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets Version
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets SMBiosVersion
        /// </summary>
        [XmlAttribute]
        public string SMBiosVersion { get; set; }

        /// <summary>
        /// Retrieve the Bios Info.
        /// </summary>
        /// <returns></returns>
        public static WmiBiosInfo Discover()
        {
            // Reads Instance, so the first Discover call creates the default provider if none has
            // been set.
            return Instance.Discover();
        }

        /// <summary>
        /// Retrieve the Bios Info from the specified computer.
        /// </summary>
        /// <param name="computerName"></param>
        /// <returns></returns>
        public static WmiBiosInfo Discover(string computerName)
        {
            return Instance.Discover(computerName);
        }
    }

    public class WmiBiosInfoWindows : IWmiBiosInfo
    {
        public WmiBiosInfo Discover()
        {
            return this.Discover(".");
        }

        public WmiBiosInfo Discover(string computerName)
        {
            using (WmiHelper wmi = new WmiHelper(@"root\cimv2", "Win32_BIOS", computerName))
            {
                using (ManagementObjectCollection.ManagementObjectEnumerator moEnumerator = wmi.Collection?.GetEnumerator())
                {
                    if (moEnumerator != null && moEnumerator.MoveNext())
                        return new WmiBiosInfo()
                        {
                            Name = WmiHelper.GetProp(moEnumerator.Current, "Name"),
                            Manufacturer = WmiHelper.GetProp(moEnumerator.Current, "Manufacturer"),
                            SerialNumber = WmiHelper.GetProp(moEnumerator.Current, "SerialNumber"),
                            Version = WmiHelper.GetProp(moEnumerator.Current, "Version"),
                            SMBiosVersion = WmiHelper.GetProp(moEnumerator.Current, "SMBIOSBIOSVersion")
                        };
                }
            }

            return null;
        }
    }
}
