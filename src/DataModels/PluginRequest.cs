/*
 * Names a plugin id and version to ask policy for.
 */
using System;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class PluginRequest
    {
        public string PluginId { get; set; }

        public string Version { get; set; }
    }
}
