/*
 * Provides static file utilities: an MD5 hex digest of a file, a check of whether a file's
 * extension says it should be gzip-compressed, gzip compression of a file into a byte array,
 * decompression of a gzip file into a freshly named temp file, a guess at whether a path names a
 * file, unique temp-file naming, and recursive clearing of file attributes. The methods share no
 * state. Decompress depends on GetTempFileName for its output path.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security;
using System.IO.Compression;

namespace SolneNex
{
    public static class BRIRORENFileServerHelpers
    {
        /// <summary>
        /// Hashes the whole file stream and renders each of the 16 digest bytes as two lowercase
        /// hex digits, giving a 32-character string.
        /// </summary>
        public static string GetMD5HashFromFile(string filename)
        {
            StringBuilder sb = new System.Text.StringBuilder();
            using (FileStream file = new System.IO.FileStream(filename, FileMode.Open, System.IO.FileAccess.Read))
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] checksum = md5.ComputeHash(file);
                for (int i = 0; i < checksum.Length; i++)
                {
                    sb.Append(checksum[i].ToString("x2"));
                }
            }
            return sb.ToString();
        }

        public static bool ShouldBeZipped(string filename)
        {
            // The extension is lowercased first, so "PHOTO.JPG" returns false. A name with no
            // extension yields an empty string, hits the default branch and returns true.
            switch (Path.GetExtension(filename).ToLowerInvariant())
            {
                case ".zip":
                case ".zipx":
                case ".rar":
                case ".gz":
                case ".7z":
                case ".alz":
                case ".lz":
                case ".ace":
                case ".bz":
                case ".bz2":
                case ".sea":
                case ".sit":
                case ".sitx":
                case ".iso":
                case ".jpg":
                case ".gif":
                case ".png":
                case ".kmz":
                case ".wav":
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Inflates a gzip file in 1024-byte blocks into a new temp file and returns that path.
        /// Nothing here deletes the file, so the caller owns it.
        /// </summary>
        public static string Decompress(string sourceFileName)
        {
            string tempFile = GetTempFileName("BrirorenDecompress_");

            using (FileStream input = File.OpenRead(sourceFileName))
            using (FileStream output = new FileStream(tempFile, FileMode.OpenOrCreate, FileAccess.Write))
            {
                long inputLength = input.Length;

                using (GZipStream decompress = new GZipStream(input, CompressionMode.Decompress))
                {
                    byte[] buffer = new byte[1024];
                    int bytesRead;

                    do
                    {
                        // The final Read returns 0, so the last Write copies nothing and the loop
                        // then ends.
                        bytesRead = decompress.Read(buffer, 0, buffer.Length);
                        output.Write(buffer, 0, bytesRead);
                    } while (bytesRead > 0);
                }
            }

            return tempFile;
        }

        /// <summary>
        /// Reads the entire file into memory with a single Read, gzips it and returns the
        /// compressed bytes. It returns null if that one Read does not fill the buffer.
        /// </summary>
        public static byte[] Compress(string sourceFileName)
        {
            Console.WriteLine("Compressing " + sourceFileName);

            // Read the file into a byte array
            FileStream sourceFile = new FileStream(sourceFileName,
              FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] source = new byte[sourceFile.Length];

            int bytesRead = sourceFile.Read(source, 0, source.Length);

            if (bytesRead != source.Length)
            {
                sourceFile.Close();
                Console.WriteLine("Test Failed: Unable to read data from file");
                return null;
            }

            sourceFile.Close();

            // Create a MemoryStream to hold the compressed data.
            MemoryStream ms = new MemoryStream();

            // Set the CompressionMode of the GZipStream object to compress.
            using (GZipStream compress = new GZipStream(ms, CompressionMode.Compress))
            {
                compress.Write(source, 0, source.Length);
                // Closing the GZipStream writes the gzip trailer and also closes ms. ToArray still
                // works on a closed MemoryStream, so the returned bytes form a complete gzip
                // stream.
                compress.Close();
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Paths that exist are answered from the file system. For a path that does not exist, the
        /// answer is only whether it has an extension, so "C:\logs\a.txt" gives true and
        /// "C:\logs\new" gives false.
        /// </summary>
        public static bool IsFile(string path)
        {
            if (File.Exists(path))
                return true;
            if (Directory.Exists(path))
                return false;
            return Path.HasExtension(path);
        }

        public static string GetTempFileName(string prefix)
        {
            string tempFilename = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString() + ".tmp");
            // A GUID makes a clash unlikely, but the loop draws new names until none exists. The
            // file itself is not created: prefix "BrirorenDecompress_" gives "<temp
            // path>\BrirorenDecompress_<guid>.tmp".
            while (File.Exists(tempFilename))
            {
                tempFilename = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString() + ".tmp");
            }
            return tempFilename;
        }

        /// <summary>
        /// Recurses depth-first into subdirectories, then sets every file in the current directory
        /// to Normal, which clears flags such as ReadOnly and Hidden. Directory attributes stay
        /// unchanged, and a missing directory does nothing.
        /// </summary>
        public static void ClearAttributes(string currentDir)
        {
            if (Directory.Exists(currentDir))
            {
                try
                {
                    string[] subDirs = Directory.GetDirectories(currentDir);
                    foreach (string dir in subDirs)
                        ClearAttributes(dir);

                    // Remove attributes from the files
                    string[] files = Directory.GetFiles(currentDir);
                    foreach (string file in files)
                        File.SetAttributes(file, FileAttributes.Normal);
                }
                catch (Exception e)
                {
                    // An exception skips only the rest of this directory level. It is printed, and
                    // the calling level goes on with its remaining subdirectories and files.
                    Console.WriteLine(e.Message);
                }
            }
        }
    }
}
