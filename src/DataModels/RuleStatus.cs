/*
 * Progress of a rule run. None is the 0 default.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum RuleStatus
    {
        None,

        Started,

        Completed
    }
}
