namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    /// <summary>
    /// Handler to handle callbacks when delayBeforeFiring has elapsed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="eventArgs"></param>
    public delegate void SystemThreadingTimerEventHandler(object sender, SystemThreadingTimerEventArgs eventArgs);
}
