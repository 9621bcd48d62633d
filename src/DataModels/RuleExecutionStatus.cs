/*
 * Reports a rule run. Id is a string here although Rule.Id is an int, and ExecutedTime is kept as
 * text.
 */
using System;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class RuleExecutionStatus
    {
        public string Id { get; set; }

        public RuleStatus Status { get; set; }

        /// <summary>
        /// ExecutedTime in UTC
        /// </summary>
        public string ExecutedTime { get; set; }

        public string Schedule { get; set; }

        public string Type { get; set; }

        public string Text { get; set; }

        public string ProblemType { get; set; }
    }
}
