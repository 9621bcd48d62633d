/*
 * Drives WorkUnitProcessor with counting work units that fail a set number of times, checking when
 * failed units are retried, how the queue bound drops units, and how the retry timer is set and
 * stopped. ManualTimer stands in for the timer so the test decides when retries fire and can read
 * every delay the processor sets.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.MicrosoftWrappers;
using Torritix.Remediation.Agent.Common.Utilities;
using Xunit;

namespace Torritix.Remediation.Agent.Common.Tests
{
    public class WorkUnitProcessorTests
    {
        /// <summary>
        /// Fails until called more than failures times, e.g. failures 1: attempt 1 gives false,
        /// attempt 2 true; a negative count throws on every call. Attempts uses Interlocked because
        /// the processor calls from its own thread.
        /// </summary>
        private sealed class CountingUnit : IWorkUnit
        {
            private readonly int _failures;
            public int Attempts;

            public CountingUnit(int failures) => _failures = failures;

            public bool PerformProcessing()
            {
                if (_failures < 0)
                {
                    Interlocked.Increment(ref Attempts);
                    throw new InvalidOperationException("broken unit");
                }
                return Interlocked.Increment(ref Attempts) > _failures;
            }
        }

        private sealed class ManualTimer : ISystemThreadingTimer
        {
            public event SystemThreadingTimerEventHandler FireHandler;
            public List<TimeSpan> Delays { get; } = new List<TimeSpan>();
            public bool Disposed;

            public bool Change(TimeSpan delayBeforeFiring, TimeSpan repeatDelay)
            {
                // Locked because Change can run on the processor's thread while the test reads
                // Delays.
                lock (Delays) Delays.Add(delayBeforeFiring);
                return true;
            }

            /// <summary>
            /// Runs the handler on the calling thread, so the retries are done when Fire returns.
            /// </summary>
            public void Fire() => FireHandler?.Invoke(this, new SystemThreadingTimerEventArgs());

            public void Dispose() => Disposed = true;
        }

        /// <summary>
        /// Polls for up to 10 seconds and fails the test on timeout.
        /// </summary>
        private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)));

        [Fact]
        public void DefaultConstructor_RunsUnitAtOnce_AndRetriesPendingWhenAnotherSucceeds()
        {
            using var processor = new WorkUnitProcessor(new TestLog(), "wup", 0);
            var flaky = new CountingUnit(1);
            processor.AddWorkUnitToQueue(flaky);
            // The flaky unit failed its first attempt and is held as pending.
            WaitFor(() => processor.HasPendingWorkUnits());

            var good = new CountingUnit(0);
            processor.AddWorkUnitToQueue(good);

            // The good unit's success triggers a retry of the pending unit, which now succeeds on
            // its second attempt.
            WaitFor(() => !processor.HasPendingWorkUnits());
            Assert.Equal(1, good.Attempts);
            Assert.Equal(2, flaky.Attempts);
        }

        [Fact]
        public void InjectedTimer_RetriesFailedUnitsOnTheTimerAtTheCalculatorsInterval()
        {
            var log = new TestLog();
            // Real timer with a zero interval, so the unit is retried promptly: two failures, then
            // success on attempt 3.
            using var processor = new WorkUnitProcessor(log, "wup", 0, new StaticRetryCalculator(log, "retry", 0), new SystemThreadingTimer());
            var unit = new CountingUnit(2);

            processor.AddWorkUnitToQueue(unit);

            WaitFor(() => unit.Attempts == 3 && !processor.HasPendingWorkUnits());
        }

        [Fact]
        public void QueueIsBounded_ThrowingUnitsAreDropped_ClearAndDisposeStopTheTimer()
        {
            var log = new TestLog();
            var timer = new ManualTimer();
            // Bound of 2 with three failing units: the oldest is dropped when the third arrives,
            // so Fire retries only the last two, giving attempts 1, 2, 2.
            var processor = new WorkUnitProcessor(log, "wup", 2, new StaticRetryCalculator(log, "retry", 5), timer);
            var units = new[] { new CountingUnit(100), new CountingUnit(100), new CountingUnit(100) };
            foreach (var unit in units)
            {
                processor.AddWorkUnitToQueue(unit);
                WaitFor(() => unit.Attempts == 1);
            }
            var throwing = new CountingUnit(-1);
            processor.AddWorkUnitToQueue(throwing);
            WaitFor(() => throwing.Attempts == 1);
            // Gives the processor time to finish with the throwing unit before Delays is read.
            Thread.Sleep(100);

            // A static interval of 5 is set on the timer as five minutes.
            Assert.Equal(TimeSpan.FromMinutes(5), timer.Delays[^1]);
            timer.Fire();
            Assert.Equal(new[] { 1, 2, 2 }, Array.ConvertAll(units, u => u.Attempts));
            // The throwing unit was dropped after its one attempt, not retried.
            Assert.Equal(1, throwing.Attempts);

            processor.ClearQueue();
            Assert.False(processor.HasPendingWorkUnits());
            // ClearQueue stops the timer by setting an infinite delay.
            Assert.Equal(Timeout.InfiniteTimeSpan, timer.Delays[^1]);
            processor.Dispose();
            Assert.True(timer.Disposed);
        }
    }
}
