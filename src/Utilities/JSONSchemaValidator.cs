/*
 * Loads JSON schemas from the assembly's embedded resources by name and version, and checks JSON
 * text against a loaded schema. ReadJsonSchema builds the resource name and parses it into a
 * JsonSchema; ValidateSchema takes that schema and a JSON string and reports whether it passed,
 * logging each error when a logger is supplied.
 */
using Torritix.Remediation.Agent.Common.Interfaces;
using NJsonSchema;
using System.Collections.Generic;
using NJsonSchema.Validation;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;
using System;
using System.Resources;
using System.Globalization;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Performs validation of json schema
    /// </summary>
    public class JSONSchemaValidator : IJSONSchemaValidator
    {
        /// <summary>
        /// Reads Json Schema
        /// </summary>
        /// <param name="schemaName">schema file name</param>
        /// <param name="policyVersion">policy version of the schema</param>
        /// <param name="jSchema">JsonSchema instance</param>
        /// <returns>Returns true if the schema was read successfully</returns>
        public bool ReadJsonSchema(string schemaName, string policyVersion, out JsonSchema jSchema)
        {
            ValidationUtils.ThrowIfNullOrEmptyString(schemaName, "schemaName");

            jSchema = null;

            try
            {
                // Loads the resource set for the current UI culture, creating it if needed and
                // falling back to parent cultures; the returned set itself is not kept.
                Resources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                string resourceName = null;
                if(policyVersion != null)
                {
                    // Dots in the version become underscores: schemaName "policy" with version
                    // "1.2" looks up "policy_v1_2_schema", and a null version looks up
                    // "policy_schema".
                    resourceName = string.Format("{0}_v{1}_schema", schemaName, policyVersion.Replace('.','_'));
                }
                else
                {
                    resourceName = string.Format("{0}_schema", schemaName);
                }
                // The resource is cast to string, so it must be stored as text holding the schema
                // JSON.
                string resource = (string)Resources.ResourceManager.GetObject(resourceName);
                jSchema = JsonSchema.FromJsonAsync(resource).GetAwaiter().GetResult();

                return true;
            }
            catch (Exception exSchemaNotFoundError)
            {
                // Every failure while loading or parsing is rethrown as a plain Exception carrying
                // the name, version and original message, so this method never returns false.
                throw new Exception(string.Format("Schema Json name {0} and version {1} not found. {2}", schemaName, policyVersion, exSchemaNotFoundError.Message));
            }
        }

        /// <summary>
        /// Validates JSON schema
        /// </summary>
        /// <param name="jsondata">Json message which needs to be validated</param>
        /// <param name="schema">schema to be validated against</param>
        /// <returns>Returns true if the schema validation succeeded, false otherwise</returns>
        public bool ValidateSchema(string jsondata, JsonSchema schema, ILog log = null)
        {
            ValidationUtils.ThrowIfNullOrEmptyString(jsondata, "jsondata");
            ValidationUtils.ThrowIfArgumentNull(schema, "schema");

            // Validate parses the text and collects all schema violations rather than stopping at
            // the first one.
            ICollection<ValidationError> errors = schema.Validate(jsondata);

            foreach (var error in errors)
            {
                if (log != null)
                {
                    log.Error(error.Path + ": Invalid value " + error.Kind.ToString());
                }
            }

            // True only when the error collection is empty; errors are logged only when a logger
            // was passed.
            return errors.Count == 0;
        }
    }
}
