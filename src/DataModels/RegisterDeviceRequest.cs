/*
 * Device registration body: a Csr string, a device id and a nested DeviceProperties object.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class RegisterDeviceRequest
    {
        public string Csr { get; set; }

        public string DeviceId { get; set; }

        public DeviceProperties DeviceProperties { get; set; }
    }

    /// <summary>
    /// Descriptive data about the device, all as strings, sent inside the registration request.
    /// </summary>
    public class DeviceProperties
    {
        /// <summary>
        /// Fully qualified Device name
        /// </summary>
        public string Fqdn { get; set; }

        public string OperatingSystem { get; set; }

        public string OperatingSystemVersion { get; set; }

        public string ServiceTag { get; set; }

        public string ProductVersion { get; set; }
    }
}
