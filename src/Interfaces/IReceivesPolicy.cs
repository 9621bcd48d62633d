/*
 * Validates a policy object's schema and applies it asynchronously, optionally forced and
 * cancellable.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IReceivesPolicy
    {
        Task ApplyNewPolicy(object newPolicy, bool forceApply, CancellationToken cancellationToken);

        bool ValidatePolicySchema(object newPolicy);
    }
}
