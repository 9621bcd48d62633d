/*
 * Adds a certificate extension method that hashes the certificate's raw encoded bytes with SHA-256
 * and returns the digest base64url-encoded.
 */
using Jose;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Remediation.Agent.Common
{
    public static class CertificateExtension
    {
        public static string Sha256Thumbprint (this X509Certificate2 cert)
        {
            using var sha256 = new SHA256Managed();
            return Base64Url.Encode (sha256.ComputeHash(cert.RawData));
        }
    }
}
