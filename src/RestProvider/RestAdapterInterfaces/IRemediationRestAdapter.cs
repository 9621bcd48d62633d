using RestSharp;
using System.Collections.Generic;
using System.Threading;

namespace Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces
{
    /// <summary>
    /// Interface to handle requests based on REST API for remediation error library.
    /// </summary>
    public interface IRemediationRestAdapter : IRestAdapter
    {
        /// <summary>
        /// Method to execute for remediation involving OS image and mapping.
        /// </summary>
        /// <param name="apiPath"></param>
        /// <param name="method"></param>
        /// <param name="queryParameters"></param>
        /// <param name="payload"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<IRestResponse> ExecuteRequest(string apiPath, Method method, List<System.Tuple<string, string>> queryParameters, object payload, CancellationToken cancellationToken);
    }
}
