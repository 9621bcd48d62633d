/*
 * Discovers computer system data locally or on a named computer.
 */
using Torritix.Remediation.Agent.Common.Utilities;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IWmiCompSysInfo
    {
        WmiCompSysInfo Discover();

        WmiCompSysInfo Discover(string computerName);
    }
}
