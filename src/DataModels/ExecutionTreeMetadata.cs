/*
 * Execution tree metadata without the tree itself, built from a DTO by an explicit cast.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class ExecutionTreeMetadata
    {
        public int Id { get; set; }

        public string DeviceId { get; set; }

        public string TenantId { get; set; }

        public int IncidentId { get; set; }

        public RemediationStatus Status { get; set; }

        /// <summary>
        /// Copies the five scalar fields, mapping RemediationStatus to Status and dropping
        /// ExecutionTree. A null argument throws NullReferenceException when its members are read.
        /// </summary>
        public static explicit operator ExecutionTreeMetadata(ExecutionTreeDto treeDto)
        {
            return new ExecutionTreeMetadata()
            {
                DeviceId = treeDto.DeviceId,
                Id = treeDto.Id,
                IncidentId = treeDto.IncidentId,
                TenantId = treeDto.TenantId,
                Status = treeDto.RemediationStatus,
            };
        }
    }
}
