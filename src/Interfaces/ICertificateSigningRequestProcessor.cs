/*
 * Creates a key pair with a Csr, then stores the returned identity certificate with that private
 * key.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface ICertificateSigningRequestProcessor
    {
        CsrAndPrivateKey GenerateKeyPairAndCreateCsr();

        bool StoreIdentityCert(string identityCert, byte[] privateKey);
    }
}
