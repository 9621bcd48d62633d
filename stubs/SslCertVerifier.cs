// Stand-in for the agent framework's certificate pinning (Torritix.Client.Framework.Security):
// a server chain is accepted only when it has no error other than its root not being trusted
// by this machine (a pinned root need not be in the machine's store), and the SHA-256 of its
// root's SubjectPublicKeyInfo, in lower-case hex, is one of the trusted root hashes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Torritix.Client.Framework.Security.Interfaces;

namespace Torritix.Client.Framework.Security.Interfaces
{
    public interface ISslCertVerifier
    {
        bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);
    }
}

namespace Torritix.Client.Framework.Security
{
    [Flags]
    public enum VerifierOption
    {
        VerifyCertRootedAtTrustedRoot = 1,
        VerifyTransportNotSecure = 2
    }

    public class SubjectPublicKeyInfoHashes
    {
        private readonly HashSet<string> _hashes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public void Add(IEnumerable<string> hashes)
        {
            _hashes.UnionWith(hashes);
        }

        public bool Contains(string hash)
        {
            return _hashes.Contains(hash);
        }
    }

    public class SslCertVerifier : ISslCertVerifier
    {
        public SslCertVerifier(VerifierOption options)
        {
            Options = options;
        }

        public VerifierOption Options { get; }

        public SubjectPublicKeyInfoHashes TrustedRootCerts { get; set; } = new SubjectPublicKeyInfoHashes();

        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if ((sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None
                || chain == null || chain.ChainStatus.Any(status => (status.Status & ~X509ChainStatusFlags.UntrustedRoot) != X509ChainStatusFlags.NoError))
            {
                return false;
            }
            X509Certificate2 root = chain.ChainElements.LastOrDefault()?.Certificate;
            if (root == null)
            {
                return false;
            }
            string hash = Convert.ToHexStringLower(SHA256.HashData(root.PublicKey.ExportSubjectPublicKeyInfo()));
            return TrustedRootCerts.Contains(hash);
        }
    }
}
