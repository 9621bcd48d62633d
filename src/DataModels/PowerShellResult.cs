/*
 * Outcome of a script run: log text, an optional exit code and a status, keyed by rule id.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class PowerShellResult
    {
        public string RuleId { get; set; }

        public string ProblemType { get; set; }

        public string Log { get; set; }
        public int? ExitCode { get; set; }

        public ScriptExecutionStatus Status { get; set; }
    }
}
