/*
 * Holds a 6144-byte thematic colour table, which is 256 entries of 24 bytes each, addressed by
 * level. Getting an entry copies its 24 bytes into a new ThematicColorTableEntry. Setting an entry
 * copies the entry's bytes back into place.
 */
using System;

namespace RecordHolders.ZentaTra
{
    public class ThematicColorTableEntries
    {
        public ThematicColorTableEntries()
        {
            DataArray = new byte[6144];
        }

        public ThematicColorTableEntries(byte[] array)
        {
            DataArray = array;
        }

        public byte[] DataArray { get; set; }

        public ThematicColorTableEntry GetThematicColorTableEntry(int level)
        {
            var array = new byte[24];
            // For level 3 this copies bytes 72 to 95. Levels outside 0 to 255 make BlockCopy
            // throw.
            var i = level*24;
            Buffer.BlockCopy(DataArray, i, array, 0, array.Length);
            return new ThematicColorTableEntry(array);
        }

        public void SetThematicColorTableEntry(int level, ThematicColorTableEntry entry)
        {
            var i = level*24;
            // The number of bytes copied is the entry's own array length, so an entry longer than
            // 24 bytes overwrites the start of the next level.
            Buffer.BlockCopy(entry.DataArray, 0, DataArray, i, entry.DataArray.Length);
        }
    }
}
