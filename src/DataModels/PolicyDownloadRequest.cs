/*
 * Asks for policy at a version, listing each plugin and its version.
 */
using System.Collections.Generic;
 
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class PolicyDownloadRequest
    {
        public string Version { get; set; }

        public List<PluginRequest> PluginRequests { get; set; }
    }
}
