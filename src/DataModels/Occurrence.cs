/*
 * Once or repeating schedule occurrence, with NA as the 0 default.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum Occurrence
    {
        NA = 0,

        Once = 1,

        Repeat = 2
    }
}
