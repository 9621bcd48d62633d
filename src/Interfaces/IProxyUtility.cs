/*
 * Builds a WebProxy from a Proxy description, or reconfigures the SA proxy.
 */
using Torritix.SupportAssist.Client.DomainModel;
using System.Net;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IProxyUtility
    {
        WebProxy UpdateProxySettings(Proxy proxy);

        WebProxy ReConfigureSAProxy();
    }
}
