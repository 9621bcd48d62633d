/*
 * Encrypts and decrypts byte data with Windows DPAPI at local-machine scope, using entropy bound
 * to this machine's operating-system serial number. SetEntropy must be called first. It joins the
 * caller's random entropy with the serial number read through WMI, hashes the result with SHA-256
 * and keeps it in _entropy. EncryptData and DecryptData both pass that stored entropy to
 * ProtectedData, so data decrypts only with the same random entropy on a system reporting the same
 * serial number.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;
using Torritix.Client.Framework.Security;
using Torritix.Client.Framework.Security.Interfaces;
using Torritix.Remediation.Agent.Common.Utilities;
using System;
using System.Security.Cryptography;
using System.Text;
 
namespace Torritix.Remediation.Agent.Common.DCFCommon
{
    public class DPAPIEncryptDecrypt
    {
        /// <summary>
        /// Hashed entropy built by SetEntropy. It is null until SetEntropy runs, and stays null if
        /// SetEntropy runs on a system with no readable serial number.
        /// </summary>
        private SecureByteArray _entropy;

        public DPAPIEncryptDecrypt()
        {
        }

        /// <summary>
        /// Generates the hashed entropy from the given entropy and the OS serial number.
        /// </summary>
        /// <param name="randomEntropy">Random generated entropy.</param>
        /// <returns>The hashed form of entropy.</returns>
        private SecureByteArray GenerateHashedFullEntropy(SecureByteArray randomEntropy)
        {
            byte[] osSerialNumber = GetOsSerialNumber();

            // With no serial there is no entropy, so later EncryptData or DecryptData calls fail
            // their null check on _entropy.
            if (osSerialNumber == null)
            {
                return null;
            }

            var entropy = randomEntropy.ToDecryptedBytes(DataProtectionScope.LocalMachine);

            // Entropy comes first, then the serial. For example, 16 entropy bytes and a
            // 10-character ASCII serial give a 26-byte buffer, which hashes to 32 bytes.
            PinnedArray<byte> completeEntropy = new PinnedArray<byte>(entropy.Length + osSerialNumber.Length);
            Buffer.BlockCopy(entropy.Data, 0, completeEntropy.Data, 0, entropy.Length);
            Buffer.BlockCopy(osSerialNumber, 0, completeEntropy.Data, entropy.Length, osSerialNumber.Length);

            return new SecureByteArray(CryptoHelper.GenerateHashBytes(completeEntropy.Data, HashType.SHA256, true));
        }

        /// <summary>
        /// Method to get the OSSerial Number.
        /// </summary>
        /// <returns>Returns the Serial Number.</returns>
        private byte[] GetOsSerialNumber()
        {
            var osInfo = WmiOpSysInfo.Discover();
            if (osInfo == null)
            {
                return null;
            }

            // An empty serial string also yields null, so the entropy is never built from the
            // random part alone.
            if (string.IsNullOrEmpty(osInfo.SerialNumber))
            {
                return null;
            }
            return Encoding.UTF8.GetBytes(osInfo.SerialNumber);
        }


        /// <summary>
        /// Sets entropy for encryption-decryption.
        /// </summary>
        /// <param name="entropy"></param>
        public void SetEntropy(SecureByteArray entropy)
        {
            ValidationUtils.ThrowIfArgumentNull(entropy, nameof(entropy));
            _entropy = GenerateHashedFullEntropy(entropy);
        }

        /// <summary>
        /// Protects/Encrypts the token given.
        /// </summary>
        /// <param name="clearTextData"></param>
        /// <returns></returns>
        public SecureByteArray EncryptData(SecureByteArray clearTextData) 
        {
            ValidationUtils.ThrowIfArgumentNull(_entropy, nameof(_entropy));
            ValidationUtils.ThrowIfArgumentNull(clearTextData, nameof(clearTextData));

            // Protect and Unprotect must be given the same entropy. With LocalMachine scope, any
            // account on this machine can unprotect the data if it has that entropy.
            SecureByteArray encryptedData = new SecureByteArray(System.Security.Cryptography.ProtectedData.Protect(
                clearTextData.ToDecryptedBytes(DataProtectionScope.LocalMachine).Data,
                _entropy.ToDecryptedBytes(DataProtectionScope.LocalMachine).Data,
                DataProtectionScope.LocalMachine));

            return encryptedData;
        }

        /// <summary>
        /// Unprotects/Decrypts the token.
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <returns></returns>
        public SecureByteArray DecryptData(SecureByteArray encryptedData)
        {
            ValidationUtils.ThrowIfArgumentNull(_entropy, nameof(_entropy));
            ValidationUtils.ThrowIfArgumentNull(encryptedData, nameof(encryptedData));

            // Unprotect throws CryptographicException when the data was protected with different
            // entropy or on another machine.
            SecureByteArray clearTextData = new SecureByteArray(System.Security.Cryptography.ProtectedData.Unprotect(
                encryptedData.ToDecryptedBytes(DataProtectionScope.LocalMachine).Data,
                _entropy.ToDecryptedBytes(DataProtectionScope.LocalMachine).Data,
                DataProtectionScope.LocalMachine));

            return clearTextData;
        }
    }
}
