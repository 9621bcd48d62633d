/*
 * Compresses a string with gzip in memory and returns the compressed bytes through an out
 * parameter, reporting success as a bool instead of throwing.
 */
using System;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Provides helper function to compress content with gzip
    /// </summary>
    public class GzipUtility
    {
        /// <summary>
        /// Compresses the given string into a gzip byte array
        /// </summary>
        /// <param name="content">Raw string to compress</param>
        /// <param name="compressed">Resulting compressed byte array</param>
        /// <returns>Returns true if compression is successful, false otherwise</returns>
        public static bool CompressToByteArray(string content, out byte[] compressed)
        {
            compressed = null;

            // Null or empty input is not compressed at all: the method returns false and
            // compressed stays null.
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            try
            {
                // Get raw byte array
                var raw = Encoding.UTF8.GetBytes(content);

                // Write compressed data to memory
                using (var memoryStream = new MemoryStream())
                {
                    // leaveOpen is true so that disposing the GZipStream, which writes the gzip
                    // trailer, does not also close the MemoryStream that is read next.
                    using (var deflateStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
                    {
                        deflateStream.Write(raw, 0, raw.Length);
                    }

                    // Remove odd trailing bytes at the end of byte[] array
                    memoryStream.Position = 0;
                    // The buffer is sized to the stream's length, so it holds exactly the bytes
                    // written by the gzip stream.
                    var deflateData = new byte[memoryStream.Length];
                    memoryStream.Read(deflateData, 0, deflateData.Length);

                    // Reduce byte[] array to the minimum possible size
                    compressed = new byte[deflateData.Length];
                    // The copy produces a second array of the same length, and that array is what
                    // the caller receives.
                    Buffer.BlockCopy(deflateData, 0, compressed, 0, deflateData.Length);
                }

                return true;
            }
            catch
            {
                // Any exception during encoding or compression is swallowed and reported only as
                // false.
                return false;
            }
        }
    }
}
