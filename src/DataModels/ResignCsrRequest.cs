/*
 * Sends a Csr string again for an existing device id.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class ResignCsrRequest
    {
        public string Csr { get; set; }

        public string DeviceId { get; set; }
    }
}
