/*
 * Event-handler-shaped callback for completion of XM registration, with sender and args.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IAwaitXMRegistration
    {
        void OnXMRegistrationComplete(object sender, XMRegistrationCompletedEventArgs args);
    }
}
