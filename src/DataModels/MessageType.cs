/*
 * Kinds of IoT message content. Unknown is the default 0.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum MessageType
    {
        Unknown = 0,
        RemediationTree = 1,
        DownloadSurveys = 2
    }
}
