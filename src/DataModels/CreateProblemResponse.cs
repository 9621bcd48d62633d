namespace Torritix.Remediation.Agent.Common.DataModels
{
    /// <summary>
    /// Create Problem API
    /// </summary>
    public class CreateProblemResponse
    {
        /// <summary>
        /// IncidentId
        /// </summary>
        public string IncidentId { get; set; }
    }
}
