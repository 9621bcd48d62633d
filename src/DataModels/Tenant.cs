/*
 * Tenant record with an id, a separate UId, a name, an API key and an enabled flag.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class Tenant
    {
        public string Id { get; set; }

        public string UId { get; set; }

        public string Name { get; set; }

        public string ApiKey { get; set; }

        public bool Enabled { get; set; }
    }
}
