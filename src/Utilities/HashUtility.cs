/*
 * Computes SHA-256 digests of a string (as UTF-8) or a byte array and returns them as lowercase
 * hexadecimal text, two characters per byte, 64 characters in all.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    public static class HashUtility
    {
        /// <summary>
        /// A null string makes Encoding.UTF8.GetBytes throw ArgumentNullException; a byte 0x0A is
        /// written as "0a" by the "x2" format.
        /// </summary>
        public static string SHA256_Hash(string value)
        {
            using (SHA256 hash = SHA256.Create())
            {
                return String.Concat(hash.ComputeHash(Encoding.UTF8.GetBytes(value))
                    .Select(item => item.ToString("x2")));
            }
        }

        public static string SHA256_Hash(byte[] value)
        {
            using (SHA256 hash = SHA256.Create())
            {
                return String.Concat(hash.ComputeHash(value)
                    .Select(item => item.ToString("x2")));
            }
        }
    }
}
