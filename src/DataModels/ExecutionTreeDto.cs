/*
 * Transfer object for one incident's execution tree.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class ExecutionTreeDto
    {
        public int Id { get; set; }

        public string DeviceId { get; set; }

        public string TenantId { get; set; }

        public int IncidentId { get; set; }

        public Tree ExecutionTree { get; set; }

        /// <summary>
        /// StringEnumConverter writes the status as its name, such as "Success", instead of its
        /// number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public RemediationStatus RemediationStatus { get; set; }
    }
}
