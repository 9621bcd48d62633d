/*
 * Kinds of skill. PowerShell is first and therefore the default.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum SkillType
    {
        PowerShell,

        SetBatteryInfo,

        ServiceNow
    }
}
