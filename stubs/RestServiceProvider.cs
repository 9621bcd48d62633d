// Stand-in for the agent framework's RestServiceProvider
// (Torritix.Client.Framework.Plugin.Communication.Rest): sends each request with RestSharp to
// BaseUri and lets RemoteCertificateVerifier check the server's TLS certificate.
using System;
using RestSharp;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Security.Interfaces;

namespace Torritix.Client.Framework.Plugin.Communication.Rest
{
    public abstract class RestServiceProvider
    {
        protected RestServiceProvider(IAgent agent, ILog log)
        {
            Agent = agent;
            Logger = log;
        }

        public IAgent Agent { get; }

        public ILog Logger { get; }

        public Uri BaseUri { get; set; }

        public RestClient RestClient { get; } = new RestClient();

        public ISslCertVerifier RemoteCertificateVerifier { get; set; }

        public IRestResponse Execute(IRestRequest request)
        {
            RestClient.BaseUrl = BaseUri;
            RestClient.RemoteCertificateValidationCallback = RemoteCertificateVerifier == null ? null : RemoteCertificateVerifier.ValidateServerCertificate;
            return RestClient.Execute(request);
        }
    }
}
