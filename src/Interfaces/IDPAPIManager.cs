/*
 * Encrypts and decrypts with entropy passed on each call instead of stored state, so decryption
 * must use the same entropy that was given at encryption.
 */
using Torritix.Client.Framework.Security;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IDPAPIManager
    {
        SecureByteArray EncryptDataUsingEntropy(SecureByteArray clearTextData, SecureByteArray entropyData);

        SecureByteArray DecryptDataUsingEntropy(SecureByteArray encryptedData, SecureByteArray entropyData);
    }
}
