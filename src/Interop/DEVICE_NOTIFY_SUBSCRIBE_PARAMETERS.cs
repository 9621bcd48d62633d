/*
 * Callback and context passed to Windows power notification registration. Keep the delegate
 * referenced while it is registered.
 */
using System;

namespace Torritix.Remediation.Agent.Common.Interop
{
    public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
    {
        public DeviceNotifyCallbackRoutine Callback;
        public IntPtr Context;
    }

    public delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);
}
