/*
 * Gives the same retry delay in minutes on every call and keeps no state, which makes Reset a
 * no-op; it fills the same IRetryCalculator role as the exponential version for callers that want
 * a fixed interval.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// This class implements the static retry calculation algorithm
    /// Retry calculator is used to calculate the next retry interval
    /// </summary>
    public class StaticRetryCalculator : IRetryCalculator
    {
        /// <summary>
        /// Protected instance of the log object reference
        /// </summary>
        private readonly ILog Log;

        /// <summary>
        /// Protected instance of the calculator instance name
        /// </summary>
        private readonly string InstanceName;

        /// <summary>
        /// Represents the Retry Interval, which is a static value
        /// </summary>
        private int RetryInterval;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log">ILog instance</param>
        /// <param name="instanceName">Work unit instance name</param>
        /// <param name="retryInterval">Represents the max retry Interval, which is a static value.
        /// For example retryInterval = 5, will return 5 minutes.</param>
        public StaticRetryCalculator(ILog log, string instanceName, int retryInterval)
        {
            ValidationUtils.ThrowIfArgumentNull(log, "log");
            ValidationUtils.ThrowIfNullOrEmptyString(instanceName, "instanceName");

            Log = log;
            InstanceName = instanceName;
            // Stored as given with no range check, so zero or a negative number is returned
            // unchanged.
            RetryInterval = retryInterval;
        }

        /// <summary>
        /// Calculates the next retry in minutes
        /// </summary>
        /// <returns></returns>
        public int CalculateNextRetry()
        {
            const string functionName = "CalculateNextRetry";
            Log.Debug($"[{InstanceName}] {functionName} - Static retry value is {RetryInterval} minutes");
            // With retryInterval 5 every call returns 5, however many retries have happened.
            return RetryInterval;
        }

        /// <summary>
        /// Resets the retry logic; a static interval has nothing to reset
        /// </summary>
        public void Reset()
        {
            const string functionName = "CalculateNextRetry";
            // Reset only logs, because no state changes between calls.
            Log.Debug($"[{InstanceName}] {functionName} - Nothing to be done here");
        }
    }
}
