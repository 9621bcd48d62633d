/*
 * Handles a new list of remediation rules asynchronously. Callers await the returned Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Remediation.Agent.Common.DataModels;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IProcessRemediationRules
    {
        Task OnNewRulesReceived(List<RemediationRule> newRules);
    }
}
