/*
 * Converts between fixed-width slots in a byte array and primitive values, and reads exact byte
 * ranges from a stream. Getters copy byteCount bytes from startByte into a fresh array and decode
 * them with BitConverter in the machine's byte order; strings are ASCII cut at the first zero
 * byte. Setters encode the value, zero-pad or truncate it to byteCount, copy it into the caller's
 * array in place and return that same array. That return value is what lets callers write
 * DataArray = Set...(DataArray, ...). Offsets outside the array surface as exceptions from
 * Buffer.BlockCopy or BitConverter.
 */
namespace VelroRa.HelperCode
{
    using System;
    using System.IO;
    using System.Text;

    public static class TordaraByteHelpers
    {
        // para[] string
        public static string GetString(byte[] fullArray, int startByte, int byteCount)
        {
            byte[] lByteData = new byte[byteCount];
            // Buffer.BlockCopy throws ArgumentException if startByte + byteCount runs past the end
            // of fullArray.
            Buffer.BlockCopy(fullArray, startByte, lByteData, 0, byteCount);
            return GetString(lByteData);
        }

        public static string GetString(byte[] array)
        {
            // Starting at the full length lets a slot with no zero byte decode entirely; for bytes
            // 'A','B',0,'C' the result is "AB" and everything after the first zero is ignored.
            int successiveNull = array.Length;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == 0)
                {
                    successiveNull = i;
                    break;
                }
            }
            // Encoding.ASCII turns bytes above 0x7F into '?'.
            string text = Encoding.ASCII.GetString(array, 0, successiveNull);

