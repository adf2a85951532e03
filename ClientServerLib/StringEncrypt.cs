using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace ClientServerLib
{
    /// <summary>
    /// Password-based AES. The key is the SHA-256 of the UTF-8 password. The stored layout is the
    /// 16-byte IV followed by the ciphertext, and that layout is Base64 encoded.
    /// </summary>
    public static class StringEncrypt
    {
        /// <summary>
        /// Encrypts a given plain text value using the specified Password 
        /// (used Key Derivation to generate a suitable encryption key from the 
        /// Password) and returns a Base64 encoded string.
        /// </summary>
        /// <param name="plainText">
        /// Plain text value to encrypt.
        /// </param>
        /// <param name="password">
        /// Password to be used for encryption.
        /// </param>
        /// <returns>
        /// Base64 encoded string representing the encrypted version of the plain text.
        /// </returns>
        public static string EncryptString(string plainText, string password)
        {
            byte[] encryptedData = EncryptText(plainText, password);

            // Line breaks come every 76 characters. FromBase64String ignores whitespace, so
            // DecryptString reads this form back unchanged.
            string encrypted = Convert.ToBase64String(encryptedData, Base64FormattingOptions.InsertLineBreaks);
            return encrypted;
        }

        /// <summary>
        /// Decrypts a string. 
        /// </summary>
        /// <param name="plainText">encrypted string</param>
        /// <param name="password">Password used to encrypt the string</param>
        /// <returns></returns>
        public static string DecryptString(string plainText, string password)
        {
            try
            {
                // convert from Base64 to binary
                byte[] bytes = Convert.FromBase64String(plainText);
                // done
                return DecryptText(bytes, password);
            }
            catch (Exception ex)
            {
                // Every failure is returned as text starting with "Error: ", and callers test for
                // that prefix rather than catching exceptions.
                return "Error: " + ex.Message;
            }
        }

        #region Private Methods 
        /// <summary>
        /// Encrypt a plain string and return its encrypted version as a byte array.
        /// The encryption algorithm and operating mode are defined internally by 
        /// the constructor.
        /// </summary>
        /// <param name="plainText">
        /// Plain text value to encrypt.
        /// </param>
        /// <param name="password">
        /// The password to encrypt with
        /// </param>
        /// <returns>
        /// Encrypted version of the original text given as an array of bytes.
        /// </returns>
        private static byte[] EncryptText(string plainText, string password)
        {
            byte[] encrypted; // encrypted text
            byte[] plainBytes; // plain text bytes

            byte[] Key; // Rijndael password

            byte[] PasswordBytes = Encoding.UTF8.GetBytes(password);

            // create the SHA256 hasher
            SHA256Managed SecretKey = new SHA256Managed();

            // the password is hashed to ensure its length is 32 bytes
            // thus we get a full 256bit AES key
            Key =  SecretKey.ComputeHash(PasswordBytes);

            // The default block size is 128 bits, which is why the IV is exactly 16 bytes and the
            // fixed offset of 16 works. The default CBC mode with PKCS7 padding rounds the
            // ciphertext up to whole blocks. For example, 20 plaintext bytes become 32 ciphertext
            // bytes, a 48-byte blob and 64 Base64 characters.
            RijndaelManaged rm = new RijndaelManaged();

            // Both sides hash the same way, so any change to the key derivation makes existing
            // encrypted files unreadable.
            rm.Key = Key;

            // the IV is random for added security
            rm.GenerateIV();

            // create an encryptor
            ICryptoTransform encryptor = rm.CreateEncryptor( rm.Key, rm.IV );

            // create a memory stream for the processing step
            MemoryStream ms = new MemoryStream();

            // create crypto stream that facilitates encrypting the data against the memory stream.
            CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);

            // prepare for processing the plain text
            plainBytes = Encoding.UTF8.GetBytes(plainText);

            // encrypt the plain text by writing it into the crypto stream
            cs.Write(plainBytes, 0, plainBytes.Length);

            // finish writing
            cs.FlushFinalBlock(); ;

            // get the result
            encrypted = ms.ToArray();

            // the result which contains the IV and the encrypted text
            byte[] final = new byte[encrypted.Length + 16];

            // copy the IV (first 16 bytes) into result
            rm.IV.CopyTo(final, 0);

            // copy the encrypted test into result
            encrypted.CopyTo(final, 16);

            // done
            return final;

        }

        /// <summary>
        /// Decrypt a byte array into a string using a defined password.
        /// </summary>
        /// <param name="cryptText">Encrypted byte array</param>
        /// <returns>Decrypted string</returns>
        private static string DecryptText(byte[] cryptText, string password)
        {
            byte[] Key; // Rijndael password

            byte[] PasswordBytes = Encoding.UTF8.GetBytes(password);

            // create the SHA256 hasher
            SHA256Managed SecretKey = new SHA256Managed();

            // the password is hashed to ensure its length is 32 bytes
            // thus we get a full 256bit AES key
            Key = SecretKey.ComputeHash(PasswordBytes);

            RijndaelManaged rm = new RijndaelManaged();
            rm.Key = Key;

            // the IV is stored in front of the encrypted data
            byte[] IV = new byte[16];

            // Everything after the 16-byte IV is ciphertext, so a 48-byte blob leaves 32 bytes to
            // decrypt.
            byte[] CryptBytes = new byte[cryptText.Length - 16];

            // copy the IV (first 16 bytes) back from the encrypted blob
            Array.Copy(cryptText, 0, IV, 0, 16);

            // copy the encrypted text back from the encrypted blob
            Array.Copy(cryptText, 16, CryptBytes, 0, CryptBytes.Length);

            // create decryptor
            ICryptoTransform decryptor = rm.CreateDecryptor(rm.Key, IV);

            // create a memory stream
            MemoryStream msDecrypt = new MemoryStream(CryptBytes);

            // create the crypto stream
            CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);

            // Plaintext is never longer than the ciphertext, because padding is only removed. That
            // makes the ciphertext length a sufficient first buffer size for ReadFully.
            byte[] fromEncrypt = new byte[CryptBytes.Length];

            fromEncrypt = ReadFully(csDecrypt, CryptBytes.Length);

            // ReadFully returns null when the crypto stream throws. A wrong password usually
            // surfaces there as a padding error.
            if (fromEncrypt != null)
            {
                string returnValue = Encoding.UTF8.GetString(fromEncrypt);

                return returnValue;
            }
            else
            {
                return "Error: A there was a problem with the decryption process...";
            }
        }

        /// <summary>
        /// Reads to end of stream and returns exactly the bytes read. The buffer doubles when it
        /// fills, and any exception gives null.
        /// </summary>
        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            try
            {
                // If we've been passed an unhelpful initial length, just
                // use 32K.
                if (initialLength < 1)
                {
                    // A non-positive initial length would make a zero-length buffer, and the read
                    // loop would stop at once.
                    initialLength = 32768;
                }

                byte[] buffer = new byte[initialLength];
                int read = 0;

                int chunk;
                while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += chunk;

                    // If we've reached the end of our buffer, check to see if there's
                    // any more information
                    if (read == buffer.Length)
                    {
                        // When the buffer fills exactly, one extra byte is probed to tell end of
                        // stream from more data. If the stream has ended, the full buffer is
                        // returned without copying.
                        int nextByte = stream.ReadByte();
                        // End of stream? If so, we're done
                        if (nextByte == -1)
                        {
                            return buffer;
                        }
                        
                        // Example: with an initial length of 32 and 40 bytes available, the buffer
                        // fills, the probe finds more data, and the buffer grows to 64. It is
                        // later trimmed to 40.
                        byte[] newbuffer = new byte[buffer.Length * 2];
                        Array.Copy(buffer, newbuffer, buffer.Length);
                        newbuffer[read] = (byte)nextByte;
                        buffer = newbuffer;
                        // The probed byte is already stored, so it must be counted before the next
                        // Read fills the rest.
                        read++;
                    }
                }
                // Buffer is now too big. Shrink it.
                byte[] ret = new byte[read];
                // Trims the unused tail so callers get only the bytes actually read.
                Array.Copy(buffer, ret, read);
                return ret;
            }
            catch(Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
