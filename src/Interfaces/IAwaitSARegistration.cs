/*
 * Event-handler-shaped callback for when SA registration completes, taking sender and args.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IAwaitSARegistration
    {
        void OnSARegistrationComplete(object sender, SARegistrationCompletedEventArgs args);
    }
}
