namespace Torritix.Remediation.Agent.Common
{
   using Torritix.Client.Framework.Security;
   using Torritix.Client.Framework.Security.Interfaces;
   using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public static class CertificatePinningHashes
    {
        #region Private Fields
        private static readonly string[] AzureTrustedRootSubjectPublicKeyInfoHashes = new string[]
            {
                "0a5f47b3c4a96999307c75f5890d9bc58b7cea0dc1bf14d420686cfaabeb6b84",
                "61a0cdb75732f8a52e50ddd92f501f677d47461dfde549f6c7a8a90a2ba7618b",
                "4809496d5d2850f0fd27f35cb20343184d26000b24e99217957ee75974fcd8f2"
            };

        private static readonly string[] EntrustPublicKeyInfoHash = new string[]
            {
                "76ee8590374c715437bbca6bba6028eadde2dc6dbbb8c3f610e851f11d1ab7f5"
            };
        #endregion

        #region Public Methods        
        /// <summary>
        /// Method that returns an ISslCertVerifier that can be used to validate that the server's certificate is rooted
        /// at one of the known trusted root certificates, which will be used to verify the server's public keys.
        /// </summary>
        /// <returns>An ISslCertVerifier to use to verify the server's certificate.</returns>
        public static ISslCertVerifier CreateCertificateVerifier()
        {
            // Create the CertVerifier that will be used to pin the server's cert to a known trusted root
            SslCertVerifier certVerifier = new(VerifierOption.VerifyCertRootedAtTrustedRoot | VerifierOption.VerifyTransportNotSecure);

            // Add the list of trusted root SubjectPublicKeyInfo hashes to use as trusted roots to pin against
            SubjectPublicKeyInfoHashes trustedRootHashes = new();
            trustedRootHashes.Add(AzureTrustedRootSubjectPublicKeyInfoHashes);
            trustedRootHashes.Add(EntrustPublicKeyInfoHash);
            certVerifier.TrustedRootCerts = trustedRootHashes;
            return certVerifier;
        }
        #endregion
    }
}
