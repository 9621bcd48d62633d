// Stand-in for Microsoft.Azure.Devices.Client, whose IoT hub is a server that is not rebuilt here:
// a DeviceClient that connects to nothing and can be closed and disposed, and the types that
// IIoTHubDeviceClientFactory names.
using System;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    public interface IAuthenticationMethod
    {
    }

    public enum TransportType
    {
        Mqtt
    }

    public class ClientOptions
    {
    }

    public class DeviceClient : IDisposable
    {
        public virtual Task CloseAsync()
        {
            return Task.CompletedTask;
        }

        public virtual void Dispose()
        {
        }
    }
}
