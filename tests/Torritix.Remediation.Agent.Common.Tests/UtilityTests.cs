/*
 * Covers the small helpers in Utilities, the AzureDeviceClient wrapper and data-model conversions,
 * each checked against an independent computation or a fixed expected value. Certificates are
 * generated in memory, so no test touches a store or file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Azure.Devices.Client;
using Newtonsoft.Json;
using Torritix.Remediation.Agent.Common.DataModels;
using Torritix.Remediation.Agent.Common.MicrosoftWrappers;
using Torritix.Remediation.Agent.Common.Utilities;
using Xunit;

namespace Torritix.Remediation.Agent.Common.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void Sha256Thumbprint_IsTheBase64UrlHashOfTheRawCertificate()
        {
            using var key = RSA.Create(2048);
            using var cert = new CertificateRequest("CN=device", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));

            // Expected value is base64url without padding, taken over the SHA-256 of the DER
            // bytes: trailing = removed, + becomes -, / becomes _.
            string expected = Convert.ToBase64String(SHA256.HashData(cert.RawData)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Assert.Equal(expected, cert.Sha256Thumbprint());
        }

        [Fact]
        public void Gzip_CompressesTextThatDecompressesBack_AndRefusesEmptyText()
        {
            Assert.True(GzipUtility.CompressToByteArray("remediation log line", out byte[] compressed));
            // Decompressed with the framework's own GZipStream, so the output must be standard
            // gzip.
            using var reader = new StreamReader(new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress));
            Assert.Equal("remediation log line", reader.ReadToEnd());

            // Empty text is refused: false and a null array.
            Assert.False(GzipUtility.CompressToByteArray("", out byte[] none));
            Assert.Null(none);
        }

        [Fact]
        public void Sha256_OfTextAndOfBytes_IsLowerCaseHex()
        {
            const string abc = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";
            // Lowercase hex digest of the UTF-8 text abc; the string and byte overloads must
            // agree.
            Assert.Equal(abc, HashUtility.SHA256_Hash("abc"));
            Assert.Equal(abc, HashUtility.SHA256_Hash(Encoding.UTF8.GetBytes("abc")));
        }

        [Fact]
        public void RandomNumber_LiesFromTwoUpToTheInterval()
        {
            for (int i = 0; i < 50; i++)
            {
                // InRange is inclusive, so for interval 5 every result must be 2, 3 or 4; fifty
                // draws make a stray value likely to show.
                Assert.InRange(RandomNumGenerator.GetRandomNumber(5), 2, 4);
            }
        }

        /// <summary>
        /// Counts calls; its Dispose does not call the base, so only the wrapper's calls are
        /// recorded.
        /// </summary>
        private sealed class RecordingDeviceClient : DeviceClient
        {
            public int Closed, Disposed;

            public override System.Threading.Tasks.Task CloseAsync()
            {
                Closed++;
                return base.CloseAsync();
            }

            public override void Dispose() => Disposed++;
        }

        [Fact]
        public void AzureDeviceClient_ClosesAndDisposesItsClientOnce()
        {
            var client = new RecordingDeviceClient();
            var wrapper = new AzureDeviceClient(client);
            wrapper.Dispose();
            // The second Dispose must do nothing: close and dispose each happen once.
            wrapper.Dispose();
            Assert.Equal((1, 1), (client.Closed, client.Disposed));
        }

        [Fact]
        public void DataModels_MetadataFromTree_StatusAsText_AndRequestId()
        {
            var dto = new ExecutionTreeDto { Id = 4, DeviceId = "dev", TenantId = "ten", IncidentId = 9, RemediationStatus = RemediationStatus.NoRemediation };
            // The explicit conversion copies the identity fields and maps RemediationStatus onto
            // Status.
            var metadata = (ExecutionTreeMetadata)dto;
            Assert.Equal((4, "dev", "ten", 9, RemediationStatus.NoRemediation), (metadata.Id, metadata.DeviceId, metadata.TenantId, metadata.IncidentId, metadata.Status));

            // The enum is written and read as its name, not its number.
            Assert.Contains("\"RemediationStatus\":\"NoRemediation\"", JsonConvert.SerializeObject(dto));
            Assert.Equal(RemediationStatus.Success, JsonConvert.DeserializeObject<ExecutionTreeDto>("{\"RemediationStatus\":\"Success\"}").RemediationStatus);

            string requestId = new AgentRestRequest().RequestId;
            // RequestId is an uppercase GUID in braces, and each new request gets a different one.
            Assert.Matches("^\\{[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}\\}$", requestId);
            Assert.NotEqual(requestId, new AgentRestRequest().RequestId);
        }
    }
}
