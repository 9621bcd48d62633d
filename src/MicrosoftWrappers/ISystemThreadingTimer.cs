using System;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Wrapper for System.Threading.Timer.
    /// </summary>
    public interface ISystemThreadingTimer : IDisposable
    {
        /// <summary>
        /// Event that is fired when the delayBeforeFiring specified for Change() has elapsed.
        /// </summary>
        event SystemThreadingTimerEventHandler FireHandler;

        /// <summary>
        /// Used to change the the delayBeforeFiring and repeatDelay.
        /// </summary>
        /// <param name="delayBeforeFiring"></param>
        /// <param name="repeatDelay"></param>
        /// <returns></returns>
        bool Change(TimeSpan delayBeforeFiring, TimeSpan repeatDelay);
    }

    /// <summary>
    /// Interface for communicating with factory class
    /// </summary>
    public interface ISystemThreadingTimerFactory
    {
        /// <summary>
        /// Create a new instance of ISystemThreadingTimer class.
        /// </summary>
        /// <returns></returns>
        ISystemThreadingTimer Create();
    }
}
