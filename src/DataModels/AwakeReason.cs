/*
 * Lists the reasons the agent can be woken. None, the first member, is the default value 0 of an
 * unset field.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum AwakeReason
    {
        None,
        FileWatch,
        EventsWatch,
        ProviderNotify,
        NewPolicy,
        RemediationStart,
        RemediationRegistrationSuccess,
        RemediationPolicyDownload,
        NewRules,
        PluginStart,
        SetupIotHubCommunication,
        DownloadExecutionTree
    }
}
