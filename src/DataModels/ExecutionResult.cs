namespace Torritix.Remediation.Agent.Common.DataModels
{
    /// <summary>
    /// Model for the response to remediation service - download-tree API call 
    /// </summary>
    public class ExecutionResult
    {
        /// <summary>
        /// Node list tree, Array of nodes which shows the DAG 
        /// </summary>
        public string ExecutedTree { get; set; }

        /// <summary>
        /// Shows the status of the Remediation ( whether it has succeeded or not)
        /// </summary>
        public RemediationStatus TreeStatus { get; set; }
    }
}
