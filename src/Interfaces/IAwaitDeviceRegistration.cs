/*
 * Receives device registration completion through an event-handler-shaped method taking sender and
 * args.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IAwaitDeviceRegistration
    {
        void OnDeviceRegistrationComplete(object sender, DeviceRegistrationCompletedEventArgs args);
    }
}
