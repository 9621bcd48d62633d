/*
 * Problem record tying a rule id to its type, metadata text, creation time and id.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class Problem
    {
        public int RuleId { get; set; }

        public string ProblemType { get; set; }

        public string Metadata { get; set; }

        public string CreatedOn { get; set; }
        public string ProblemId { get; set; }
    }
}
