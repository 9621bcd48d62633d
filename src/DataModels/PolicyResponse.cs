/*
 * Policy download reply holding a version string and per-plugin policies.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class PolicyResponse
    {
        /// <summary>
        /// AllowNull means this key must be present but may be null. The version key must be
        /// present and non-null.
        /// </summary>
        [JsonProperty(PropertyName = "pluginPolicies", Required = Required.AllowNull)]
        public List<PluginPolicy> PluginPolicies;

        [JsonProperty(PropertyName = "version", Required = Required.Always)]
        public string Version;
        
        // If we use custom constructors we should always define default constructor also
        public PolicyResponse()
        {
     
        }
        
        /// <summary>
        /// Stores the given list reference as is, without copying it.
        /// </summary>
        public PolicyResponse(string version, List<PluginPolicy> pluginPolicies)
        {
            Version = version;
            PluginPolicies = pluginPolicies;
        }
    }
}
