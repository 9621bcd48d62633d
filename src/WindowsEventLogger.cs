/*
 * Writes a message with the given entry type to the Windows Application event log under the
 * agent's source name, opening and disposing a log handle on each call.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common
{
    [ExcludeFromCodeCoverage]
    public class WindowsEventLogger : IWindowsEventLogger
    {
        private const string Source = "TorritixRemediationAgent";
        private const string ProviderName = "Application";

        public void WriteEventLog(EventLogEntryType type, string message)
        {
            using EventLog eventLog = new(ProviderName);
            eventLog.Source = Source;
            eventLog.WriteEntry(message, type);
        }
    }
}
