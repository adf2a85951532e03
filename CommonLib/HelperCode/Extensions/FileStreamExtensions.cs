using System.IO;

namespace CommonLib.HelperCode.Extensions
{
    public static class FileStreamExtensions
    {
        /// <summary>
        /// Reads up to count bytes starting at byte start; fewer when the file ends first.
        /// </summary>
        public static byte[] ReadBytes(this FileStream fileStream, long start, int count)
        {
            fileStream.Seek(start, SeekOrigin.Begin);
            byte[] bytes = new byte[count];
            int total = 0;
            // Read may return fewer bytes than asked, so the loop runs until count is reached or
            // Read returns 0 at end of file.
            while (total < count)
            {
                int read = fileStream.Read(bytes, total, count - total);
                if (read == 0)
                {
                    break;
                }
                total += read;
            }
            if (total < count)
            {
                // Shrunk so that the array's length tells the caller how many bytes were actually
                // read.
                System.Array.Resize(ref bytes, total);
            }
            return bytes;
        }
    }
}
