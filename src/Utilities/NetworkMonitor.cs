/*
 * Reports whether the machine has network connectivity by asking two native checks through the
 * shared RemediationNativeMethods instance; any exception from them counts as no connection.
 */
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Agent.Common.Interop;
using System;
using System.Net.NetworkInformation;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    public class NetworkMonitor
    {
        private readonly ILog _log;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="log">Logger instance reference</param>
        public NetworkMonitor(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Returns true if network is connected and able to connect to internet, false otherwise
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                try
                {
                    // Both checks must pass, and && stops at the first false, so
                    // InternetAttemptConnect runs only when InternetGetConnectedState reports a
                    // connection.
                    return Torritix.Remediation.Agent.Common.Interop.RemediationNativeMethods.Instance.InternetGetConnectedState(this._log) &&
                        Torritix.Remediation.Agent.Common.Interop.RemediationNativeMethods.Instance.InternetAttemptConnect(this._log);
                }
                catch (Exception ex)
                {
                    _log?.Error("NetworkMonitor : " + ex.Message);
                    _log?.Trace($"NetworkMonitor : {ex}");

                    // Default, no network connection detected
                    return false;
                }
            }
        }
    }
}
