using System.Collections.Concurrent;
using Torritix.Client.Framework.Common;

namespace Torritix.Remediation.Agent.Common.Tests
{
    /// <summary>
    /// Keeps every line logged, so that a test can look for the errors a job reported.
    /// </summary>
    public class TestLog : ILog
    {
        public ConcurrentQueue<string> Errors { get; } = new ConcurrentQueue<string>();

        public void Trace(string message) { }

        public void Debug(string message) { }

        public void Info(string message) { }

        public void Warning(string message) { }

        public void Error(string message) => Errors.Enqueue(message);
    }
}
