/*
 * Holds the logger and instance name that every work unit uses to tag its log lines, and rejects a
 * missing name or logger at construction so subclasses can use both without null checks.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// BaseWorkUnit is the basis for all work units that can be added to the AssetRemediationWorkUnitOrchestrator
    /// instance
    /// </summary>
    public abstract class BaseWorkUnit
    {
        /// <summary>
        /// Protected instance of the agent logger used for logging
        /// </summary>
        protected readonly ILog Log;

        /// <summary>
        /// Protected instance to the name assigned to this instance
        /// </summary>
        protected readonly string InstanceName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instanceName">Name to be assigned to the instance</param>
        /// <param name="log">Logger instance reference</param>
        protected BaseWorkUnit(string instanceName, ILog log)
        {
            // A null or empty name is rejected here, so every "[InstanceName]" log prefix built by
            // subclasses always has text in it.
            ValidationUtils.ThrowIfNullOrEmptyString(instanceName, "instanceName");
            ValidationUtils.ThrowIfArgumentNull(log, "log");

            InstanceName = instanceName;
            Log = log;
        }
    }
}
