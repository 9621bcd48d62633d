/*
 * Registration reply with identity certificate text and IoT Hub connection values.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class RegisterDeviceResponse
    {
        public string IdentityCert { get; set; }

        public string GlobalDeviceEndpoint { get; set; }

        public string IdScope { get; set; }

        public string IoTHubHostName { get; set; }
    }
}
