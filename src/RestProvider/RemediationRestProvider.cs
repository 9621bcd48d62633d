/*
 * Sends the remediation agent's REST calls through the RestSharp client of the base
 * RestServiceProvider. The constructor looks up the device-information plugin, creates the proxy
 * helper, installs a pinned-certificate verifier and subscribes to proxy-configuration events.
 * Each public method checks its inputs and returns null when they fail. It then builds a request
 * with an authorization header, refreshes the client proxy and runs the request synchronously
 * through Execute, since none of the async methods awaits anything. Cancellation is rethrown only
 * when it carries the caller's token; other exceptions are logged and swallowed.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Communication.Rest;
using Torritix.Remediation.Agent.Common;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;
using Torritix.Remediation.Agent.Common.Utilities;
using Torritix.SupportAssist.Client.DomainModel;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Remediation.Agent.Common.RestProvider
{
    /// <summary>
    /// RemediationRestProvider exports methods that
    /// listen to the incoming events and make calls to the required methods.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class RemediationRestProvider : RestServiceProvider, IRemediationRestAdapter, IDeviceRegistrationRestAdapter
    {
        /// <summary>
        /// Set at most once, by SetupToRetrieveDeviceInformation; it stays null if no plugin is
        /// found or the lookup throws, and every ExecuteRequest then returns null for lack of a
        /// token.
        /// </summary>
        IProvideDeviceInformation _provideDeviceInformation;
        private readonly IProxyUtility proxyUtility;
        /// <summary>
        /// Holds the proxy from the most recent ProxyConfigured event; the request methods use
        /// their own local proxy variables instead of this field.
        /// </summary>
        private WebProxy webProxy;

        public RemediationRestProvider(IAgent agent, ILog log) : base(agent, log)
        {
            // A throw from the proxy helper or the certificate factory skips the steps after it,
            // so RemoteCertificateVerifier may stay unset; the error is logged and construction
            // still completes.
            try
            {
                SetupToRetrieveDeviceInformation();
                proxyUtility = new ProxyUtility(agent, log);
                Logger.Info($"{nameof(RemediationRestProvider)}: Validating certificates...");
                RemoteCertificateVerifier = CertificatePinningHashes.CreateCertificateVerifier();
                Logger.Info($"{nameof(RemediationRestProvider)}: Certificate validation completed.");
            }
            catch (Exception e)
            {
                Logger.Error($"{nameof(RemediationRestProvider)}: Exception occurred while validating certificates: " + e.Message);
                Logger.Trace(e.ToString());
            }
            // Outside the try, so the proxy event is subscribed even when certificate setup
            // failed.
            Agent.RegisterForEvent(AgentEvents.Events.ProxyConfigured, new EventManagerHandler(OnProxyConfigured));
        }

        private void OnProxyConfigured(object sender, EventManagerArgs e)
        {
            // The "as" cast passes null for a tag that is not a Proxy; the client proxy changes
            // only when the helper returns a non-null WebProxy, otherwise the previous one stays.
            webProxy = proxyUtility.UpdateProxySettings(e.Tag as Proxy);
            if (webProxy != null)
            {
                RestClient.Proxy = webProxy;
            }
        }

        public async Task<IRestResponse> ExecuteRequest(string apiPath, Method method, List<Tuple<string, string>> queryParameters, Object payload, CancellationToken cancellationToken)
        {
            // Starts as an empty response, so an exception caught below returns this object, while
            // the guard failures return null; callers must handle both.
            IRestResponse result = new RestResponse();
            try
            {
                if (string.IsNullOrEmpty(BaseUri.ToString()))
                {
                    Logger.Error($"{nameof(ExecuteRequest)}: Base URI is null or empty.");
                    return null;
                }
                string jwt = GetDeviceClaimJwt(payload);
                if (string.IsNullOrWhiteSpace(jwt))
                {
                    Logger.Error($"{nameof(ExecuteRequest)}: AuthorizationToken is empty.");
                    return null;
                }

                // A token equal to this resource string short-circuits with the empty response and
                // no network call.
                if (string.Equals(jwt, Resources.NetworkConnectivity))
                {
                    return result;
                }

                Logger.Info($"{nameof(ExecuteRequest)} {BaseUri}{apiPath}: Connecting");

                RestRequest request = new RestRequest(apiPath, method);
                request.AddHeader("authorization", jwt);
                if (queryParameters != null)
                {
                    foreach (var queryParameter in queryParameters)
                    {
                        request.AddQueryParameter(queryParameter.Item1, queryParameter.Item2);
                    }
                }

                if (payload != null)
                {
                    // A non-blank string becomes a JSON body and a non-empty List<byte[]> becomes
                    // file parts; any other payload type, or an empty one, sends the request with
                    // no body or accept header.
                    switch (payload)
                    {
                        case string payloadText when !string.IsNullOrWhiteSpace(payloadText):
                            {
                                request.AddHeader("accept", "application/vnd.ddsp.decl.v1+json");
                                request.AddParameter("application/json", payloadText, ParameterType.RequestBody);

                                break;
                            }
                        case List<byte[]> payloadBytes when payloadBytes.Count > 0:
                            request.AddHeader("accept", "application/vnd.ddsp.decl.v1+json");
                            foreach (var content in payloadBytes)
                            {
                                // Every part shares the form name "filename"; the file name embeds
                                // the current UTC time as a culture-formatted short time, so parts
                                // added in the same minute get the same name.
                                request.AddFileBytes("filename", content, "ExceptionReporting-" + DateTime.UtcNow.ToShortTimeString() + ".7z", "multipart/form-data");
                            }
                            break;
                    }
                }

                // Cancellation is checked only here; Execute receives no token, so a cancel during
                // the HTTP call is not observed.
                cancellationToken.ThrowIfCancellationRequested();

                // The proxy is re-read before each request; a null result keeps whatever proxy the
                // client already has.
                var webProxy = proxyUtility.ReConfigureSAProxy();
                if (webProxy != null)
                {
                    RestClient.Proxy = webProxy;
                }
                result = Execute(request);

                Logger.Info($"{nameof(ExecuteRequest)} {BaseUri}{apiPath}: Returned with response {result.StatusCode}");
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                // Only cancellation tied to this method's token is rethrown; an
                // OperationCanceledException from another token falls into the general catch and
                // is logged instead.
                Logger.Trace($"{nameof(ExecuteRequest)}: Canceling...");

                throw;
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(ExecuteRequest)}: Exception - " + ex.Message);
            }
            return result;
        }

        public async Task<IRestResponse> VerifyTenantApiAsync(string installationKey, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(BaseUri.ToString()))
                {
                    Logger.Error($"{nameof(VerifyTenantApiAsync)}: Base URI is null or empty.");
                    return null;
                }
                // The installation key is UTF-8 encoded, then Base64 encoded, so "abc" becomes
                // "YWJj". An empty key gives an empty string and returns null. A null key makes
                // GetBytes throw, which is caught below and also ends in null.
                string tenantAuth = Convert.ToBase64String(Encoding.UTF8.GetBytes(installationKey));
                if (string.IsNullOrWhiteSpace(tenantAuth))
                {
                    Logger.Error($"{nameof(VerifyTenantApiAsync)}: AuthorizationToken is empty.");
                    return null;
                }
                // A null resource path becomes empty, so the GET goes to BaseUri itself.
                string apiPath = Resources.VerifyTenantPath ?? "";

                Logger.Info($"{nameof(VerifyTenantApiAsync)} {BaseUri}{apiPath}: Connecting");

                RestRequest request = new RestRequest(apiPath, Method.GET);
                // The Base64 value is sent bare, without the "Basic " prefix that
                // RegistrationServiceApiAsync adds.
                request.AddHeader("authorization", tenantAuth);

                cancellationToken.ThrowIfCancellationRequested();

                var webProxy = proxyUtility.ReConfigureSAProxy();
                if (webProxy != null)
                {
                    RestClient.Proxy = webProxy;
                }

                var result = Execute(request);

                Logger.Info($"{nameof(VerifyTenantApiAsync)} {BaseUri}{apiPath}: Returned with response {result.StatusCode}");

                return result;
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                Logger?.Trace($"{nameof(VerifyTenantApiAsync)}: Canceling...");

                throw;
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(VerifyTenantApiAsync)}: Exception occurred while verifying tenant details " + ex.Message);
            }
            return null;
        }

        public async Task<IRestResponse> RegistrationServiceApiAsync(string authHeader, object registrationRequest, CancellationToken cancellationToken, string apiPath)
        {
            try
            {
                // Input checks run before the base URI check, so an empty header or a null request
                // is reported first.
                if (string.IsNullOrWhiteSpace(authHeader) || registrationRequest == null)
                {
                    Logger.Error($"{nameof(RegistrationServiceApiAsync)}: Url and/or auth header and/or registration request is empty");
                    return null;
                }
                if (string.IsNullOrEmpty(BaseUri.ToString()))
                {
                    Logger.Error($"{nameof(RegistrationServiceApiAsync)}: Base URI is null or empty.");
                    return null;
                }
                if (string.IsNullOrEmpty(apiPath))
                {
                    Logger.Error($"{nameof(RegistrationServiceApiAsync)}: API Path is empty");
                    return null;
                }

                RestRequest request = new RestRequest(apiPath, Method.POST);
                // authHeader is expected to be already encoded; only the "Basic " scheme is
                // prepended here.
                request.AddHeader("authorization", "Basic " + authHeader);
                request.AddHeader("accept", "application/json");
                // Json.NET serializes the request object with its default settings into the body.
                request.AddParameter("application/json", JsonConvert.SerializeObject(registrationRequest), ParameterType.RequestBody);
                cancellationToken.ThrowIfCancellationRequested();

                var webProxy = proxyUtility.ReConfigureSAProxy();
                if (webProxy != null)
                {
                    RestClient.Proxy = webProxy;
                }

                var result = Execute(request);
                Logger.Info($"{nameof(RegistrationServiceApiAsync)} {BaseUri}{apiPath}: Returned with response {result.StatusCode}");

                return result;
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                Logger.Trace($"{nameof(RegistrationServiceApiAsync)}: Canceling...");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(RegistrationServiceApiAsync)}: Exception occurred while retrieving device registration details from server " + ex.Message);
                Logger.Trace(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Creates a device claim JWT for the given payload.
        /// </summary>
        /// <param name="payload">payload of the request</param>
        /// <returns>the jwt, or an empty string on failure</returns>
        private string GetDeviceClaimJwt(object payload)
        {
            try
            {
                if (_provideDeviceInformation != null)
                {
                    // Any exception from the plugin is logged and turned into an empty string,
                    // which ExecuteRequest reports as an empty authorization token.
                    return _provideDeviceInformation.CreateDeviceJwt(payload);
                }
                else
                {
                    Logger.Error($"{nameof(GetDeviceClaimJwt)}: DeviceManager is null");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(GetDeviceClaimJwt)}: Exception occured while creating jwt " + ex.Message);
                Logger.Trace(ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Setups to retrieve device information.
        /// </summary>
        private void SetupToRetrieveDeviceInformation()
        {
            try
            {
                if (_provideDeviceInformation == null)
                {
                    // Runs only while the field is null; a failed lookup is logged and leaves it
                    // null, and the direct cast throws, and is logged, if the plugin returned does
                    // not implement the interface.
                    _provideDeviceInformation = (IProvideDeviceInformation)Agent.FindPluginByType(typeof(IProvideDeviceInformation));
                }
            }
            catch (Exception e)
            {
                Logger.Error($"{nameof(SetupToRetrieveDeviceInformation)}: " + e.Message);
                Logger.Trace(e.ToString());
            }
        }
    }
}
