/*
 * Plain rule record that keeps the schedule, problem type and expression tree as raw strings,
 * including the creation and update timestamps, which are not parsed here.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class ClientRule
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Schedule { get; set; }

        public bool Enabled { get; set; }

        public string CreatedOn { get; set; }

        public string UpdatedOn { get; set; }

        public string ProblemType { get; set; }

        public string RuleType { get; set; }

        public string ExpressionTree { get; set; }
    }
}
