/*
 * Stores and reads registry strings that are encrypted with the injected DPAPI manager, using
 * per-location random entropy that is itself kept in the registry. SaveDeviceRegisteredInRegistry
 * gets or creates that entropy under path\Tenant and writes the encrypted value beside it;
 * RetrieveEncryptedRegistryValue reverses this given the same entropy. All registry access goes
 * through the injected wrapper. Exceptions are caught only to be rethrown unchanged, so every
 * failure reaches the caller.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Security;
using Torritix.Remediation.Agent.Common.Interfaces;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Enables the user to interact with the registry and dpapi
    /// </summary>
    public class RegistryUtility : IRegistryUtility
    {
        /// <summary>
        /// Instance of the registry wrapper implementation to use
        /// </summary>
        private readonly IRegistryWrapper RegistryWrapper;

        /// <summary>
        /// Registry key name to be used for tenant
        /// </summary>
        private const string _TenantRegKeyName = "Tenant";

        /// <summary>
        /// Instance of the DPAPI manager implementation to use
        /// </summary>
        private readonly IDPAPIManager DpapiManager;

        /// <summary>
        /// Length of the entropy to be used
        /// </summary>
        private const int _EntropyLength = 256;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="regWrapper">Registry wrapper implementation</param>
        /// <param name="dpapiMgr">DPAPI manager implementation</param>
        public RegistryUtility(IRegistryWrapper regWrapper, IDPAPIManager dpapiMgr)
        {

            this.RegistryWrapper = regWrapper;
            this.DpapiManager = dpapiMgr;
        }

        /// <summary>
        /// Get the entropy if exists,else generate a new one
        /// </summary>
        /// <param name="path">The path of entropy to retrieve</param>
        /// <returns>The entropy corresponding to the path</returns>
        public SecureByteArray GetOrGenerateEntropy(string path)
        {
            SecureByteArray entropy = null;
            try
            {
                // The entropy lives in a value named "ReValue" under the given path, stored as
                // base64 text.
                string encodedValue = RegistryWrapper.GetRegKeyString(path, "ReValue");
                if (!string.IsNullOrEmpty(encodedValue))
                {
                    entropy = new SecureByteArray(Convert.FromBase64String(encodedValue));
                }

                // When nothing was stored, 256 fresh random bytes are generated, and their base64
                // form is written back so that later calls for the same path return the same
                // entropy.
                if (string.IsNullOrEmpty(encodedValue) || entropy == null)
                {
                    // A stored value that is not valid base64 makes Convert.FromBase64String throw
                    // instead of being replaced.
                    entropy = new SecureByteArray(CryptoHelper.GenerateRandomBytes(_EntropyLength));

                    // encode the generated entropy to be saved in the registry
                    string encodedEntropy = Convert.ToBase64String(entropy.ToDecryptedBytes(DataProtectionScope.LocalMachine).Data);

                    // saving the entropy value in the registry
                    RegistryWrapper.SetRegKeyString(path, "ReValue", encodedEntropy);
                }
            }
            catch
            {
                // Rethrowing with a bare throw keeps the original exception and stack trace.
                throw;
            }
            return entropy;
        }

        /// <summary>
        /// Store the encrypted value to the registry
        /// </summary>
        /// <param name="key">Represents the registry key</param>
        /// <param name="value">Represents the value to be encrypted</param>
        /// <param name="path">Represents the path of the registry key</param>
        public void SaveDeviceRegisteredInRegistry(string key, string value, string path)
        {
            try
            {
                var accountIdByteArray = Encoding.UTF8.GetBytes(value);

                // The entropy and the encrypted value share the path\Tenant sub-key; the entropy
                // sits under the name "ReValue", so a key of "ReValue" would write over it.
                SecureByteArray secureEntropy = GetOrGenerateEntropy(Path.Combine(path, _TenantRegKeyName));

                var encryptedValue = Convert.ToBase64String(DpapiManager.EncryptDataUsingEntropy(new SecureByteArray(accountIdByteArray), secureEntropy).
                                            ToDecryptedBytes(DataProtectionScope.LocalMachine).Data);

                // The value name is the key parameter and the data is base64 text of the encrypted
                // bytes.
                RegistryWrapper.SetRegKeyString(Path.Combine(path, _TenantRegKeyName), key, encryptedValue);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// To read back what SaveDeviceRegisteredInRegistry(k, v, p) wrote, call this with key
        /// "Tenant", value k, path p, and the entropy from GetOrGenerateEntropy(p\Tenant); any
        /// other entropy cannot decrypt the data.
        /// </summary>
        public string RetrieveEncryptedRegistryValue(string key, string value, string path, SecureByteArray entropy)
        {
            try
            {
                byte[] ciphertext = null;

                if (string.IsNullOrWhiteSpace(key))
                {
                    throw new ArgumentNullException(nameof(key));
                }
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentNullException(nameof(value));
                }

                string fullPath = Path.Combine(path, key);
                string cipherTextDecoded = RegistryWrapper.GetRegKeyString(fullPath, value);

                // A missing value, or one stored as "false" in any letter case, returns null
                // instead of decrypting.
                if (cipherTextDecoded == null || cipherTextDecoded.ToUpperInvariant().Equals("FALSE"))
                {
                    return null;
                }
                // Text that is not valid base64 throws FormatException here.
                ciphertext = Convert.FromBase64String(cipherTextDecoded);

                using (var dataToUnProtect = new SecureByteArray(ciphertext))
                {
                    // Both secure arrays are disposed when the using blocks end, after the
                    // plaintext has been turned into a UTF-8 string.
                    using (var plainText = this.DpapiManager.DecryptDataUsingEntropy(dataToUnProtect, entropy))
                    {
                        return Encoding.UTF8.GetString(plainText.ToDecryptedBytes(DataProtectionScope.LocalMachine).Data);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves the registry value from a specified registry key path
        /// </summary>
        /// <param name="key">Represents the registry key</param>
        /// <param name="value">Represents the value used to get the data during decryption</param>
        /// <param name="path">Represents the Registry path</param>
        /// <returns>string representation of registry value</returns>
        public string RetrieveRegistryValue(string key, string value, string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    throw new ArgumentNullException(nameof(key));
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentNullException(nameof(value));
                }

                string fullPath = Path.Combine(path, key);

                // Plain read with no decryption; keys or value names that are empty or whitespace
                // are rejected above with ArgumentNullException.
                return RegistryWrapper.GetRegKeyString(fullPath, value, "");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes a registry key/value pair
        /// </summary>
        /// <param name="regPath">Registry path</param>
        /// <param name="key">Registry key name</param>
        public void DeleteRegistryKeys(string regPath, string key)
        {
            try
            {
                // Exceptions from the wrapper are passed to the caller unchanged.
                RegistryWrapper.DeleteValue(regPath, key, true);
            }
            catch(Exception)
            {
                throw;
            }

        }
    }
}
