/*
 * Converts between primitive values and fixed-width byte fields inside a larger buffer. Each Get
 * overload that takes a start and a count first copies that slice into a new array, then decodes
 * it from index 0 with BitConverter, so numbers use the machine's byte order. Strings are read as
 * ASCII up to the first zero byte. Each Set method encodes its value, pads it with zero bytes or
 * cuts it to the field width, and writes it into the caller's buffer in place. Because of that
 * padding, SetString and GetString round-trip text that is shorter than its field.
 */
using System;
using System.Text;

namespace ZentaTra
{
    public static class ByteHelpers
    {
        /// <summary>
        /// Gets a string from a byte array.  The byte array may be padded with 0s, which will be removed at the end of the string.
        /// </summary>
        public static string GetString(byte[] fullArray, int startByte, int byteCount)
        {
            // The slice must lie inside fullArray or BlockCopy throws; copying it out lets the
            // single-array overload always decode from index 0.
            byte[] selection = new byte[byteCount];
            System.Buffer.BlockCopy(fullArray, startByte, selection, 0, byteCount);
            return GetString(selection);
        }

        /// <summary>
        /// Gets a string from a byte array.  The byte array may be padded with 0s, which will be removed at the end of the string.
        /// </summary>
        public static string GetString(byte[] array)
        {
            // Starts at the full length so that an array with no zero byte is decoded whole. The
            // loop cuts at the first zero, so every byte after it is ignored, even non-zero ones:
            // bytes 41 42 00 43 give "AB".
            int usableLength = array.Length;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == 0)
                {
                    usableLength = i;
                    break;
                }
            }
            // ASCII decoding turns any byte above 127 into a question mark.
            string rv = System.Text.Encoding.ASCII.GetString(array, 0, usableLength);
            return rv;
        }

        public static Int32 GetInt32(byte[] fullArray, int startByte, int byteCount)
        {
            // ToInt32 reads four bytes from index 0, so byteCount must be at least 4; any bytes
            // beyond the fourth are ignored, and fewer than four make the conversion throw.
            byte[] selection = new byte[byteCount];
            System.Buffer.BlockCopy(fullArray, startByte, selection, 0, byteCount);
            return GetInt32(selection);
        }

        public static Int32 GetInt32(byte[] array)
        {
            return System.BitConverter.
                ToInt32(array, 0);
        }

        public static Int16 GetInt16(byte[] array)
        {
            return System.BitConverter.ToInt16(array, 0);
        }

        public static Int16 GetInt16(byte[] fullArray, int startByte, int byteCount)
        {
            // Both 16-bit readers read exactly two bytes from index 0, so byteCount must be at
            // least 2 and any extra bytes are ignored.
            byte[] selection = new byte[byteCount];
            System.Buffer.BlockCopy(fullArray, startByte, selection, 0, byteCount);
            return GetInt16(selection);
        }

        public static UInt16 GetUInt16(byte[] array)
        {
            return System.BitConverter.ToUInt16(array, 0);
        }

        public static UInt16 GetUInt16(byte[] fullArray, int startByte, int byteCount)
        {
            byte[] selection = new byte[byteCount];
            System.Buffer.BlockCopy(fullArray, startByte, selection, 0, byteCount);
            return GetUInt16(selection);
        }

        public static double GetDouble(byte[] fullArray, int startByte)
        {
            // Always reads exactly eight bytes starting at startByte.
            byte[] selection = new byte[8];
            System.Buffer.BlockCopy(fullArray, startByte, selection, 0, 8);
            return GetDouble(selection);
        }

        public static double GetDouble(byte[] fullArray, int startByte, int byteCount)
        {
            byte[] selection = new byte[8];
            // The counted bytes go into the end of the eight-byte buffer and the front stays zero,
            // so byteCount must be 0 to 8. With byteCount 4 the bytes land at indices 4 to 7; on a
            // little-endian machine these are the high half of the double (sign, exponent and
            // upper mantissa), while the low mantissa bits read as zero.
            System.Buffer.BlockCopy(fullArray, startByte, selection, 8 - byteCount, byteCount);
            return GetDouble(selection);
        }

        public static double GetDouble(byte[] array)
        {
            return System.BitConverter.ToDouble(array, 0);
        }

        public static Single GetSingle(byte[] fullArray, int startByte, int byteCount)
        {
            // byteCount must be at least 4, the number of bytes ToSingle reads.
            byte[] selection = new byte[byteCount];
            System.Buffer.BlockCopy(fullArray, startByte, selection, 0, byteCount);
            return GetSingle(selection);
        }

        public static Single GetSingle(byte[] array)
        {
            return System.BitConverter.ToSingle(array, 0);
        }

        /// <summary>
        /// Places a string into a byte array
        /// </summary>
        public static byte[] SetString(byte[] fullArray, int startByte, int byteCount, string text)
        {
            // Text is encoded at one byte per character, and the branches below make it exactly
            // byteCount bytes long. For "AB" in a field of 4 the field becomes 41 42 00 00, which
            // GetString reads back as "AB"; for "ABCDE" in a field of 4 only "ABCD" is written.
            byte[] sample = Encoding.ASCII.GetBytes(text);
            byte[] sample2;
            if (sample.Length == byteCount)
            {
                sample2 = sample;
            }
            else
            {
                sample2 = new byte[byteCount];
                if (sample.Length < byteCount)
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, sample.Length);
                }
                else
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, byteCount);
                }
            }
            // Overwrites byteCount bytes of the caller's buffer from startByte; the returned array
            // is that same buffer, not a copy.
            System.Buffer.BlockCopy(sample2, 0, fullArray, startByte, byteCount);
            return fullArray;

        }

        public static byte[] SetBoolean(byte[] fullArray, int startByte, int byteCount, bool val)
        {
            // GetBytes for a bool yields one byte, 1 for true and 0 for false, so a wider field
            // gets zero padding after it: true in a two-byte field is written as 01 00.
            byte[] sample = BitConverter.GetBytes(val);
            byte[] sample2;
            if (sample.Length == byteCount)
            {
                sample2 = sample;
            }
            else
            {
                sample2 = new byte[byteCount];
                if (sample.Length < byteCount)
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, sample.Length);
                }
                else
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, byteCount);
                }
            }
            System.Buffer.BlockCopy(sample2, 0, fullArray, startByte, byteCount);
            return fullArray;
        }
        public static byte[] SetInt16(byte[] fullArray, int startByte, int byteCount, Int16 val)
        {
            byte[] sample = BitConverter.GetBytes(val);
            byte[] sample2;
            if (sample.Length == byteCount)
            {
                sample2 = sample;
            }
            else
            {
                sample2 = new byte[byteCount];
                if (sample.Length < byteCount)
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, sample.Length);
                }
                else
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, byteCount);
                }
            }
            System.Buffer.BlockCopy(sample2, 0, fullArray, startByte, byteCount);
            return fullArray;
        }

        public static byte[] SetInt32(byte[] fullArray, int startByte, int byteCount, Int32 val)
        {
            // When the field is narrower than four bytes, the leading bytes of the encoding are
            // kept; on a little-endian machine these are the low-order ones, so 0x12345678 in two
            // bytes is written as 78 56.
            byte[] sample = BitConverter.GetBytes(val);
            byte[] source;
            if (sample.Length == byteCount)
            {
                source = sample;
            }
            else
            {
                source = new byte[byteCount];
                if (sample.Length < byteCount)
                {
                    System.Buffer.BlockCopy(sample, 0, source, 0, sample.Length);
                }
                else
                {
                    System.Buffer.BlockCopy(sample, 0, source, 0, byteCount);
                }
            }
            System.Buffer.BlockCopy(source, 0, fullArray, startByte, byteCount);
            return fullArray;

        }

        public static byte[] SetSingle(byte[] fullArray, int startByte, int byteCount, Single val)
        {
            byte[] sample = BitConverter.GetBytes(val);
            byte[] sample2;
            if (sample.Length == byteCount)
            {
                sample2 = sample;
            }
            else
            {
                sample2 = new byte[byteCount];
                if (sample.Length < byteCount)
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, sample.Length);
                }
                else
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, byteCount);
                }
            }
            System.Buffer.BlockCopy(sample2, 0, fullArray, startByte, byteCount);
            return fullArray;
        }

        public static byte[] SetDouble(byte[] fullArray, int startByte, int byteCount, double val)
        {
            // A field narrower than eight bytes keeps the first bytes of the encoding, while
            // GetDouble(fullArray, startByte, byteCount) places bytes it reads at the end of its
            // buffer, so the two match only at a width of eight.
            byte[] sample = BitConverter.GetBytes(val);
            byte[] sample2;
            if (sample.Length == byteCount)
            {
                sample2 = sample;
            }
            else
            {
                sample2 = new byte[byteCount];
                if (sample.Length < byteCount)
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, sample.Length);
                }
                else
                {
                    System.Buffer.BlockCopy(sample, 0, sample2, 0, byteCount);
                }
            }
            System.Buffer.BlockCopy(sample2, 0, fullArray, startByte, byteCount);
            return fullArray;
        }
    }
}
