namespace Torritix.Remediation.Agent.Common
{
    using Torritix.Client.Framework.Security;
    using System.Diagnostics.CodeAnalysis;
    using Torritix.Remediation.Agent.Common.Interfaces;

    [ExcludeFromCodeCoverage]
    public class DPAPIManager: IDPAPIManager
    {
        /// <summary>
        /// Encrypt the specified data using entropy and DP API
        /// </summary>
        /// <param name="clearTextData">data to be encrypted</param>
        /// <param name="entropyData">Entropy to be used for encrypting data</param>
        /// <returns>returns encrypted data</returns>
        public SecureByteArray EncryptDataUsingEntropy(SecureByteArray clearTextData, SecureByteArray entropyData)
        {
            try
            {
                var dpapiEncryptDecrypt = new DCFCommon.DPAPIEncryptDecrypt();
                dpapiEncryptDecrypt.SetEntropy(entropyData);
                return dpapiEncryptDecrypt.EncryptData(clearTextData);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Method to Decrypt the data using the specified Entropy
        /// </summary>
        /// <param name="encryptedData">data to be decrypted</param>
        /// <param name="entropyData">Entropy to be used to decrypt the data</param>
        /// <returns>returns decrypted data</returns>
        public SecureByteArray DecryptDataUsingEntropy(SecureByteArray encryptedData, SecureByteArray entropyData)
        {
            try
            {
                var dpapiEncryptDecrypt = new DCFCommon.DPAPIEncryptDecrypt();
                dpapiEncryptDecrypt.SetEntropy(entropyData);
                return dpapiEncryptDecrypt.DecryptData(encryptedData);
            }
            catch
            {
                throw;
            }
        }
    }
}
