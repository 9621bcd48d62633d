/*
 * Job description whose occurrence and frequency are strings here, not the Occurrence and
 * Frequency enums, and whose JobInfo is untyped.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class JobData
    {
        public string Schedule { get; set; }

        public string JobType { get; set; }

        public object JobInfo { get; set; }

        public int Id { get; set; }

        public string RuleType { get; set; }

        public string Occurrence { get; set; }

        public string Frequency { get; set; }
    }
}
