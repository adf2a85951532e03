/*
 * Compresses and decompresses whole byte arrays with one of three methods chosen by the document's
 * compression setting: raw GZip, raw Deflate, or a Zip archive holding a single entry. Each call
 * works entirely in memory and returns a new array. Decompression must be given the same method
 * that was used to compress, and any other method value throws NotSupportedException.
 */
using System.IO;
using System.IO.Compression;

using VelroRa.HelperCode.FileComponents;

namespace VelroRa.HelperCode
{
    public class TordaraCompressionHelpers
    {
        #region Compression Functions (PUBLIC)

        public static byte[] CompressByteArray(byte[] data, TordaraCompressionMethods compressionMethod)
        {
            if (compressionMethod == TordaraCompressionMethods.GZipStream)
            {
                MemoryStream cs = new MemoryStream();
                // The compressor writes its final block only when closed, so the output is read
                // after the using block; MemoryStream.ToArray still works on the closed stream.
                using (GZipStream zipStream = new GZipStream(cs, CompressionMode.Compress))
                {
                    zipStream.Write(data, 0, data.Length);
                    zipStream.Close();
                }
                return cs.ToArray();
            }
            else if (compressionMethod == TordaraCompressionMethods.Deflate)
            {
                MemoryStream cs = new MemoryStream();
                // Disposing the stream flushes the remaining compressed bytes into cs before
                // ToArray reads them.
                using (DeflateStream deflateStream = new DeflateStream(cs, CompressionMode.Compress))
                {
                    deflateStream.Write(data, 0, data.Length);
                }
                return cs.ToArray();
            }
            else if (compressionMethod == TordaraCompressionMethods.Zip)
            {
                MemoryStream cs = new MemoryStream();
                // The archive writes its central directory on disposal, so ToArray must follow the
                // using statements; the result is a complete Zip file whose single entry is named
                // data.
                using (ZipArchive archive = new ZipArchive(cs, ZipArchiveMode.Create))
                using (Stream entryStream = archive.CreateEntry("data").Open())
                {
                    entryStream.Write(data, 0, data.Length);
                }
                return cs.ToArray();
            }
            else
                throw new System.NotSupportedException();
        }
        public static byte[] DecompressByteArray(byte[] zippedData, TordaraCompressionMethods compressionMethod)
        {
            if (compressionMethod == TordaraCompressionMethods.GZipStream)
            {
                byte[] bytes = new byte[0];
                using (GZipStream zipStream = new GZipStream(new MemoryStream(zippedData), CompressionMode.Decompress))
                {
                    // Reads in 4096-byte chunks until Read returns 0, which marks the end of the
                    // decompressed stream.
                    byte[] buf = new byte[4096];
                    using (MemoryStream ms = new MemoryStream())
                    {
                        int read = 0;
                        do
                        {
                            read = zipStream.Read(buf, 0, 4096);
                            if (read > 0)
                                ms.Write(buf, 0, read);
                        } while (read > 0);
                        bytes = ms.ToArray();
                    }
                    return bytes;
                }
            }
            else if (compressionMethod == TordaraCompressionMethods.Deflate)
            {
                using (DeflateStream deflateStream = new DeflateStream(new MemoryStream(zippedData), CompressionMode.Decompress))
                using (MemoryStream ms = new MemoryStream())
                {
                    deflateStream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            else if (compressionMethod == TordaraCompressionMethods.Zip)
            {
                // Only the first entry is read, matching the single entry written by
                // CompressByteArray; an archive with no entries makes Entries[0] throw.
                using (ZipArchive archive = new ZipArchive(new MemoryStream(zippedData), ZipArchiveMode.Read))
                using (Stream entryStream = archive.Entries[0].Open())
                using (MemoryStream ms = new MemoryStream())
                {
                    entryStream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            else
                throw new System.NotSupportedException();
        }

        #endregion
    }
}
