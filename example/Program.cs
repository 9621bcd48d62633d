// The one short example: it does the agent's part. It hands the agent a device-information
// plug-in, creates the REST provider against the server given on the command line, verifies a
// tenant and queues one work unit that creates a problem on the server.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Jose;
using Newtonsoft.Json;
using RestSharp;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common;
using Torritix.Remediation.Agent.Common.DataModels;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.RestProvider;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;
using Torritix.Remediation.Agent.Common.Utilities;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.Remediation.Agent.Common.Example
{
    /// <summary>
    /// The device-registration plug-in's part: signs each request's payload under a key it makes.
    /// </summary>
    public class DeviceInformation : IProvideDeviceInformation
    {
        /// <summary>
        /// A new 2048-bit key is made for each instance and never exported, so every JWT from one
        /// instance carries a signature only that instance's key can produce, and two instances
        /// sign with different keys.
        /// </summary>
        private readonly RSA _key = RSA.Create(2048);

        public string CreateDeviceJwt(object payload)
        {
            // A string payload is signed as it stands; any other object is serialized to JSON
            // first, so a string that already holds JSON is not wrapped in quotes a second time.
            return JWT.Encode(payload as string ?? JsonConvert.SerializeObject(payload), _key, JwsAlgorithm.RS256);
        }

        /// <summary>
        /// This member and the next four give null or do nothing, so a caller asking this plug-in
        /// for a certificate, registration details, tenant or proxy gets none.
        /// </summary>
        public X509Certificate2 RetrieveDeviceCertificate() => null;

        public RegistrationDetails RetrieveRegistrationInformation() => null;

        public Tenant RetrieveTenantInformation() => null;

        public Proxy SAProxy => null;

        public void GetProxyDetailsFromSA()
        {
        }
    }

    public class CreateProblemWorkUnit : BaseRestWorkUnit, IWorkUnit
    {
        private readonly CreateProblemRequest _request;

        /// <summary>
        /// The work unit is named after its own type, and CancellationToken.None means nothing
        /// outside can cancel its REST call.
        /// </summary>
        public CreateProblemWorkUnit(ILog log, IRemediationRestAdapter restAdapter, CreateProblemRequest request, PostProcessRestResponseDelegate processingDelegate)
            : base(nameof(CreateProblemWorkUnit), log, restAdapter, CancellationToken.None, processingDelegate)
        {
            _request = request;
        }

        public bool PerformProcessing()
        {
            // The body is the request given at construction, serialized to JSON, and the third
            // argument is null; only the first item of the tuple that PerformRestProcessing
            // returns is reported back as this unit's result.
            return PerformRestProcessing(Resources.CreateProblemPath, Method.POST, null, JsonConvert.SerializeObject(_request)).Item1;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both the server URI and the installation key are required; the exit code is 2 for
            // wrong usage, 1 when the problem is not created in time and 0 otherwise.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: Example <server base URI> <installation key>");
                return 2;
            }

            var log = new ConsoleLog();
            // The class name is written out in full because, inside this namespace, the bare name
            // Agent would resolve to the namespace Torritix.Remediation.Agent before the class.
            var agent = new Torritix.Client.Framework.Interfaces.Agent();
            // Agent.FindPluginByType returns the first added plug-in of the asked type, so this
            // instance answers for IProvideDeviceInformation.
            agent.AddPlugin(new DeviceInformation());
            var provider = new RemediationRestProvider(agent, log) { BaseUri = new Uri(args[0]) };

            // The async call is blocked on, because Main is synchronous; the response may be null,
            // which the ?. operators on the next line allow for.
            IRestResponse tenant = provider.VerifyTenantApiAsync(args[1], CancellationToken.None).GetAwaiter().GetResult();
            Console.WriteLine($"Tenant verification: {(int?)tenant?.StatusCode} {tenant?.Content}");

            // The callback runs on the processor's side and sets this event, which releases the
            // wait further down in Main.
            using var created = new ManualResetEventSlim();
            using var processor = new WorkUnitProcessor(log, "Example", 10);
            var request = new CreateProblemRequest { RuleId = 7, Type = "DiskSpace", RuleType = "PowerShell", Metadata = new() { ["FreeMegabytes"] = 512 } };
            processor.AddWorkUnitToQueue(new CreateProblemWorkUnit(log, provider, request, response =>
            {
                Console.WriteLine($"Create problem: {(int)response.StatusCode} {response.Content}");
                created.Set();
            }));

            // If the event is not set within 30 seconds, Main returns 1, and the using
            // declarations dispose the processor and the event as Main exits.
            if (!created.Wait(TimeSpan.FromSeconds(30)))
            {
                Console.WriteLine("Create problem: no success within 30 seconds; the work unit waits for its retry.");
                return 1;
            }
            return 0;
        }
    }
}
