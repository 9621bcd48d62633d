using Torritix.Client.Framework.Common;
using NJsonSchema;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IJSONSchemaValidator
    {
        bool ReadJsonSchema(string schemaName, string policyVersion, out JsonSchema jSchema);

        /// <summary>
        /// The schema has to be created already using ReadJsonSchema() method
        /// If validation fails, the method returns false and also logs the error message
        /// </summary>
        /// <param name="jsondata"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        bool ValidateSchema(string jsondata, JsonSchema schema, ILog log = null);
    }
}
