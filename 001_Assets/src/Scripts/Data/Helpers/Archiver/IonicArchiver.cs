/*
 * Decompresses zlib data into a new byte array by streaming it through ZLibStream into a memory
 * buffer.
 */
using System.IO;
using System.IO.Compression;

namespace Data
{
    /// <summary>
    /// Распаковка zlib
    /// </summary>
    public class IonicArchiver : IArchiver
    {
        public byte[] decompressZlib(byte[] byteArray)
        {
            // Disposing the ZLibStream also disposes the input MemoryStream it wraps.
            using (ZLibStream zlib = new ZLibStream(new MemoryStream(byteArray), CompressionMode.Decompress))
            using (MemoryStream result = new MemoryStream())
            {
                zlib.CopyTo(result);
                return result.ToArray();
            }
        }
    }
}
