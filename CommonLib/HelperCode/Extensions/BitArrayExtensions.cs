using System;
using System.Collections;
using System.Numerics;

namespace CommonLib.HelperCode.Extensions
{
    /// <summary>
    /// Counts the set bits of a BitArray and moves its bits to and from bytes.
    /// The bytes hold whole 32-bit words, bit i of the array being bit (i % 32) of word (i / 32), as BitArray keeps them.
    /// </summary>
    public static class BitArrayExtensions
    {
        public static int CountSetBits(this BitArray bitArray)
        {
            // Rounds up to whole 32-bit words; for example, 33 bits need 2 words.
            int[] words = new int[(bitArray.Count + 31) / 32];
            bitArray.CopyTo(words, 0);

            int count = 0;
            foreach (int word in words)
            {
                // The cast keeps the bit pattern, so a word with its top bit set is still counted
                // as bits, not as a sign.
                count += BitOperations.PopCount((uint)word);
            }
            return count;
        }

        /// <summary>
        /// Counts the set bits from the start up to and including the bit at index.
        /// </summary>
        public static int CountSetBitsUpToAndIncluding(this BitArray bitArray, int index)
        {
            int[] words = new int[(bitArray.Count + 31) / 32];
            bitArray.CopyTo(words, 0);

            // index must be in 0..Count-1; past the last word this throws
            // IndexOutOfRangeException.
            int lastWord = index / 32;
            int count = 0;
            for (int i = 0; i < lastWord; i++)
            {
                count += BitOperations.PopCount((uint)words[i]);
            }
            // For example, index 40 gives word 1 with 9 bits, so the mask is 0x1FF.
            int bitsInLastWord = (index % 32) + 1;
            // In C#, 1u << 32 shifts by 0 and would give a mask of 0, so a full word takes
            // MaxValue.
            uint mask = bitsInLastWord == 32 ? uint.MaxValue : (1u << bitsInLastWord) - 1;
            count += BitOperations.PopCount((uint)words[lastWord] & mask);
            return count;
        }

        public static byte[] GetInternalByteArray(this BitArray bitArray)
        {
            int[] words = new int[(bitArray.Count + 31) / 32];
            bitArray.CopyTo(words, 0);

            // Four bytes per word, copied in the machine's byte order.
            byte[] bytes = new byte[words.Length * 4];
            Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Sets the bits of the array from bytes laid out as GetInternalByteArray gives them. The array keeps its length.
        /// </summary>
        public static void SetInternalArrayUsingBytes(this BitArray bitArray, byte[] bytes)
        {
            // BitArray(bytes) reads bit i as bit (i % 8) of byte (i / 8). On a little-endian host
            // this matches the word layout written by GetInternalByteArray.
            BitArray source = new BitArray(bytes);
            // Extra bytes are ignored, and bits beyond the given bytes keep their old values.
            int count = Math.Min(bitArray.Count, source.Count);
            for (int i = 0; i < count; i++)
            {
                bitArray[i] = source[i];
            }
        }
    }
}
