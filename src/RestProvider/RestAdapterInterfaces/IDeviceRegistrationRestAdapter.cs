using RestSharp;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces
{
    /// <summary>
    /// Interface to handle registration requests.
    /// </summary>
    public interface IDeviceRegistrationRestAdapter : IRestAdapter
    {
        /// <summary>
        /// Call to verify tenant api with the registration id.
        /// </summary>
        /// <param name="registrationId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IRestResponse> VerifyTenantApiAsync(string registrationId, CancellationToken cancellationToken);

        /// <summary>
        /// Call to register api with the bearer token.
        /// </summary>
        /// <param name="authHeader"></param>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="apiPath"></param>
        /// <returns></returns>
        Task<IRestResponse> RegistrationServiceApiAsync(string authHeader, object request, CancellationToken cancellationToken, string apiPath);
    }
}
