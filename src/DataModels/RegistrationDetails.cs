namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class RegistrationDetails
    {
        public byte[] PrivateKey { get; set; }

        /// <summary>
        /// Indicates if the device has been registered with Signalr Server
        /// </summary>
        public bool DeviceRegisteredWithServer { get; set; }

        /// <summary>
        /// Indicates if the device has been registered with IOT Hub
        /// </summary>
        public bool DeviceRegisteredWithIotHub { get; set; }

        public string DeviceId { get; set; }

        public string IotHubHostName { get; set; }

        public string IotHubScopeId { get; set; }

        public string IotHubEndpoint { get; set; }
    }
}
