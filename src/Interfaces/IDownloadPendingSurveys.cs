/*
 * Single operation that downloads pending surveys and returns nothing.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IDownloadPendingSurveys
    {
        void DownloadPendingSurveys();
    }
}
