/*
 * Describes one outgoing REST call: method, query parameters, payload and path, plus the status
 * and content fields inherited from the response type.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class QueryParameter
    {
        public string Key;
        public string Value;
    }


    public class AgentRestRequest : AgentRestResponse
    {
        public AgentRestRequest() : base()
        {
            // Each instance gets a fresh braced, uppercase GUID string, the same shape as the
            // constant ids.
            RequestId = Guid.NewGuid().ToString("B").ToUpper();
        }

        public string EventId;
        public string RequestId;
        public String Tag;
        public Method RestMethod;
        public List<QueryParameter> QueryParameters;
        public Object Payload;
        public string DynamicApiPath;
    }
}
