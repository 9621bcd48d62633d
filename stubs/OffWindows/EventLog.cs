// Stand-in, off Windows only, for the Windows event log (System.Diagnostics.EventLog and
// EventLogEntryType): each entry is appended as one line (time, type, source, message) to
// <log name>.log in the folder that TORRITIX_EVENTLOG_DIR names (default: the temp folder).
using System.Globalization;
using System.IO;

namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4,
        SuccessAudit = 8,
        FailureAudit = 16
    }

    public class EventLog : IDisposable
    {
        private static readonly object FileLock = new object();
        private readonly string _logName;

        public EventLog(string logName)
        {
            _logName = logName;
        }

        public string Source { get; set; }

        public void WriteEntry(string message, EventLogEntryType type)
        {
            string folder = Environment.GetEnvironmentVariable("TORRITIX_EVENTLOG_DIR") ?? Path.GetTempPath();
            string line = $"{DateTime.Now.ToString("o", CultureInfo.InvariantCulture)}\t{type}\t{Source}\t{message}{Environment.NewLine}";
            lock (FileLock)
            {
                File.AppendAllText(Path.Combine(folder, _logName + ".log"), line);
            }
        }

        public void Dispose()
        {
        }
    }
}
