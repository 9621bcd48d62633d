/*
 * Numbered from 1, so the default value 0 names no member.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum ScriptExecutionStatus
    {
        Success = 1,
        Failed = 2,
        ScriptError = 3
    }
}
