/*
 * Declares one operation that turns zlib-compressed bytes into decompressed bytes.
 */
using System.IO.Compression;

namespace Data
{
    public interface IArchiver
    {
        byte[] decompressZlib(byte[] byteArray);
    }
}
