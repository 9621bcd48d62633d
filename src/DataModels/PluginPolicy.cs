/*
 * Policy text for one plugin version and iteration. Names are camelCase in JSON.
 */
using System;
 
using Newtonsoft.Json;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class PluginPolicy
    {
        /// <summary>
        /// Required.Always makes Newtonsoft deserialization throw when any of these four keys is
        /// missing or null.
        /// </summary>
        [JsonProperty(PropertyName = "pluginId", Required = Required.Always)]
        public string PluginId { get; set; }

        [JsonProperty(PropertyName = "version", Required = Required.Always)]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "iteration", Required = Required.Always)]
        public long Iteration { get; set; }

        [JsonProperty(PropertyName = "policy", Required = Required.Always)]
        public string Policy { get; set; }
    }
}
