using Microsoft.Azure.Devices.Client;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Wrapper class for device client in Microsoft Azure Device client.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AzureDeviceClient : IAzureDeviceClient, IDisposable
    {
        public DeviceClient InternalDeviceClient { get; set; }

        public AzureDeviceClient()
        {
        }

        public AzureDeviceClient(DeviceClient newClient)
        {
            InternalDeviceClient = newClient;
        }
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // This class takes ownership of the internal device client. 
                    // As such we dispose it and close it
                    if (InternalDeviceClient != null)
                    {
                        InternalDeviceClient.CloseAsync().GetAwaiter().GetResult();
                        InternalDeviceClient.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
