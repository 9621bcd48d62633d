/*
 * Exercises the remediation REST client stack against a local HTTP echo server: work units posting
 * through RemediationRestProvider or a scripted adapter, the headers, query, body and files the
 * provider sends, proxy construction in ProxyUtility, and certificate pinning over TLS.
 * ServerFixture starts one server per test class on a free loopback port, and every provider is
 * pointed at its BaseUri. The server answers each request with a JSON object describing it, which
 * Echo parses after checking for 200. xUnit builds a new RestTests for each test, so each test
 * gets a fresh Agent with a DeviceInformation plugin registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Security;
using Torritix.Remediation.Agent.Common.AgentEvents;
using Torritix.Remediation.Agent.Common.DataModels;
using Torritix.Remediation.Agent.Common.Exceptions;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.RestProvider;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;
using Torritix.Remediation.Agent.Common.Utilities;
using Torritix.SupportAssist.Client.DomainModel;
using Xunit;
using Server = Torritix.Remediation.Agent.Common.RemediationServer.RemediationServer;

namespace Torritix.Remediation.Agent.Common.Tests
{
    using Agent = Torritix.Client.Framework.Interfaces.Agent;

    /// <summary>
    /// The remediation server stand-in on a free loopback port, shared by the tests of one class.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Host returned by Server.Start, kept so Dispose can shut it down.
        /// </summary>
        private readonly WebApplication _server;

        public ServerFixture()
        {
            // Built before Start so the same URI, trailing slash included, is both the listen
            // address and the providers' BaseUri.
            BaseUri = new Uri($"http://127.0.0.1:{FreePort()}/");
            _server = Server.Start(BaseUri.ToString());
        }

        public Uri BaseUri { get; }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS pick an unused port; the listener is stopped at once
            // so the server can take that port next.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// IDisposable.Dispose is synchronous, so the async shutdown is waited on here; xUnit calls
        /// it once, after the last test of the class.
        /// </summary>
        public void Dispose() => _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Device plugin with fixed answers: every JWT is the text device-jwt, which the tests look for
    /// in the Authorization header, and the certificate, registration and tenant lookups return
    /// null. SAProxy is settable so a test can give the device a proxy.
    /// </summary>
    public class DeviceInformation : IProvideDeviceInformation
    {
        public string CreateDeviceJwt(object payload) => "device-jwt";

        public Proxy SAProxy { get; set; }

        public X509Certificate2 RetrieveDeviceCertificate() => null;

        public RegistrationDetails RetrieveRegistrationInformation() => null;

        public Tenant RetrieveTenantInformation() => null;

        public void GetProxyDetailsFromSA() { }
    }

    public class RestTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;
        private readonly TestLog _log = new TestLog();
        private readonly DeviceInformation _device = new DeviceInformation();
        /// <summary>
        /// Events raised and dynamic values set on this agent stay within one test, since each test
        /// has its own instance.
        /// </summary>
        private readonly Agent _agent = new Agent();

        public RestTests(ServerFixture server)
        {
            _server = server;
            // Registering the plugin lets the provider find a JWT source; a provider built on an
            // Agent without it returns null instead of sending.
            _agent.AddPlugin(_device);
        }

        /// <summary>
        /// The optional agent lets a test swap in one without the device plugin; BaseUri is set
        /// after construction, so a test can still override it.
        /// </summary>
        private RemediationRestProvider Provider(Agent agent = null) => new RemediationRestProvider(agent ?? _agent, _log) { BaseUri = _server.BaseUri };

        /// <summary>
        /// Checking 200 first makes a failed call show up as a status mismatch rather than a JSON
        /// parse error.
        /// </summary>
        private static JObject Echo(IRestResponse response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(response.Content);
        }

        /// <summary>
        /// Work unit that posts a fixed create-problem body and keeps the whole result tuple, so
        /// tests can check both the flag and the response.
        /// </summary>
        private sealed class ProblemUnit : BaseRestWorkUnit, IWorkUnit
        {
            public Tuple<bool, IRestResponse> Result;

            /// <summary>
            /// No post-processing callback; used for the cancellation case.
            /// </summary>
            public ProblemUnit(IRemediationRestAdapter adapter, CancellationToken token)
                : base("problem", new TestLog(), adapter, token, null)
            {
            }

            /// <summary>
            /// Passes sink.Add as the post-processing callback, so the sink records each response
            /// the base class hands on.
            /// </summary>
            public ProblemUnit(IRemediationRestAdapter adapter, List<IRestResponse> sink)
                : base("problem", new TestLog(), adapter, CancellationToken.None, sink.Add)
            {
            }

            public bool PerformProcessing()
            {
                Result = PerformRestProcessing(Resources.CreateProblemPath, Method.POST, null, "{\"RuleId\":1}");
                return Result.Item1;
            }
        }

        /// <summary>
        /// Scripted by its two fields: a set Failure is thrown synchronously from ExecuteRequest
        /// rather than as a faulted task; otherwise a response carrying only Status is returned.
        /// </summary>
        private sealed class StatusAdapter : IRemediationRestAdapter
        {
            public HttpStatusCode Status;
            public Exception Failure;

            public Task<IRestResponse> ExecuteRequest(string apiPath, Method method, List<Tuple<string, string>> queryParameters, object payload, CancellationToken cancellationToken)
            {
                if (Failure != null)
                {
                    throw Failure;
                }
                return Task.FromResult<IRestResponse>(new RestResponse { StatusCode = Status });
            }
        }

        [Fact]
        public void WorkUnit_ThroughTheRealProvider_PostsTheProblemAndPostProcessesTheEcho()
        {
            // Success through the real provider must reach the callback with the echoed POST, path
            // and body.
            var sink = new List<IRestResponse>();
            var unit = new ProblemUnit(Provider(), sink);

            Assert.True(unit.PerformProcessing());

            JObject echo = Echo(Assert.Single(sink));
            Assert.Equal(("POST", "/api/v2/endpoint/create-problem", "{\"RuleId\":1}"), ((string)echo["method"], (string)echo["path"], (string)echo["body"]));
        }

        [Fact]
        public void WorkUnit_StatusBranches_SuccessRetryAbortAndCancellation()
        {
            // One unit walks every branch: 200 returns true and calls the callback; status 0, 500,
            // 503 and 504 return false and keep the response; 404 throws AbortWorkUnitException;
            // an adapter exception returns false with no response.
            var adapter = new StatusAdapter();
            var sink = new List<IRestResponse>();
            var unit = new ProblemUnit(adapter, sink);

            adapter.Status = HttpStatusCode.OK;
            Assert.True(unit.PerformProcessing());
            Assert.Single(sink);
            foreach (var transient in new[] { (HttpStatusCode)0, HttpStatusCode.InternalServerError, HttpStatusCode.ServiceUnavailable, HttpStatusCode.GatewayTimeout })
            {
                adapter.Status = transient;
                Assert.False(unit.PerformProcessing());
                Assert.Equal(transient, unit.Result.Item2.StatusCode);
            }
            adapter.Status = HttpStatusCode.NotFound;
            Assert.Throws<AbortWorkUnitException>(() => unit.PerformProcessing());
            // Still one entry: neither the transient statuses nor the 404 reached the callback.
            Assert.Single(sink);

            adapter.Failure = new InvalidOperationException("socket closed");
            Assert.False(unit.PerformProcessing());
            Assert.Null(unit.Result.Item2);

            // An OperationCanceledException carrying the unit's own cancelled token is rethrown,
            // while one from an unrelated token is handled like any other failure and returns
            // false.
            using var cancel = new CancellationTokenSource();
            cancel.Cancel();
            adapter.Failure = new OperationCanceledException(cancel.Token);
            Assert.Throws<OperationCanceledException>(() => new ProblemUnit(adapter, cancel.Token).PerformProcessing());
            adapter.Failure = new OperationCanceledException(new CancellationTokenSource().Token);
            Assert.False(unit.PerformProcessing());
        }

        [Fact]
        public async Task ExecuteRequest_SendsTheDeviceJwtQueryAndPayload()
        {
            var provider = Provider();
            var query = new List<Tuple<string, string>> { Tuple.Create("deviceId", "D1"), Tuple.Create("page", "2") };

            // Query tuples become query-string parameters and the string payload is sent as the
            // JSON body, with the device JWT as Authorization.
            JObject json = Echo(await provider.ExecuteRequest("/api/v2/knowledgebase/rules", Method.POST, query, "{\"a\":1}", CancellationToken.None));
            Assert.Equal(("device-jwt", "D1", "2", "{\"a\":1}"), ((string)json["authorization"], (string)json["query"]["deviceId"], (string)json["query"]["page"], (string)json["body"]));
            Assert.StartsWith("application/json", (string)json["contentType"]);

            // A list of byte arrays is sent as multipart files, one per array and each named
            // filename; sizes 3 and 5 come back in order.
            JObject files = Echo(await provider.ExecuteRequest(Resources.UploadLogPath, Method.POST, null, new List<byte[]> { new byte[3], new byte[5] }, CancellationToken.None));
            Assert.Equal(new long[] { 3, 5 }, files["files"].Select(f => (long)f["size"]));
            Assert.All(files["files"], f => Assert.Equal("filename", (string)f["name"]));

            // Agent without the device plugin: the call returns null.
            var noPlugin = Provider(new Agent());
            Assert.Null(await noPlugin.ExecuteRequest("/x", Method.GET, null, null, CancellationToken.None));
        }

        [Fact]
        public async Task VerifyTenant_SendsTheInstallationKeyInBase64()
        {
            // Authorization carries the Base64 of the key's UTF-8 bytes, with no scheme prefix.
            JObject json = Echo(await Provider().VerifyTenantApiAsync("install-key", CancellationToken.None));
            Assert.Equal(("GET", "/api/v2/endpoint/verify-tenant", Convert.ToBase64String(Encoding.UTF8.GetBytes("install-key"))),
                ((string)json["method"], (string)json["path"], (string)json["authorization"]));
        }

        [Fact]
        public async Task Registration_SendsBasicAuthAndTheRequestAsJson()
        {
            var provider = Provider();
            var request = new RegisterDeviceRequest { Csr = "csr", DeviceId = "D1", DeviceProperties = new DeviceProperties { ServiceTag = "TAG" } };

            // The credential is sent behind a Basic prefix and the request is serialized to JSON;
            // the body is deserialized back to check a nested property.
            JObject json = Echo(await provider.RegistrationServiceApiAsync("dXNlcjpwYXNz", request, CancellationToken.None, Resources.RegisterDevicePath));
            Assert.Equal(("Basic dXNlcjpwYXNz", "/api/v2/endpoint/register-device"), ((string)json["authorization"], (string)json["path"]));
            Assert.Equal("TAG", JsonConvert.DeserializeObject<RegisterDeviceRequest>((string)json["body"]).DeviceProperties.ServiceTag);

            // An empty credential or an empty path makes the call return null instead of sending.
            Assert.Null(await provider.RegistrationServiceApiAsync("", request, CancellationToken.None, Resources.RegisterDevicePath));
            Assert.Null(await provider.RegistrationServiceApiAsync("dXNlcjpwYXNz", request, CancellationToken.None, ""));
        }

        [Fact]
        public void ProxyUtility_BuildsAProxyOnlyForManualSettings_WithCredentialsWhenRequired()
        {
            var utility = new ProxyUtility(_agent, _log);
            var manual = new Proxy { ProxyOption = EProxyOption.Manual, ProxyAddress = "proxy.example", ProxyPort = 8080 };

            Assert.Equal(new Uri("http://proxy.example:8080/"), utility.UpdateProxySettings(manual).Address);
            Assert.Null(utility.UpdateProxySettings(new Proxy { ProxyOption = EProxyOption.Direct, ProxyAddress = "proxy.example" }));
            Assert.Null(utility.UpdateProxySettings(null));

            // With authentication required, a user name alone gives null; once the secret is set
            // too, the proxy carries both as a NetworkCredential.
            manual.IsAuthenticationRequired = true;
            manual.ProxyUserName = "user";
            Assert.Null(utility.UpdateProxySettings(manual));
            manual.ProxySecretCode = "secret";
            var credentials = (NetworkCredential)utility.UpdateProxySettings(manual).Credentials;
            Assert.Equal(("user", "secret"), (credentials.UserName, credentials.Password));
        }

        [Fact]
        public void ProxyUtility_RebuildsTheDeviceProxyOncePerImpersonationFlag()
        {
            var utility = new ProxyUtility(_agent, _log);
            _device.SAProxy = new Proxy { ProxyOption = EProxyOption.Manual, ProxyAddress = "proxy.example", ProxyPort = 3128 };

            // Null until the agent's ProxyImpersonationFlag is true; the next call builds the
            // proxy from the device's SAProxy and sets the flag back to false, so a third call is
            // null again.
            Assert.Null(utility.ReConfigureSAProxy());
            _agent.DynamicValueSet("ProxyImpersonationFlag", true);
            Assert.Equal(3128, utility.ReConfigureSAProxy().Address.Port);
            Assert.Equal(false, _agent.DynamicValueGet("ProxyImpersonationFlag", typeof(bool)));
            Assert.Null(utility.ReConfigureSAProxy());
        }

        [Fact]
        public async Task ProxyConfiguredEvent_SendsLaterCallsThroughTheProxy()
        {
            var provider = Provider();
            // A .invalid name never resolves, so the call can only succeed by going through the
            // proxy.
            provider.BaseUri = new Uri("http://remediation.invalid/");

            // The provider already exists when the event is raised, so it must pick the proxy up
            // from the event; the proxy is the fixture's server, which still reports the request
            // path.
            _agent.RaiseEvent(Events.ProxyConfigured, new Proxy { ProxyOption = EProxyOption.Manual, ProxyAddress = _server.BaseUri.Host, ProxyPort = _server.BaseUri.Port });

            JObject json = Echo(await provider.VerifyTenantApiAsync("key", CancellationToken.None));
            Assert.Equal("/api/v2/endpoint/verify-tenant", (string)json["path"]);
        }

        [Fact]
        public async Task Pinning_RefusesAServerWhoseCertificateIsNotRootedAtThePinnedRoots()
        {
            using var key = RSA.Create(2048);
            using var cert = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            // Round-tripped through PFX so the TLS server gets the certificate loaded together
            // with its private key.
            using var serverCert = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepts one connection and returns the bytes read after the handshake; any failure,
            // including a refused handshake, yields 0.
            Task<int> requestBytes = Task.Run(async () =>
            {
                using var client = await listener.AcceptTcpClientAsync();
                using var tls = new SslStream(client.GetStream());
                try
                {
                    await tls.AuthenticateAsServerAsync(serverCert);
                    return await tls.ReadAsync(new byte[1024]);
                }
                catch (Exception)
                {
                    return 0;
                }
            });

            var provider = Provider();
            Assert.IsType<SslCertVerifier>(provider.RemoteCertificateVerifier);
            // https on the raw listener port, so the request meets the self-signed server
            // directly.
            provider.BaseUri = new Uri($"https://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
            IRestResponse response = await provider.VerifyTenantApiAsync("key", CancellationToken.None);
            listener.Stop();

            // Status 0 with an ErrorException means no HTTP response arrived, and 0 bytes read on
            // the server shows no request was sent over the refused connection.
            Assert.Equal((HttpStatusCode)0, response.StatusCode);
            Assert.NotNull(response.ErrorException);
            Assert.Equal(0, await requestBytes);
        }
    }
}
