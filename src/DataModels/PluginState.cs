/*
 * Lifecycle states of a plugin. None is the 0 default.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum PluginState
    {
        None,

        Starting,

        Active,

        Stopped,

        NoPolicy,

        Disabled,

        NoRules
    }
}
