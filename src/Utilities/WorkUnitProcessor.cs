using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.MicrosoftWrappers;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Handles the queueing of work units, calling the PerformProcessing() method on the queued work unit.
    /// If a work unit does not succeed, it is requeued and processed again on an interval given by the retry calculator.
    /// </summary>
    public class WorkUnitProcessor : IWorkUnitProcessor, IDisposable
    {
        /// <summary>
        /// Queue of pending work units
        /// </summary>
        private readonly Queue<IWorkUnit> _pendingWorkUnits = new Queue<IWorkUnit>();

        /// <summary>
        /// Trace logger instance
        /// </summary>
        private readonly ILog Log;

        /// <summary>
        /// Instance name
        /// </summary>
        private readonly string InstanceName;

        /// <summary>
        /// Retry calculator for calculating retry interval
        /// </summary>
        private readonly IRetryCalculator RetryCalculator;

        /// <summary>
        /// Maximum amount of pending work units in the queue.
        /// A value of 0 indicates an unlimited queue size.
        /// </summary>
        private readonly uint MaxQueueSize;

        /// <summary>
        /// Timer for retry processing of work units
        /// </summary>
        private readonly ISystemThreadingTimer InternalTimer;

        /// <summary>
        /// Lock for accessing the work queue
        /// </summary>
        private readonly object _workQueueLock = new object();

        /// <summary>
        /// Indicates that the timer has been set to fire immediately and has not fired yet
        /// </summary>
        private Boolean _immediateProcessingRequestPending;

        public WorkUnitProcessor(ILog log, string instanceName, uint maxQueueSize)
        {
            ValidationUtils.ThrowIfArgumentNull(log, "log");
            ValidationUtils.ThrowIfNullOrEmptyString(instanceName, "instanceName");
            Log = log;
            InstanceName = instanceName;
            MaxQueueSize = maxQueueSize;
            _immediateProcessingRequestPending = false;
            RetryCalculator = new ExponentialRetryCalculator(Log, instanceName, Constants.MaxRetryCount, Constants.MaxRetryMinutes);
            InternalTimer = new SystemThreadingTimer();
            InternalTimer.FireHandler += ProcessWorkUnits;
            
            if (InternalTimer.Change(System.Threading.Timeout.InfiniteTimeSpan,
                System.Threading.Timeout.InfiniteTimeSpan) == false)
            {
                Log.Error($"[{InstanceName}] {nameof(WorkUnitProcessor)} - Failed to disable the timer!");
            }
        }

        public WorkUnitProcessor(ILog log, string instanceName, uint maxQueueSize, IRetryCalculator retryCalculator, ISystemThreadingTimer internalTimer)
        {
            ValidationUtils.ThrowIfArgumentNull(log, "log");
            ValidationUtils.ThrowIfNullOrEmptyString(instanceName, "instanceName");
            Log = log;
            InstanceName = instanceName;
            MaxQueueSize = maxQueueSize;
            _immediateProcessingRequestPending = false;
            RetryCalculator = retryCalculator;
            InternalTimer = internalTimer;
            InternalTimer.FireHandler += ProcessWorkUnits;
        }

        /// <summary>
        /// Runs on the timer event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ProcessWorkUnits(object sender, SystemThreadingTimerEventArgs args)
        {
            Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Entering work queue lock...");
            lock (this._workQueueLock)
            {
                Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Work queue lock acquired.");

                if (_immediateProcessingRequestPending)
                {
                    _immediateProcessingRequestPending = false;
                }

                // Do processing here
                Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - {_pendingWorkUnits.Count} work units are pending");
                foreach (var unitOfWork in _pendingWorkUnits.ToArray()) // .ToArray to avoid modification errors during enumeration
                {
                    // Check if unit of work is still in queue (could be removed whilst waiting for the work queue lock)
                    if (_pendingWorkUnits.Any())
                    {
                        IWorkUnit workUnit = _pendingWorkUnits.Dequeue();
                        try
                        {
                            if (workUnit.PerformProcessing())
                            {
                                Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Retry processing of work unit succeeded");
                                Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Resetting retry interval due to successful processing");
                                RetryCalculator.Reset();
                            }
                            else
                            {
                                Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Retry processing of work unit failed");
                                _pendingWorkUnits.Enqueue(workUnit);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warning($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Unhandled work unit exception. Retry will not be performed.");
                            Log.Error($"[{InstanceName}] {nameof(ProcessWorkUnits)} - {e.Message}");
                            Log.Trace(e.ToString());
                        }
                    }
                }

                Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - {_pendingWorkUnits.Count} work units remain after processing");

                // Only start the timer again if work units are still pending
                if (_pendingWorkUnits.Any())
                {
                    Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Scheduling timer to retry remaining work units...");
                    RescheduleTimerForRetry();
                    Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Timer has been rescheduled.");
                }
                else
                {
                    Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Resetting retry interval and halting timer...");
                    // No work units pending, reset retry interval to default
                    RetryCalculator.Reset();
                    // Disable the timer
                    if (InternalTimer.Change(System.Threading.Timeout.InfiniteTimeSpan,
                                     System.Threading.Timeout.InfiniteTimeSpan) == false)
                    {
                        Log.Error($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Failed to disable the timer!");
                    }
                }

                Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Leaving work queue lock...");
            } // end lock

            Log.Trace($"[{InstanceName}] {nameof(ProcessWorkUnits)} - Work queue lock released.");
        }

        /// <summary>
        /// Add new work unit to queue and process it in the background
        /// </summary>
        /// <param name="workUnit">workUnit to handle</param>
        private void AddWorkUnitInBackground(IWorkUnit workUnit)
        {
            Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Entering work queue lock...");
            lock (_workQueueLock)
            {
                Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Work queue lock acquired.");

                // Process work unit - if it fails, it will be queued for later retry
                try
                {
                    Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Performing initial processing of work unit");
                    if (workUnit.PerformProcessing())
                    {
                        Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Initial processing of work unit succeeded");
                        // Work unit processed - reset the retry interval
                        Log.Debug($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Resetting retry interval due to successful processing");
                        RetryCalculator.Reset();

                        if (_pendingWorkUnits.Any())
                        {
                            Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Triggering immediate processing of pending work units");
                            // Trigger immediate processing of pending work units
                            if (!_immediateProcessingRequestPending)
                            {
                                if (InternalTimer.Change(TimeSpan.Zero, System.Threading.Timeout.InfiniteTimeSpan))
                                {
                                    _immediateProcessingRequestPending = true;
                                }
                                else
                                {
                                    Log.Error($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Failed to change the timer to fire immediately!");
                                }
                            }
                            else
                            {
                                Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Immediate processing trigger is already pending");
                            }
                        }
                    }
                    else
                    {
                        // Work unit processing failed, queue it for later retry
                        Log.Info($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Processing failed, adding work unit to retry queue...");
                        // Check if we need to make room for the new work unit
                        if (this.MaxQueueSize > 0 &&
                            _pendingWorkUnits.Count == this.MaxQueueSize)
                        {
                            Log.Info($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Queue is full ({_pendingWorkUnits.Count} work units). Removing oldest work unit...");
                            _pendingWorkUnits.Dequeue(); // Pop the oldest work unit
                        }

                        _pendingWorkUnits.Enqueue(workUnit);
                        Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Queue now has {_pendingWorkUnits.Count} work units.");

                        if (_pendingWorkUnits.Count == 1) // Only schedule timer when the first entry has been added
                        {
                            Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Scheduling timer to retry new work unit");
                            // Start the retry timer
                            RescheduleTimerForRetry();
                            Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Timer has been rescheduled.");

                        }
                        // DO NOT disable the timer as there is already another work unit waiting for retry
                    }
                }
                catch (Exception e)
                {
                    Log.Warning($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Unhandled work unit exception. Retry will not be performed.");
                    Log.Error($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - {e.Message}");
                    Log.Trace(e.ToString());
                    //Don't requeue this work unit as it would just perpetuate the exception forever
                }

                Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Leaving work queue lock...");
            } // end lock

            Log.Trace($"[{InstanceName}] {nameof(AddWorkUnitInBackground)} - Work queue lock released.");
        }

        /// <summary>
        /// Reschedule the timer for the next work unit retry on the queue
        /// </summary>
        private void RescheduleTimerForRetry()
        {
            Log.Debug($"[{InstanceName}] {nameof(RescheduleTimerForRetry)} - Acquiring next retry interval...");
            TimeSpan interval = TimeSpan.FromMinutes(RetryCalculator.CalculateNextRetry());
            Log.Info($"[{InstanceName}] {nameof(RescheduleTimerForRetry)} - Rescheduling timer to fire in {(int)interval.TotalMinutes} minutes...");

            // Start the retry timer
            if (InternalTimer.Change(interval, System.Threading.Timeout.InfiniteTimeSpan) == false)
            {
                Log.Error($"[{InstanceName}] {nameof(RescheduleTimerForRetry)} - Timer change failed!");
            }
            else
            {
                Log.Trace($"[{InstanceName}] {nameof(RescheduleTimerForRetry)} - Timer scheduled to fire in {(int)interval.TotalMinutes} minutes...");
            }
        }

        /// <summary>
        /// Add a work unit to the queue
        /// </summary>
        /// <param name="workUnit">Work unit to add to the queue</param>
        public void AddWorkUnitToQueue(IWorkUnit workUnit)
        {
            Log.Debug($"[{InstanceName}] {nameof(AddWorkUnitToQueue)} - Starting asynchronous task to add work unit...");

            Task.Run(() => AddWorkUnitInBackground(workUnit));

            Log.Debug($"[{InstanceName}] {nameof(AddWorkUnitToQueue)} - Asynchronous task has been started.");
        }

        /// <summary>
        /// Returns boolean indicating if there are pending work units or not
        /// </summary>
        /// <returns>True if there are pending work units, otherwise false</returns>
        public bool HasPendingWorkUnits()
        {
            int count = 0;
            Log.Trace($"[{InstanceName}] {nameof(HasPendingWorkUnits)} - Entering work queue lock...");
            lock (_workQueueLock)
            {
                Log.Trace($"[{InstanceName}] {nameof(HasPendingWorkUnits)} - Work queue lock acquired.");
                count = _pendingWorkUnits.Count;
                Log.Trace($"[{InstanceName}] {nameof(HasPendingWorkUnits)} - Leaving work queue lock...");
            }
            Log.Trace($"[{InstanceName}] {nameof(HasPendingWorkUnits)} - Work queue lock released.");

            Log.Trace($"[{InstanceName}] {nameof(HasPendingWorkUnits)} - Work queue has {count} pending work units");
            return count > 0;
        }

        /// <summary>
        /// Removes any unprocessed work units from the queue
        /// </summary>
        public void ClearQueue()
        {
            Log.Trace($"[{InstanceName}] {nameof(ClearQueue)} - Entering work queue lock...");
            lock (this._workQueueLock)
            {
                Log.Trace($"[{InstanceName}] {nameof(ClearQueue)} - Work queue lock acquired.");

                if (_pendingWorkUnits.Count > 0)
                {
                    // Clear out all work units from the queue
                    Log.Trace($"[{InstanceName}] {nameof(ClearQueue)} - Removing all entries from queue...");
                    _pendingWorkUnits.Clear();
                    Log.Trace($"[{InstanceName}] {nameof(ClearQueue)} - Queue is now cleared");
                }

                Log.Trace($"[{InstanceName}] {nameof(ClearQueue)} - Resetting retry interval...");
                // Reset the retry interval to the default
                RetryCalculator.Reset();

                Log.Trace($"[{InstanceName}] {nameof(ClearQueue)} - Stopping timer...");
                // Turn off the timer
                if (InternalTimer.Change(System.Threading.Timeout.InfiniteTimeSpan,
                    System.Threading.Timeout.InfiniteTimeSpan) == false)
                {
                    Log.Error($"[{InstanceName}] {nameof(ClearQueue)} - Timer change failed!");
                }

                Log.Trace($"[{InstanceName}] {nameof(ClearQueue)} - Leaving work queue lock...");
            } // end lock

            Log.Trace($"[{InstanceName}] {nameof(ClearQueue)} - Work queue lock released.");
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ClearQueue();
                    InternalTimer.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
