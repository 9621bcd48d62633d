/*
 * Schedule repeat frequency. NA, value 0, is the unset default.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum Frequency
    {
        NA = 0,
        Daily = 1,
        Weekly = 2
    }
}
