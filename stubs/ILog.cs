// Stand-in for the agent framework's logger (Torritix.Client.Framework.Common.ILog) and the one
// implementation that the example uses: it writes each line to the console.
using System;

namespace Torritix.Client.Framework.Common
{
    public interface ILog
    {
        void Trace(string message);

        void Debug(string message);

        void Info(string message);

        void Warning(string message);

        void Error(string message);
    }

    public class ConsoleLog : ILog
    {
        public void Trace(string message) => Write("TRACE", message);

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Warning(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}");
        }
    }
}
