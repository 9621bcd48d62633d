// Stand-in for the agent framework's WmiHelper (Torritix.Client.Framework.Helper): runs
// "SELECT * FROM class" in a WMI namespace on a computer through System.Management and reads
// properties as text or as dates.
using System;
using System.Management;

namespace Torritix.Client.Framework.Helper
{
    public sealed class WmiHelper : IDisposable
    {
        private readonly ManagementObjectSearcher _searcher;

        public WmiHelper(string wmiNamespace, string className, string computerName)
        {
            _searcher = new ManagementObjectSearcher($@"\\{computerName}\{wmiNamespace}", $"SELECT * FROM {className}");
            Collection = _searcher.Get();
        }

        public ManagementObjectCollection Collection { get; }

        public static string GetProp(ManagementBaseObject managementObject, string propertyName)
        {
            return managementObject[propertyName]?.ToString()?.Trim() ?? string.Empty;
        }

        public static DateTime GetDateTime(ManagementBaseObject managementObject, string propertyName)
        {
            string value = GetProp(managementObject, propertyName);
            return value.Length == 0 ? new DateTime() : ManagementDateTimeConverter.ToDateTime(value);
        }

        public void Dispose()
        {
            Collection?.Dispose();
            _searcher.Dispose();
        }
    }
}
