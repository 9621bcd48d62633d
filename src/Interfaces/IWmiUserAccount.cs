/*
 * Looks up a user account by domain and name, optionally on a named computer.
 */
using Torritix.Remediation.Agent.Common.Utilities;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IWmiUserAccount
    {
        WmiUserAccount Discover(string domain, string userName);

        WmiUserAccount Discover(string computerName, string domain, string userName);
    }
}
