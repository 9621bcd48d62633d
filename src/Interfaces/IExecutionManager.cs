/*
 * Schedules a remediation tree download after a delay given in minutes.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IExecutionManager
    {
        void ScheduleRemediationTreeDownload(uint delayInMinutes);
    }
}
