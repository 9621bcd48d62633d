using System;
using System.Threading;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Arguments of the event raised when the timer fires.
    /// </summary>
    public class SystemThreadingTimerEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Wrapper for System.Threading.Timer that raises FireHandler when the timer fires.
    /// </summary>
    public sealed class SystemThreadingTimer : ISystemThreadingTimer
    {
        private readonly Timer _timer;

        public event SystemThreadingTimerEventHandler FireHandler;

        public SystemThreadingTimer()
        {
            _timer = new Timer(_ => FireHandler?.Invoke(this, new SystemThreadingTimerEventArgs()), null, Timeout.Infinite, Timeout.Infinite);
        }

        public bool Change(TimeSpan delayBeforeFiring, TimeSpan repeatDelay)
        {
            return _timer.Change(delayBeforeFiring, repeatDelay);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
