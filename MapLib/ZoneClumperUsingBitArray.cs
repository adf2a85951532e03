using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonLib.HelperCode;


namespace MapLib
{
    /// <summary>
    /// Rewritten functions for clumping to accept bit arrays
    /// 
    /// Much of this was copy/pasted from the old ZoneConsolidatorOneShot class
    /// </summary>
    public class ZoneClumperUsingBitArray
    {
        /// <summary>
        /// Labels 4-connected clumps of equal bits, covering both true and false cells, by scanning
        /// rows as runs and joining each run to the clumps directly above it. Cells are indexed
        /// row-major as j * cols + i, so bitArray needs at least cols * rows bits. Ids start at 1,
        /// and merged ids are never reused, so the final ids can have gaps.
        /// </summary>
        public static int[] FindOriginalZonesByScanMethod(int columnCount, int rowCount, BitArray bitArray,
            out Dictionary<int, List<int>> clumpMembers)
        {
                int cols = columnCount;
            int rows = rowCount;
            clumpMembers = new Dictionary<int, List<int>>();
            int[] clumpIdArray = new int[cols * rows];
            Dictionary<int, List<int>> currZones = new Dictionary<int, List<int>>();
            int currPixelId = 0;
            bool pixelBool = false;
            bool lastPixelBool = false;
            int currZoneId = 0;
            int nextZoneId = 1;

            for (int j = 0; j < rows; j++)
            {
                //Row offset is the index of the first pixel in this row
                int rowOffset = j * cols;
                 //Clear the dictionary for this row
                currZones = new Dictionary<int, List<int>>();
                //Initialize zone ids and pixels in this row
                currZoneId = 0;
                //Examine each pixel in the row
                for (int i = 0; i < cols; i++)
                {
                    //Start a new dictionary on the first pixel, and add the first pixel to the new dictionary
                    if (i == 0)
                    {
                        // Run 0 always starts at the row's first cell; later runs get consecutive
                        // ids within this row only.
                        currZones.Add(0, new List<int>(new int[] { rowOffset}));
                        lastPixelBool = bitArray[rowOffset];
                    }
                    else
                    {
                        pixelBool = bitArray[rowOffset + i];
                        //If the next pixel has same value, the new pixel is added to the previous clump and id is preserved
                        if (pixelBool == lastPixelBool)
                        {
                            currZones[currZoneId].Add(rowOffset + i);
                        }
                        //Otherwise, a new clump is added to the dictionary, its id is changed, and the pixel added
                        else
                        {
                            currZoneId++;
                            currZones.Add(currZoneId, new List<int>(new int[] { rowOffset + i }));
                        }
                        lastPixelBool = pixelBool;
                    }
                }
                //Start the process over for the first row
                if (j == 0)
                {
                    //Add the new clump, its members, and change the clump id array
                    foreach (List<int> zone in currZones.Values)
                    {
                        clumpMembers.Add(nextZoneId, zone);
                        foreach (int cell in zone)
                        {
                            clumpIdArray[cell] = nextZoneId;
                        
                        }
                        nextZoneId++;
                    }
                }
                else
                {
                    int currSingleZoneId = 0;
                    foreach (List<int> zone in currZones.Values)
                    {
                        //Check the complete list of pixels in the zone - if any pixels match a clump change its id
                        currSingleZoneId = 0;
                        //Check complete list of pixels in the zone 
                        foreach (int pixel in zone)
                        {

                            // Only the cell directly above is checked, so diagonal contact never
                            // joins clumps.
                            if (bitArray[pixel] == bitArray[pixel - cols])
                            {
                                // Zero means no clump above has matched yet, which works because
                                // clump ids start at 1.
                                if (currSingleZoneId == 0)
                                {
                                    currSingleZoneId = clumpIdArray[pixel - cols];
                                }
                                else
                                {
                                    // The run touches a second clump above, so that clump is
                                    // merged into the first one found. For example, with 3
                                    // columns, row 0 = 1 0 1 gives ids 1, 2, 3. Row 1 = 1 1 1
                                    // matches 1 at cell 3 and 3 at cell 5, so 3 is folded into 1.
                                    if (currSingleZoneId != clumpIdArray[pixel - cols])
                                    {
                                        ChangeClumpId(clumpIdArray, ref clumpMembers, 
                                            clumpIdArray[pixel - cols], currSingleZoneId);
                                    }
                                }
                            }
                        }
                        //If a match, append to the matching source clump, preserving the old id
                        if (currSingleZoneId > 0)
                        {
                            foreach (int pixel in zone)
                            {
                                clumpMembers[currSingleZoneId].Add(pixel);
                                clumpIdArray[pixel] = currSingleZoneId;
                            }
                        }
                        //If not a match, add the row zone to the clumpMembers list with a new id
                        else
                        {
                            clumpMembers.Add(nextZoneId, zone);
                            foreach (int pixel in zone)
                            {
                                clumpIdArray[pixel] = nextZoneId;
                            }
                            nextZoneId++;
                        }
                    }
                }
            }
            return clumpIdArray;
        }

        /// <summary>
        /// Both ids must already be keys. oldId disappears and its cells are relabelled, so later
        /// pixels in the same run see newId and do not trigger another merge.
        /// </summary>
        private static void ChangeClumpId(int[] clumpIdArray, ref Dictionary<int, List<int>> clumpMembers,
    int oldId, int newId)
        {
            List<int> members = clumpMembers[oldId];
            clumpMembers.Remove(oldId);
            foreach (var item in members)
            {
                clumpIdArray[item] = newId;
            }
            clumpMembers[newId].AddRange(members);
        }
    }
}
