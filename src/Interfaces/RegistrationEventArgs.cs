using System;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// Arguments of the event raised when device registration has completed.
    /// </summary>
    public class DeviceRegistrationCompletedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of the event raised when SA registration has completed.
    /// </summary>
    public class SARegistrationCompletedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of the event raised when startup has completed.
    /// </summary>
    public class StartupCompletedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of the event raised when XM registration has completed.
    /// </summary>
    public class XMRegistrationCompletedEventArgs : EventArgs
    {
    }
}
