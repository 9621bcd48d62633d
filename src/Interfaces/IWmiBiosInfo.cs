/*
 * Discovers BIOS data locally or from a named computer.
 */
using Torritix.Remediation.Agent.Common.Utilities;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IWmiBiosInfo
    {
        WmiBiosInfo Discover();

        WmiBiosInfo Discover(string computerName);
    }
}