            return text;
        }


        // para[] BOOLEAN
        public static bool GetBoolean(byte[] fullArray, int startByte, int byteCount)
        {
            byte[] array = new byte[byteCount];
            Buffer.BlockCopy(fullArray, startByte, array, 0, byteCount);
            return GetBoolean(array);
        }

        public static bool GetBoolean(byte[] array)
        {
            // Only the first byte is read; any nonzero value gives true.
            return BitConverter.ToBoolean(array, 0);
        }


        // para[] Int32
        public static int GetInt32(byte[] fullArray, int startByte, int byteCount)
        {
            // BitConverter.ToInt32 needs four bytes, so a byteCount below 4 throws, and bytes
            // beyond the fourth are ignored.
            byte[] array = new byte[byteCount];
            Buffer.BlockCopy(fullArray, startByte, array, 0, byteCount);
            return GetInt32(array);
        }

        public static int GetInt32(byte[] array)
        {
            return BitConverter.ToInt32(array, 0);
        }

        public static short GetInt16(byte[] array)
        {
            // Reads two bytes; a shorter array throws ArgumentException.
            return BitConverter.ToInt16(array, 0);
        }

        public static short GetInt16(byte[] fullArray, int startByte, int byteCount)
        {
            byte[] array = new byte[byteCount];
            Buffer.BlockCopy(fullArray, startByte, array, 0, byteCount);
            return GetInt16(array);
        }


        public static ushort GetUInt16(byte[] array)
        {
            return BitConverter.ToUInt16(array, 0);
        }

        public static ushort GetUInt16(byte[] fullArray, int startByte, int byteCount)
        {
            byte[] array = new byte[byteCount];
            Buffer.BlockCopy(fullArray, startByte, array, 0, byteCount);
            return GetUInt16(array);
        }


        // para[] Double
        public static double GetDouble(byte[] fullArray, int startByte)
        {
            // Always copies exactly 8 bytes, the width of a double.
            byte[] array = new byte[8];
            Buffer.BlockCopy(fullArray, startByte, array, 0, 8);
            return GetDouble(array);
        }

        public static double GetDouble(byte[] fullArray, int startByte, int byteCount)
        {
            byte[] array = new byte[8];
            // The bytes are right-aligned in an 8-byte buffer: with byteCount 4 they fill
            // positions 4 to 7 and positions 0 to 3 stay zero. A byteCount above 8 gives a
            // negative offset, and BlockCopy throws.
            Buffer.BlockCopy(fullArray, startByte, array, 8 - byteCount, byteCount);
            return GetDouble(array);
        }

        public static double GetDouble(byte[] array)
        {
            double num = BitConverter.ToDouble(array, 0);

            return num;

        }


        // para[] Single / float
        public static float GetSingle(byte[] fullArray, int startByte, int byteCount)
        {
            byte[] array = new byte[byteCount];
            Buffer.BlockCopy(fullArray, startByte, array, 0, byteCount);
            return GetSingle(array);
        }

        public static float GetSingle(byte[] array)
        {
            // Reads four bytes; extra bytes are ignored.
            float num = BitConverter.ToSingle(array, 0);

            return num;
        }

        /*********************************/
        // Set Part
        public static byte[] SetString(byte[] fullArray, int startByte, int byteCount, string text)
        {
            // Characters outside ASCII become '?' bytes, and a null text makes GetBytes throw
            // ArgumentNullException.
            byte[] lByteData = Encoding.ASCII.GetBytes(text);

            byte[] lByteDataNew;

            // For example, "Farm" in a 128-byte slot becomes 4 bytes plus 124 zeros, while a
            // 40-character name in a 32-byte slot keeps its first 32 characters and has no
            // terminating zero.
            if (lByteData.Length == byteCount)
            {
                lByteDataNew = lByteData;
            }
            else
            {
                lByteDataNew = new byte[byteCount];
                if (lByteData.Length < byteCount)
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, lByteData.Length);
                }
                else
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, byteCount);
                }

                
            }
            // Writes into the caller's array in place; the returned reference is the same array
            // that was passed in.
            Buffer.BlockCopy(lByteDataNew, 0, fullArray, startByte, byteCount);
            return fullArray;
        }

        // BOOLEAN
        public static byte[] SetBoolean(byte[] fullArray, int startByte, int byteCount, bool val)
        {

            // BitConverter.GetBytes(bool) gives one byte, so with byteCount 4 the slot holds that
            // byte followed by three zeros.
            byte[] lByteData = BitConverter.GetBytes(val);

            byte[] lByteDataNew;

            if (lByteData.Length == byteCount)
            {
                lByteDataNew = lByteData;
            }
            else
            {
                lByteDataNew = new byte[byteCount];
                if (lByteData.Length < byteCount)
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, lByteData.Length);
                }
                else
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, byteCount);
                }


            }
            Buffer.BlockCopy(lByteDataNew, 0, fullArray, startByte, byteCount);
            return fullArray;
        }


        // Int16
        public static byte[] SetInt16(byte[] fullArray, int startByte, int byteCount, short val)
        {

            // Two bytes in machine order; a larger byteCount zero-pads them and a smaller one
            // keeps only the first.
            byte[] lByteData = BitConverter.GetBytes(val);

            byte[] lByteDataNew;

            if (lByteData.Length == byteCount)
            {
                lByteDataNew = lByteData;
            }
            else
            {
                lByteDataNew = new byte[byteCount];
                if (lByteData.Length < byteCount)
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, lByteData.Length);
                }
                else
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, byteCount);
                }


            }
            Buffer.BlockCopy(lByteDataNew, 0, fullArray, startByte, byteCount);
            return fullArray;
        }

        
        // Int32
        public static byte[] SetInt32(byte[] fullArray, int startByte, int byteCount, int val)
        {
            // Four bytes in machine order; on a little-endian machine a byteCount of 2 keeps the
            // low-order half, so 0x00012345 is stored as 0x2345.
            byte[] lByteData = BitConverter.GetBytes(val);
            
            byte[] lByteDataNew;
            if (lByteData.Length == byteCount)
            {
                lByteDataNew = lByteData;
            }
            else
            {
                lByteDataNew = new byte[byteCount];
                if (lByteData.Length < byteCount)
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, lByteData.Length);
                }
                else
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, byteCount);
                }


            }
            Buffer.BlockCopy(lByteDataNew, 0, fullArray, startByte, byteCount);
            return fullArray;
        }

        // Single / Float
        public static byte[] SetSingle(byte[] fullArray, int startByte, int byteCount, float val)
        {

            // A float encodes to four bytes, so a byteCount of 4 copies it unchanged.
            byte[] lByteData = BitConverter.GetBytes(val);

            byte[] lByteDataNew;

            if (lByteData.Length == byteCount)
            {
                lByteDataNew = lByteData;
            }
            else
            {
                lByteDataNew = new byte[byteCount];
                if (lByteData.Length < byteCount)
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, lByteData.Length);
                }
                else
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, byteCount);
                }


            }
            Buffer.BlockCopy(lByteDataNew, 0, fullArray, startByte, byteCount);
            return fullArray;
        }

        // Double
        public static byte[] SetDouble(byte[] fullArray, int startByte, int byteCount, double val)
        {
            // A double encodes to eight bytes; a smaller byteCount keeps only the leading bytes of
            // that machine-order encoding.
            byte[] lByteData = BitConverter.GetBytes(val);

            byte[] lByteDataNew;

            if (lByteData.Length == byteCount)
            {
                lByteDataNew = lByteData;
            }
            else
            {
                lByteDataNew = new byte[byteCount];
                if (lByteData.Length < byteCount)
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, lByteData.Length);
                }
                else
                {
                    Buffer.BlockCopy(lByteData, 0, lByteDataNew, 0, byteCount);
                }


            }
            Buffer.BlockCopy(lByteDataNew, 0, fullArray, startByte, byteCount);

            return fullArray;
        }

        /// <summary>
        /// Seeks to an absolute position first, so the stream must support seeking, or setting
        /// Position throws NotSupportedException.
        /// </summary>
        public static byte[] ReadBytes(Stream stream, int startByte, int length)
        {
            int offset = 0;
            int remaining = length;

            // A length of 0 returns an empty array after only setting Position.
            byte[] data = new byte[length];

            stream.Position = startByte;

            // Stream.Read may return fewer bytes than asked, so the loop keeps reading until all
            // of them arrive. A zero return means end of stream: asking for 100 bytes at 60 bytes
            // from the end reports 40 left.
            while (remaining > 0)
            {
                int read = stream.Read(data, offset, remaining);
                if (read <= 0)
                    throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", remaining));

                remaining -= read;
                offset += read;
            }
            return data;
        }
    }
}
