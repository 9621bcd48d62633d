/*
 * Typed message. Without a string converter, Type serializes as its number.
 */
using Newtonsoft.Json;
 
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class IoTMessage
    {
        [JsonProperty("Type")]
        public MessageType Type { get; set; }

        public string Content { get; set; }
    }
}
