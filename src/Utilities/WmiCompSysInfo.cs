/*
 * Reads the Win32_ComputerSystem WMI class on the local or a named machine into an
 * XML-serializable record of name, maker, model, memory, domain and primary owner. Callers use the
 * static Discover methods on WmiCompSysInfo, which forward to an IWmiCompSysInfo kept in a locked
 * static field and created on first use. WmiCompSysInfoWindows runs the WMI query and fills a new
 * record from the first result object. WmiExtractionHelpers turns a single WMI property into a
 * trimmed string or a parsed number or boolean, and gives empty, false or zero when the value is
 * null or does not parse.
 */
using System;
using System.Management;
using System.Xml.Serialization;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    [XmlRoot("ComputerSystem")]
    public class WmiCompSysInfo
    {
        /// <summary>
        /// Guards both reading and replacing _instance, so two threads reading Instance at once
        /// never build two implementations.
        /// </summary>
        [XmlIgnore]
        private readonly static object InstanceLock = new object();
        [XmlIgnore]
        private static IWmiCompSysInfo _instance = null;
        /// <summary>
        /// Shared implementation behind the static Discover methods; it is created on first read
        /// and kept for later calls.
        /// </summary>
        [XmlIgnore]
        public static IWmiCompSysInfo Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (_instance != null)
                        return _instance;

                    // Operating System Independent
                    Platform.Family osFamily = Platform.Instance.Family;

                    // Whenever no implementation has been set, the Windows WMI one is created,
                    // whatever family the platform reports.
                    _instance = new WmiCompSysInfoWindows();

                    // Return instance
                    return _instance;
                }
            }
            // Replacing the implementation changes what every later static Discover call uses;
            // assigning null makes the next read build a new WmiCompSysInfoWindows.
            set
            {
                lock (InstanceLock)
                {
                    _instance = value;
                }
            }
        }

        public WmiCompSysInfo()
        {
            // NOTE: Set things to be non-null by default to avoid some of the hassle that consuming
            // applications might encounter. This is left up to the application to null-check strings,
            // since there isn't a reliable way to tell if a property is or isn't null otherwise.
            // If you don't want these set to empty strings by default, you can remove these lines
            this.Name = string.Empty;
            this.Manufacturer = string.Empty;
            this.Model = string.Empty;
            this.TotalPhysicalMemory = string.Empty;
            this.Domain = string.Empty;
            this.PrimaryOwnerName = string.Empty;
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Manufacturer { get; set; }
        [XmlAttribute]
        public string Model { get; set; }
        [XmlAttribute]
        public string TotalPhysicalMemory { get; set; }
        [XmlAttribute]
        public string Domain { get; set; }
        [XmlAttribute]
        public string PrimaryOwnerName { get; set; }

        /// <summary>
        /// Forwards to the current Instance, so the result depends on which implementation is set
        /// at the moment of the call.
        /// </summary>
        public static WmiCompSysInfo Discover()
        {
            return Instance.Discover();
        }

        public static WmiCompSysInfo Discover(string computerName)
        {
            return Instance.Discover(computerName);
        }
    }

    public class WmiCompSysInfoWindows : IWmiCompSysInfo
    {
        public WmiCompSysInfo Discover()
        {
            // The dot is the WMI name for the local machine.
            return this.Discover(".");
        }

        public WmiCompSysInfo Discover(string computerName)
        {
            using (WmiHelper wmi = new WmiHelper(@"root\cimv2", "Win32_ComputerSystem", computerName))
            {
                // The null-conditional leaves the enumerator null when the helper has no
                // collection, and using accepts a null resource, so that case falls through to
                // return null.
                using (ManagementObjectCollection.ManagementObjectEnumerator moEnumerator = wmi.Collection?.GetEnumerator())
                {
                    // Only the first result object is read; any further objects are ignored.
                    if (moEnumerator != null && moEnumerator.MoveNext())
                        return new WmiCompSysInfo()
                        {
                            Name = WmiHelper.GetProp(moEnumerator.Current, "Name"),
                            Manufacturer = WmiHelper.GetProp(moEnumerator.Current, "Manufacturer"),
                            Model = WmiHelper.GetProp(moEnumerator.Current, "Model"),
                            TotalPhysicalMemory = WmiHelper.GetProp(moEnumerator.Current, "TotalPhysicalMemory"),
                            Domain = WmiHelper.GetProp(moEnumerator.Current, "Domain"),
                            PrimaryOwnerName = WmiHelper.GetProp(moEnumerator.Current, "PrimaryOwnerName")
                        };
                }
            }

            // Null, not an empty record, signals that no computer-system object was found, so
            // callers must check for it.
            return null;
        }
    }


    public static class WmiExtractionHelpers
    {
        /// <summary>
        /// A null property value gives string.Empty; otherwise the value's text is trimmed, so "
        /// WORKGROUP " becomes "WORKGROUP".
        /// </summary>
        public static string ExtractString(ManagementBaseObject p_obj, string p_key)
        {
            string data = string.Empty;
            var wmiProp = p_obj[p_key];
            var propValue = wmiProp?.ToString();
            if (!string.IsNullOrEmpty(propValue))
            {
                data = propValue.Trim();
            }

            return data;
        }

        public static bool ExtractBool(ManagementBaseObject p_obj, string p_key)
        {
            bool data = false;
            var wmiProp = p_obj[p_key];
            var propValue = wmiProp?.ToString();
            if (!string.IsNullOrEmpty(propValue))
            {
                // bool.TryParse accepts only true or false text in any letter case, so "1" leaves
                // data false; a failed parse also resets data to false.
                bool.TryParse(propValue.Trim(), out data);
            }

            return data;
        }

        public static Int32 ExtractInt32(ManagementBaseObject p_obj, string p_key)
        {
            Int32 data = 0;
            var wmiProp = p_obj[p_key];
            var propValue = wmiProp?.ToString();
            if (!string.IsNullOrEmpty(propValue))
            {
                // On failure TryParse sets data to 0, so "12abc" or a value beyond Int32 range
                // returns 0.
                Int32.TryParse(propValue.Trim(), out data);
            }

            return data;
        }

        public static UInt16 ExtractUInt16(ManagementBaseObject p_obj, string p_key)
        {
            ushort data = 0;
            var wmiProp = p_obj[p_key];
            var propValue = wmiProp?.ToString();
            if (!string.IsNullOrEmpty(propValue))
            {
                // Values outside 0 to 65535, such as "70000" or "-1", fail to parse and return 0.
                UInt16.TryParse(propValue.Trim(), out data);
            }

            return data;
        }

        public static UInt32 ExtractUInt32(ManagementBaseObject p_obj, string p_key)
        {
            uint data = 0;
            var wmiProp = p_obj[p_key];
            var propValue = wmiProp?.ToString();
            if (!string.IsNullOrEmpty(propValue))
            {
                UInt32.TryParse(propValue.Trim(), out data);
            }

            return data;
        }

        public static UInt64 ExtractUInt64(ManagementBaseObject p_obj, string p_key)
        {
            ulong data = 0;
            var wmiProp = p_obj[p_key];
            var propValue = wmiProp?.ToString();
            if (!string.IsNullOrEmpty(propValue))
            {
                // A large memory size such as "17179869184" fits here, though ExtractUInt32 would
                // return 0 for it because it exceeds that range.
                UInt64.TryParse(propValue.Trim(), out data);
            }

            return data;
        }
    }
}
