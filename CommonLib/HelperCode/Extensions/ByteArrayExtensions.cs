using System;

namespace CommonLib.HelperCode.Extensions
{
    /// <summary>
    /// Reads numbers (little-endian, as written by BitConverter) out of a byte array.
    /// </summary>
    public static class ByteArrayExtensions
    {
        public static Int16 GetInt16(this byte[] fullArray, int startByte, int byteCount)
        {
            // byteCount should be the size of the type. With fewer bytes BitConverter throws, and
            // extra bytes are ignored.
            return BitConverter.ToInt16(GetBytes(fullArray, startByte, byteCount), 0);
        }

        public static UInt16 GetUInt16(this byte[] fullArray, int startByte, int byteCount)
        {
            return BitConverter.ToUInt16(GetBytes(fullArray, startByte, byteCount), 0);
        }

        public static Int32 GetInt32(this byte[] fullArray, int startByte, int byteCount)
        {
            return BitConverter.ToInt32(GetBytes(fullArray, startByte, byteCount), 0);
        }

        public static Single GetSingle(this byte[] fullArray, int startByte, int byteCount)
        {
            return BitConverter.ToSingle(GetBytes(fullArray, startByte, byteCount), 0);
        }

        public static double GetDouble(this byte[] fullArray, int startByte)
        {
            return BitConverter.ToDouble(GetBytes(fullArray, startByte, 8), 0);
        }

        private static byte[] GetBytes(byte[] fullArray, int startByte, int byteCount)
        {
            // The copy lets the conversion read from index 0. BlockCopy throws when startByte plus
            // byteCount passes the end of fullArray.
            byte[] selection = new byte[byteCount];
            Buffer.BlockCopy(fullArray, startByte, selection, 0, byteCount);
            return selection;
        }
    }
}
