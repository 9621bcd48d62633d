/*
 * Produces retry delays in minutes that double on each call, capped by a maximum value and by a
 * maximum number of retries. State is one counter that CalculateNextRetry advances and Reset sets
 * back to zero, so one instance must serve one retry sequence at a time. Trace with
 * MaximumRetryCount 5 and MaximumAllowedResult 5: successive calls return 2, 4, 5 (8 capped), 5
 * (16 capped), then 5 on every later call. The first value is 2 rather than 1, because the counter
 * is raised before the power is taken.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;
using Torritix.Remediation.Agent.Common.Interfaces;
using System;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// This class implements the exponential retry calculation algorithm focused on base 2
    /// </summary>
    public class ExponentialRetryCalculator : IRetryCalculator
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
        /// Instance variable used to hold the number of the time the CalculateNextRetry method has been called
        /// </summary>
        private uint _retryCounter;

        /// <summary>
        /// Represents the max retry we do in case of exponential retry
        /// </summary>
        private readonly uint MaximumRetryCount;

        /// <summary>
        /// Represents the maximum result of the exponential algorithm observed
        /// </summary>
        private readonly int MaximumAllowedResult;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log">ILog instance</param>
        /// <param name="instanceName">Work unit instance name</param>
        /// <param name="maximumRetryCount">Represents the max retry we do in case of exponential retry.
        /// For example maximumRetryCount = 5, means we will retry max 5 times and in the fifth attempt it will return 5 minutes, post that we will retry after 5 minutes. /// </param>
        /// <param name="maximumAllowedResult">Represent the max value of exponential value we can get. 
        /// For example if we can calculate max=5 then you pass 4.
        /// The algorithm is to double every retry, (0,1,2,4,8,16), is maximum value is 5 we will
        /// return 4 instead of 8</param>
        public ExponentialRetryCalculator(ILog log, string instanceName, uint maximumRetryCount, int maximumAllowedResult)
        {
            ValidationUtils.ThrowIfArgumentNull(log, "log");
            ValidationUtils.ThrowIfNullOrEmptyString(instanceName, "instanceName");

            Log = log;
            InstanceName = instanceName;
            MaximumRetryCount = maximumRetryCount;
            MaximumAllowedResult = maximumAllowedResult;

            _retryCounter = 0;

        }

        /// <summary>
        /// Calculates the next number of minutes to wait before retrying a failed downloaded
        /// </summary>
        /// <returns>Return the minutes based on the multiply 2 exponential algorithm</returns>
        public int CalculateNextRetry()
        {
            const string functionName = "CalculateNextRetry";
            Log.Debug($"[{this.InstanceName}] {functionName} - Initial retry counter value is {_retryCounter}");

            // The cap is checked before incrementing: with counter 4 and MaximumRetryCount 5 the
            // test 4 + 1 >= 5 holds, so the counter is pinned at 5 and every later call returns
            // MaximumAllowedResult at once. With MaximumRetryCount 0 or 1 the very first call
            // already returns the cap.
            if (this._retryCounter + 1 >= MaximumRetryCount)
            {
                Log.Debug($"[{this.InstanceName}] {functionName} - Retry counter will meet or exceed the maximum allowed number of retries ({MaximumRetryCount})");

                // our retry calculations would exceed our allotted number of retries - cap it
                // to the maximum number of retries and return the maximum allowed result
                _retryCounter = MaximumRetryCount;
                Log.Debug($"[{this.InstanceName}] {functionName} - Returning maximum allowed result of {MaximumAllowedResult} minutes");
                return MaximumAllowedResult;
            }

            // Increment the retry counter and calculate the next retry value...
            this._retryCounter++;
            // Math.Pow returns a double, so a large counter cannot overflow here; the comparison
            // below keeps the value within MaximumAllowedResult.
            var result = Math.Pow(2, this._retryCounter);
            Log.Debug($"[{this.InstanceName}] {functionName} - Calculated exponential value is {result}");

            // For example, counter 3 gives 8; with MaximumAllowedResult 5 this returns 5 but
            // leaves the counter at 3, so the next call gives 16 and is capped as well.
            if (result >= MaximumAllowedResult)
            {
                Log.Debug($"[{this.InstanceName}] {functionName} - Exponential value calculation result ({result}) has met or exceeded the maximum allowed result ({MaximumAllowedResult})");

                // Awesome! The calculation has resulted in the maximum or has exceed the maximum - return
                // the maximum allowed result instead!
                return MaximumAllowedResult;
            }

            // The cast is exact because the value is a power of two already shown to be below an
            // int.
            var iResult = (int)result;
            Log.Debug($"[{this.InstanceName}] {functionName} - Exponential retry value is {iResult} minutes");
            return iResult;
        }

        /// <summary>
        /// Resets the exponential retry counter (logic)
        /// </summary>
        public void Reset()
        {
            const string functionName = "CalculateNextRetry";
            Log.Debug($"[{this.InstanceName}] {functionName} - Resetting retry counter...");
            // After a reset the next CalculateNextRetry starts the sequence again at 2.
            this._retryCounter = 0;
            Log.Debug($"[{this.InstanceName}] {functionName} - Retry counter is now {_retryCounter}");
        }
    }
}
