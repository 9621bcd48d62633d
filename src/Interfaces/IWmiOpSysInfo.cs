/*
 * Discovers operating-system data locally or from a named computer.
 */
using Torritix.Remediation.Agent.Common.Utilities;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IWmiOpSysInfo
    {
        WmiOpSysInfo Discover();

        WmiOpSysInfo Discover(string computerName);
    }
}
