// Stand-in, off Windows only, for the part of System.Management (WMI) that WmiHelper and the Wmi*
// classes call. It answers Win32_BIOS, Win32_ComputerSystem, Win32_OperatingSystem and
// Win32_UserAccount from this machine's own files (/sys/class/dmi/id, /etc/os-release,
// /etc/machine-id, /etc/hostname, /etc/resolv.conf, /proc/meminfo, /proc/stat, /etc/passwd), read
// under the folder that TORRITIX_WMI_ROOT names (default /), so that a try can present another
// machine. A field whose file is missing stays empty; any other class answers nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly IReadOnlyDictionary<string, object> _properties;

        internal ManagementBaseObject(IReadOnlyDictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// A property the object lacks gives null in this stub, whereas System.Management's indexer
        /// throws a ManagementException.
        /// </summary>
        public object this[string propertyName] => _properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            _objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(_objects.GetEnumerator());

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private List<ManagementBaseObject>.Enumerator _inner;

            internal ManagementObjectEnumerator(List<ManagementBaseObject>.Enumerator inner)
            {
                _inner = inner;
            }

            public ManagementBaseObject Current => _inner.Current;

            object IEnumerator.Current => Current;

            public bool MoveNext() => _inner.MoveNext();

            public void Reset() => throw new NotSupportedException();

            public void Dispose() => _inner.Dispose();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _className;

        /// <summary>
        /// The scope is ignored, and only the query's last word is taken as the class name. SELECT
        /// * FROM Win32_BIOS works, but with a WHERE clause the last word of the condition becomes
        /// the class and nothing comes back. The real searcher runs the whole WQL query.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            _className = queryString.Split(' ', StringSplitOptions.RemoveEmptyEntries).Last();
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementBaseObject>();
            switch (_className.ToUpperInvariant())
            {
                case "WIN32_BIOS":
                    objects.Add(Object(("Name", Dmi("bios_version")), ("Manufacturer", Dmi("bios_vendor")), ("SerialNumber", Dmi("product_serial")),
                        ("Version", Dmi("bios_version")), ("SMBIOSBIOSVersion", Dmi("bios_version"))));
                    break;
                case "WIN32_COMPUTERSYSTEM":
                    long memoryKb = long.TryParse(Field("proc/meminfo", "MemTotal:")?.Split(' ')[0], out long kb) ? kb : 0;
                    objects.Add(Object(("Name", HostName()), ("Manufacturer", Dmi("sys_vendor")), ("Model", Dmi("product_name")),
                        ("TotalPhysicalMemory", memoryKb == 0 ? "" : (memoryKb * 1024).ToString(CultureInfo.InvariantCulture)),
                        ("Domain", Field("etc/resolv.conf", "domain") ?? Field("etc/resolv.conf", "search")?.Split(' ')[0] ?? ""), ("PrimaryOwnerName", "")));
                    break;
                case "WIN32_OPERATINGSYSTEM":
                    string machineId = Read("etc/machine-id");
                    long.TryParse(Field("proc/stat", "btime"), out long bootSeconds);
                    objects.Add(Object(("Caption", OsRelease("PRETTY_NAME")), ("Version", OsRelease("VERSION_ID")), ("SerialNumber", machineId),
                        ("Organization", ""), ("OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"), ("RegisteredUser", ""),
                        ("InstallDate", machineId.Length == 0 ? "" : Dmtf(File.GetLastWriteTimeUtc(PathOf("etc/machine-id")))),
                        ("LastBootUpTime", bootSeconds == 0 ? "" : Dmtf(DateTimeOffset.FromUnixTimeSeconds(bootSeconds).UtcDateTime))));
                    break;
                case "WIN32_USERACCOUNT":
                    foreach (string[] user in Read("etc/passwd").Split('\n').Select(line => line.Split(':')).Where(fields => fields.Length > 2))
                    {
                        // Each passwd line with at least three fields becomes an account whose SID
                        // is S-1-22-1- followed by the uid field, for example S-1-22-1-1000 for
                        // uid 1000. These are not Windows SIDs, and LocalAccount is true for every
                        // account.
                        objects.Add(Object(("Domain", HostName()), ("Name", user[0]), ("SID", "S-1-22-1-" + user[2]), ("LocalAccount", true)));
                    }
                    break;
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }

        private static ManagementBaseObject Object(params (string Name, object Value)[] properties)
        {
            return new ManagementBaseObject(properties.ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase));
        }

        private static string PathOf(string relativePath)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("TORRITIX_WMI_ROOT") ?? "/", relativePath);
        }

        private static string Read(string relativePath)
        {
            try
            {
                return File.ReadAllText(PathOf(relativePath)).Trim();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return "";
            }
        }

        private static string Dmi(string name) => Read("sys/class/dmi/id/" + name);

        private static string HostName()
        {
            string name = Read("etc/hostname");
            return name.Length > 0 ? name : Environment.MachineName;
        }

        /// <summary>
        /// The rest of the first line of the file that starts with the key, trimmed.
        /// </summary>
        private static string Field(string relativePath, string key)
        {
            return Read(relativePath).Split('\n').Select(line => line.Trim())
                .FirstOrDefault(line => line.StartsWith(key + " ", StringComparison.Ordinal) || line.StartsWith(key + "\t", StringComparison.Ordinal))?[key.Length..].Trim();
        }

        private static string OsRelease(string key)
        {
            string line = Read("etc/os-release").Split('\n').FirstOrDefault(l => l.StartsWith(key + "=", StringComparison.Ordinal));
            return line?[(key.Length + 1)..].Trim().Trim('"') ?? "";
        }

        private static string Dmtf(DateTime utc)
        {
            return utc.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + "+000";
        }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>
        /// Reads a DMTF date (yyyyMMddHHmmss.ffffff followed by the UTC offset in minutes) as local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            var time = DateTime.ParseExact(dmtfDate[..21], "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offsetMinutes = int.Parse(dmtfDate[21..], CultureInfo.InvariantCulture);
            return new DateTimeOffset(time, TimeSpan.FromMinutes(offsetMinutes)).LocalDateTime;
        }
    }
}
