// Stand-in, off Windows only, for DPAPI (System.Security.Cryptography.ProtectedData and
// DataProtectionScope): AES-GCM under a key derived from this machine's id (/etc/machine-id, else
// the machine name), the user for CurrentUser, and the entropy, so that data protected with one
// entropy does not unprotect with another.
using System.IO;
using System.Text;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser,
        LocalMachine
    }

    public static class ProtectedData
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        public static byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            ArgumentNullException.ThrowIfNull(userData);
            // Output is a 12-byte nonce, a 16-byte tag and then the ciphertext, so 5 bytes protect
            // to 33. This is not DPAPI's blob format, so blobs made on Windows fail to unprotect
            // here.
            byte[] output = new byte[NonceSize + TagSize + userData.Length];
            Span<byte> nonce = output.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using var aes = new AesGcm(Key(optionalEntropy, scope), TagSize);
            aes.Encrypt(nonce, userData, output.AsSpan(NonceSize + TagSize), output.AsSpan(NonceSize, TagSize));
            return output;
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            ArgumentNullException.ThrowIfNull(encryptedData);
            if (encryptedData.Length < NonceSize + TagSize)
            {
                throw new CryptographicException("The data is not protected data.");
            }
            byte[] output = new byte[encryptedData.Length - NonceSize - TagSize];
            using var aes = new AesGcm(Key(optionalEntropy, scope), TagSize);
            aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize), encryptedData.AsSpan(NonceSize, TagSize), output);
            return output;
        }

        private static byte[] Key(byte[] entropy, DataProtectionScope scope)
        {
            string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            string owner = scope == DataProtectionScope.CurrentUser ? Environment.UserName : "";
            return HKDF.DeriveKey(HashAlgorithmName.SHA256, Encoding.UTF8.GetBytes(machineId), 32, entropy ?? Array.Empty<byte>(), Encoding.UTF8.GetBytes(owner));
        }
    }
}
