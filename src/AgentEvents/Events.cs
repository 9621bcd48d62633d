/*
 * Holds a braced GUID string naming the proxy-configured agent event.
 */
namespace Torritix.Remediation.Agent.Common.AgentEvents
{
    public static class Events
    {
        public const string ProxyConfigured = "{44585B6E-A04A-4F2B-A120-D062CD22BA0A}";
    }
}
