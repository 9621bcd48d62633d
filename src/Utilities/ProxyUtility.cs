/*
 * Turns a proxy setting into a WebProxy, or into null when no proxy should be used.
 * UpdateProxySettings handles the setting itself, and ReConfigureSAProxy reads the stored setting
 * from the device-information plugin, but only while the agent's "ProxyImpersonationFlag" dynamic
 * value is true. The last proxy built is kept in _proxyObject.
 */
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.SupportAssist.Client.DomainModel;
using System;
using System.Globalization;
using System.Net;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Provides proxy settings functionality.
    /// </summary>
    public class ProxyUtility : IProxyUtility
    {
        private IAgent _agent;
        private ILog _log;
        public WebProxy _proxyObject { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProxyUtility(IAgent agent, ILog log)
        {
            _agent = agent;
            _log = log;
        }

        /// <summary>
        /// Update Proxy Settings as per DPROX payload.
        /// </summary>
        /// <param name="proxy">Proxy Settings.</param>
        /// <returns>Returns web proxy settings, null for failure cases.</returns>
        public WebProxy UpdateProxySettings(Proxy proxy)
        {
            // Only the Manual option builds a proxy; a null setting or any other option goes to
            // the final return null.
            if (proxy != null && proxy.ProxyOption == EProxyOption.Manual)
            {
                // The string is built with the invariant culture, so the port appears with no
                // culture-specific formatting; an address that does not form a valid URI makes the
                // Uri constructor throw, and that is not caught here.
                Uri proxyURI = new Uri(string.Create(CultureInfo.InvariantCulture, $"http://{proxy.ProxyAddress}:{proxy.ProxyPort}"));

                if (proxy.IsAuthenticationRequired)
                {
                    // With authentication on, a missing user name or secret code returns null and
                    // leaves _proxyObject as it was.
                    if (string.IsNullOrEmpty(proxy.ProxyUserName))
                    {
                        _log.Error("UpdateProxySettings: SA Proxy Username(" + proxy.ProxyUserName + ") is null or empty so proxy not set.");
                        return null;
                    }
                    if (string.IsNullOrEmpty(proxy.ProxySecretCode))
                    {
                        _log.Error("UpdateProxySettings: SA Proxy password(" + proxy.ProxySecretCode + ") is null or empty so proxy not set.");
                        return null;
                    }

                    NetworkCredential proxyCredentials = new NetworkCredential(proxy.ProxyUserName, proxy.ProxySecretCode);                            
                    // The true argument bypasses the proxy for local addresses; the null argument
                    // gives no bypass list.
                    _proxyObject = new WebProxy(proxyURI, true, null, proxyCredentials);
                    _log.Info("UpdateProxySettings: SA Proxy configuration enabled with authentication.");
                    return _proxyObject;
                }

                // Same proxy with no credentials attached, used when authentication is not
                // required.
                _proxyObject = new WebProxy(proxyURI, true);
                _log.Info("UpdateProxySettings: SA Proxy configuration enabled with no authentication.");
                return _proxyObject;
            }

            // Reached for a null setting or any option other than Manual; _proxyObject is not
            // cleared here.
            _log.Info("UpdateProxySettings: SA Proxy is configured to direct option (proxy setting disabled).");
            return null;
        }

        ///<inheritdoc cref="IProxyUtility.ReConfigureSAProxy"/>
        public WebProxy ReConfigureSAProxy()
        {
            WebProxy WebProxySettings = null;

            // The value is used only when it is a boxed bool that is true; null or any other type
            // leaves the proxy unconfigured.
            var flagObj = _agent.DynamicValueGet("ProxyImpersonationFlag", typeof(bool));
            var deviceInformation = _agent?.FindPluginByType(typeof(IProvideDeviceInformation)) as IProvideDeviceInformation;

            if (deviceInformation?.SAProxy != null && flagObj is bool && (bool)flagObj)
            {
                // The flag is cleared before the proxy is built, so each time the flag is set to
                // true only one call rebuilds the proxy; later calls return null until the flag is
                // set to true again.
                _agent.DynamicValueSet("ProxyImpersonationFlag", false);
                WebProxySettings = UpdateProxySettings(deviceInformation.SAProxy);
            }

            return WebProxySettings;
        }
    }
}
