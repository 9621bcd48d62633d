/*
 * Holds an HTTP status code and body text. XmlIgnore keeps both out of XML serialization.
 */
using System;
using System.Net;
using System.Xml.Serialization;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class AgentRestResponse
    {
        [XmlIgnore]
        public HttpStatusCode StatusCode;

        [XmlIgnore]
        public String Content;
    }
}
