using Microsoft.Azure.Devices.Client;
using System;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Wrapper for all Azure Device client calls.
    /// </summary>
    public interface IAzureDeviceClient : IDisposable
    {
        /// <summary>
        /// Azure Device client object.
        /// </summary>
        DeviceClient InternalDeviceClient { get; set; }
    }
}
