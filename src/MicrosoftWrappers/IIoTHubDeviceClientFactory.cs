using Microsoft.Azure.Devices.Client;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Factory for creating a azure device client.
    /// </summary>
    public interface IIoTHubDeviceClientFactory
    {
        /// <summary>
        /// Creates an azure client object.
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="authenticationMethod"></param>
        /// <returns></returns>
        IAzureDeviceClient Create(string hostname, IAuthenticationMethod authenticationMethod, TransportType transportType, ClientOptions options = null);
    }
}
