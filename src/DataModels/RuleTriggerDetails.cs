namespace Torritix.Remediation.Agent.Common.DataModels
{
    /// <summary>
    /// The model class consists of all the objects required to create a problem
    /// </summary>
    public class RuleTriggerDetails
    {
        public string RuleId { get; set; }

        public string TriggerId { get; set; }

        public string AssetId { get; set; }

        public string TriggerTimeInLocal { get; set; }

        public string TriggerTimeInUTC { get; set; }

        public int ExecutionLength { get; set; }

        public string OutputText { get; set; }

        public ScriptExecutionStatus Status { get; set; }

        public string IncidentId { get; set; }
    }
}
