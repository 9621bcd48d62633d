/*
 * Maps each agent plugin to a fixed braced GUID id and a version string. Each plugin is a nested
 * struct that holds only constants, so an instance carries no data and the values are read by
 * name. All thirteen entries share version "1.0".
 */
using System;

namespace Torritix.Remediation.Agent.Common
{
    public static class PluginLookup
    {
        /// <summary>
        /// Every nested struct repeats this pattern of an Id and a Version constant. Adding a
        /// plugin means adding another such pair.
        /// </summary>
        public struct DeviceRegistration
        {
            /// <summary>
            /// Ids are uppercase braced GUID strings, the same shape AgentRestRequest produces with
            /// format "B".
            /// </summary>
            public const string Id = "{B34DDBE5-352C-4763-87BE-A41DFE04AA5A}";
            /// <summary>
            /// As const values, these are copied into referencing assemblies at compile time, so a
            /// changed Id or Version reaches those assemblies only after they are rebuilt.
            /// </summary>
            public const string Version = "1.0";
        }

        public struct ExecutionManager
        {
            public const string Id = "{F385D3D8-E63D-4538-A044-578795B7EC73}";
            public const string Version = "1.0";
        }

        public struct IoTHubManager
        {
            public const string Id = "{41C55BEF-9451-4342-B2FB-1ECC36DE709E}";
            public const string Version = "1.0";
        }

        public struct LogReporting
        {
            public const string Id = "{A7B2B0BC-EC8F-4DAF-B393-5B1733BCC26B}";
            public const string Version = "1.0";
        }

        public struct Policy
        {
            public const string Id = "{F4F9AE2C-DF55-45AC-AB71-733B2F72C46F}";
            public const string Version = "1.0";
        }

        public struct ProblemIdentification
        {
            public const string Id = "{9AB786EE-04FD-40C6-8E78-BC28F9D2F0E1}";
            public const string Version = "1.0";
        }

        public struct Rules
        {
            public const string Id = "{96DF2605-E637-4478-9ABD-649C30D4447C}";
            public const string Version = "1.0";
        }

        public struct SARegistration
        {
            public const string Id = "{B87261EB-19AB-44FD-9F0A-0FCEDA86EC5F}";
            public const string Version = "1.0";
        }

        public struct Startup
        {
            public const string Id = "{2A8F20A0-E85C-4182-95D1-C3777661444A}";
            public const string Version = "1.0";
        }

        /// <summary>
        /// Survey plugins are split into separate agent and user entries with distinct ids.
        /// </summary>
        public struct SurveyAgentPlugin
        {
            public const string Id = "{C59C0FF2-A9CF-4FF2-A471-2771A0A54735}";
            public const string Version = "1.0";
        }

        public struct SurveyUserPlugin
        {
            public const string Id = "{6AAAF833-8DF8-4744-B828-CEB8C064D5B8}";
            public const string Version = "1.0";
        }

        public struct TelemetryRules
        {
            public const string Id = "{7BBB7D46-EAF5-4D68-AFB6-7D6FBCC5E780}";
            public const string Version = "1.0";
        }

        public struct XMLicenseRegistration
        {
            public const string Id = "{ABFCF905-1349-435E-8D65-3B6B9404D92D}";
            public const string Version = "1.0";
        }
    }
}
