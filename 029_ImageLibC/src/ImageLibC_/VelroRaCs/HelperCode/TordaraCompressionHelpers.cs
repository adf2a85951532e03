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
                using (GZipStream zipStream = new GZipStream(cs, CompressionMode.Compress))
                {
                    zipStream.Write(data, 0, data.Length);
                    zipStream.Close();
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
            else
                throw new System.NotSupportedException();
        }

        #endregion
    }
}
