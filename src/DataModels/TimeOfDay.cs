/*
 * AM or PM half of the day. NA is the 0 default.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum TimeOfDay
    {
        NA,

        AM,

        PM
    }
}
