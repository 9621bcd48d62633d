/*
 * Checks that schemas looked up by name, or by name and version, accept and reject the JSON the
 * tests give them, and that Resources returns its stored strings. Each test reads a schema with
 * ReadJsonSchema, which returns true when it finds one and throws for a name it does not know. It
 * then passes JSON text to ValidateSchema, which returns whether the text fits and, when given a
 * TestLog, records why a document fails. Documents meant to pass are written by JsonConvert from
 * the data model classes, so the schemas are checked against Newtonsoft's own output, dates and
 * enums included.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NJsonSchema;
using Torritix.Remediation.Agent.Common.DataModels;
using Torritix.Remediation.Agent.Common.Utilities;
using Xunit;

namespace Torritix.Remediation.Agent.Common.Tests
{
    public class JSONSchemaValidatorTests
    {
        private readonly JSONSchemaValidator _validator = new JSONSchemaValidator();

        [Fact]
        public void SchemaReadByName_AcceptsTheModelItDescribes_AndLogsWhyAnotherDocumentFails()
        {
            Assert.True(_validator.ReadJsonSchema("DeviceRegistrationResponse", null, out JsonSchema schema));
            var log = new TestLog();

            string response = JsonConvert.SerializeObject(new RegisterDeviceResponse { IdentityCert = "cert", IdScope = "scope" });
            Assert.True(_validator.ValidateSchema(response, schema, log));
            Assert.Empty(log.Errors);

            // The log is the same one that stayed empty for the valid response, so the IdScope
            // error found here came from this document, where IdScope is the number 5 rather than
            // text.
            Assert.False(_validator.ValidateSchema("{\"IdScope\": 5}", schema, log));
            Assert.Contains(log.Errors, e => e.Contains("IdScope"));
        }

        [Fact]
        public void SchemaReadByNameAndVersion_IsAnObjectSchema()
        {
            Assert.True(_validator.ReadJsonSchema("RulesPolicy", "1.0", out JsonSchema schema));
            Assert.True(_validator.ValidateSchema("{\"anything\": [1]}", schema));
            // An object with any property passes and a top-level array fails, so this pins down
            // only that the schema's root type is object.
            Assert.False(_validator.ValidateSchema("[1]", schema));
        }

        [Fact]
        public void DownloadResponseSchemas_AcceptTheModelsAsNewtonsoftWritesThem()
        {
            var tree = new Tree { IsRoot = true, Node = new Node { Id = 1, Name = "root" }, Children = new List<Tree> { new Tree { IsLeaf = true, Node = new Node { Id = 2, ParentId = 1 } } } };
            var dto = new ExecutionTreeDto { Id = 3, ExecutionTree = tree, RemediationStatus = RemediationStatus.Processing };
            // Conditions and Operators use collection initializers without new, which call Add on
            // the lists the model already holds; a model whose constructor left them null would
            // throw here.
            var rules = new DownloadRulesResponse
            {
                IsSuccess = true,
                Data = new RulesData
                {
                    Count = 1,
                    Rules = new List<RemediationRule> { new RemediationRule { Rule = new Rule { Id = 7 }, Schedule = new Schedule { Date = DateTime.UtcNow, DayOfWeek = DayOfWeek.Monday }, Expression = new Expression { Conditions = { new Condition { Field = "f" } }, Operators = { "and" } } } }
                }
            };

            Assert.True(_validator.ReadJsonSchema("ExecutionTreeDownloadResponse", null, out JsonSchema treeSchema));
            Assert.True(_validator.ValidateSchema(JsonConvert.SerializeObject(dto), treeSchema));
            Assert.False(_validator.ValidateSchema("{\"RemediationStatus\": \"Unknown\"}", treeSchema));
            Assert.True(_validator.ReadJsonSchema("RulesDownloadResponse", null, out JsonSchema rulesSchema));
            Assert.True(_validator.ValidateSchema(JsonConvert.SerializeObject(rules), rulesSchema));
        }

        [Fact]
        public void UnknownSchemaName_Throws()
        {
            // Assert.Throws matches the exact type, so a subclass such as ArgumentException would
            // fail this test; the message must also name the unknown schema.
            var error = Assert.Throws<Exception>(() => _validator.ReadJsonSchema("NoSuchPolicy", "2.0", out _));
            Assert.Contains("NoSuchPolicy", error.Message);
        }

        [Fact]
        public void Strings_ComeFromTheEmbeddedResources()
        {
            Assert.Equal("/api/v2/endpoint/verify-tenant", Resources.VerifyTenantPath);
            // The value carries its own double quotes, so it is already a JSON string literal.
            Assert.Equal("\"starting\"", Resources.PluginStateStarting);
        }
    }
}
