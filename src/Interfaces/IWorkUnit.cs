/*
 * A unit of work whose processing reports success as a bool.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IWorkUnit
    {
        bool PerformProcessing();
    }
}
