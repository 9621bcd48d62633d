/*
 * Event-handler-shaped callback run when startup completes, receiving its sender and args.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IAwaitStartup
    {
        void OnStartupComplete(object sender, StartupCompletedEventArgs e);
    }
}
