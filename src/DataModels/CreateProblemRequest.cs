/*
 * Request body for creating a problem. JsonIgnore keeps the local primary key and the trigger
 * details out of Newtonsoft JSON, so only the rule id, metadata and types are sent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class CreateProblemRequest
    {
        [JsonIgnore]
        public long RemediationRule_PrimaryKey { get; set; }

        public int RuleId { get; set; }

        public Dictionary<string, object> Metadata { get; set; }

        public string Type { get; set; }

        public string RuleType { get; set; }

        [JsonIgnore]
        public RuleTriggerDetails Details { get; set; }
    }
}
