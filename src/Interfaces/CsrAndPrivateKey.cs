namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// A certificate signing request and the private key of its key pair.
    /// </summary>
    public class CsrAndPrivateKey
    {
        public string Csr { get; set; }

        public byte[] PrivateKey { get; set; }
    }
}
