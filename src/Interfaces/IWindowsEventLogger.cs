/*
 * Writes a message to the Windows event log with an entry type.
 */
using System.Diagnostics;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IWindowsEventLogger
    {
        void WriteEventLog(EventLogEntryType type, string message);
    }
}
