/*
 * Bundles a rule with its schedule, expression, local primary key and a randomized schedule
 * string.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class RemediationRule
    {
        public long RemediationRule_PrimaryKey { get; set; }

        public Rule Rule { get; set; }

        public Schedule Schedule { get; set; }

        public string RandomizedSchedule { get; set; }

        public Expression Expression { get; set; }
    }
}
