/*
 * Disposable queue of work units that can be added, checked for pending items and cleared.
 */
using System;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IWorkUnitProcessor : IDisposable
    {
        void AddWorkUnitToQueue(IWorkUnit workUnit);

        bool HasPendingWorkUnits();

        void ClearQueue();
    }
}
