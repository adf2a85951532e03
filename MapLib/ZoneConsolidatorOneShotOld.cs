using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonLib.HelperCode;
using System.ComponentModel;

namespace MapLib
{
    public class ZoneConsolidatorOneShotOld
    {
        #region Public

        #region Delegates and events

        public delegate void StatusEventHandler(object sender, KeyValuePair<int, string> status);
        public event StatusEventHandler StatusEvent;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rasterStore"></param>
        /// <param name="consolidationCutoffMethod"></param>
        /// <param name="minimumZoneSize"></param>
        public ZoneConsolidatorOneShotOld(RasterStore rasterStore, ZoneConsolidationCuttofMethods consolidationCutoffMethod, double minimumZoneSize)
        {
            //Store arguments in memory
            OriginalRasterStore = rasterStore;
            OriginalRasterStoreGrid = rasterStore.GetGrid();
            ConsolidationCutoffMethod = consolidationCutoffMethod;
            // Both thresholds take the same argument. ConsolidationCutoffMethod decides which one
            // CutoffAreaPixelCount reads.
            _minimumArea = minimumZoneSize; //Called this for future compatibility with a percentage method
            _minimumPercent = minimumZoneSize; //Called this for future compatibility with a area method
            //Create initial dictionary to hold clump members and an array to map pixels to clumps
            FindOriginalZonesByScanMethod();
            // This must run after the scan. Clumps merged during the scan are dropped from
            // OriginalClumpMembers before any value entry exists, so no stale value ids are left
            // behind. Each clump takes the value of its first member, which holds for all members
            // because only equal cells are joined.
            FillClumpValues();
            //Find any zones that have been clumped out to the margins, and remove them from consideration
            //The may get added back later if they are amalgamated with other, valid zones
            List<uint> nullIds = new List<uint>();
            //Locate ids of zones that are set to value of raster stores null value
            IDictionaryEnumerator enumerator = OriginalClumpValues.GetEnumerator();
            // Ids are gathered first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws InvalidOperationException.
            while (enumerator.MoveNext())
            {
                if (IsNull((double)enumerator.Value))
                {
                    nullIds.Add((uint)enumerator.Key);
                }
            }
            //Loop through and see which of these zones straddle the margins of the raster
            for (int i = 0; i < nullIds.Count; i++)
            {
                // Only null clumps touching the raster edge are dropped. Interior null clumps stay
                // as zones and can be merged like any other. The dropped ids remain in
                // OriginalClumpIdArray.
                if (ClumpIsOnBorder(nullIds[i]))
                {
                    //Remove the zone from the clump list and dictionary
                    OriginalClumpValues.Remove(nullIds[i]);
                    OriginalClumpMembers.Remove(nullIds[i]);
                }
            }
        }

        /// <summary>
        /// The raster store passed to the constructor on class instantiation
        /// </summary>
        public RasterStore OriginalRasterStore { get; set; }

        /// <summary>
        /// The raster grid passed to the constructor on class instantiation
        /// </summary>
        public double[,] OriginalRasterStoreGrid { get; set; }

        public RasterStore ConsolidatedRasterStore
        {
            get
            {
                //Initialize new, single band raster grid and place in memory
                RasterStore retRs = new RasterStore(OriginalRasterStore.RasterDataType, OriginalRasterStore.RasterName);
                //Copy relevant properties from original raster to new raster
                retRs.RasterName = OriginalRasterStore.RasterName;
                retRs.Description =  OriginalRasterStore.Description;
                retRs.Comments =  OriginalRasterStore.Comments;
                retRs.ColorTableList = OriginalRasterStore.ColorTableList;
                retRs.ContinuousColorTable = OriginalRasterStore.ContinuousColorTable;
                retRs.Envelope= OriginalRasterStore.Envelope;
                retRs.NullValue = OriginalRasterStore.NullValue;
                retRs.UTMNS =  OriginalRasterStore.UTMNS;
                retRs.UTMZone =  OriginalRasterStore.UTMZone;
                retRs.DataIndex =  OriginalRasterStore.DataIndex;
                retRs.DataUnits = OriginalRasterStore.DataUnits;
                //Copy grid of doubles from the lump dictionary to the output raster store
                retRs.SetGrid(ZValueArrayClumped);
                //Return new raster
                return retRs;

            }
        }

        /// <summary>
        /// Evaluate whether a value is the raster store null value
        /// </summary>
        /// <param name="value">The value to test</param>
        /// <returns></returns>
        private bool IsNull(double value)
        {
            // CompareTo is used rather than == because CompareTo treats NaN as equal to NaN. This
            // keeps the test working when the null value is NaN.
            return value.CompareTo(OriginalRasterStore.NullValue) == 0;
        }

        /// <summary>
        /// A evenly dimensioned grid of doubles indicating the ZValue of each row and column in the grid of clumped zones
        /// </summary>
        public double[,] ZValueArrayClumped
        {
            get
            {
                double nullValue = OriginalRasterStore.NullValue;
                int cols = OriginalRasterStore.ColumnCount;
                int rows = OriginalRasterStore.RowCount;
                // Cells outside every remaining clump keep the null value. This includes the
                // border null clumps dropped in the constructor.
                double[,] retGrid = GridHelpers.InitializeGridWithValue(cols, rows, nullValue);
                IDictionaryEnumerator enumerator = OriginalClumpMembers.GetEnumerator();
                int i = 0;
                while(enumerator.MoveNext())
                {
                    List<uint> members = (List<uint>)enumerator.Value;
                    double value = OriginalClumpValues[(uint)enumerator.Key];
                    foreach (var memberIndex in members)
                    {
                        i++;
                        Int32Point p = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(cols,rows,memberIndex); 
                        // The grid is indexed [column, row], matching OriginalClumpIdArray.
                        retGrid[p.X, p.Y] = value;
                    }
                }
                return retGrid;
            }
        }

        public Dictionary<uint, List<uint>> OriginalClumpMembers { get; set; }
        public Dictionary<uint, double> OriginalClumpValues { get; set; }
        public uint[,] OriginalClumpIdArray { get; set; }

        /// <summary>
        /// Value indicating whether zone cuttoff is open (no limits), by area in map units, or by perecent of total area
        /// of all zones, excluding the null zone
        /// </summary>
        public ZoneConsolidationCuttofMethods ConsolidationCutoffMethod
        {
            get { return _consolidationCutoffMethod; }
            set 
            { 
                if (_consolidationCutoffMethod != value)
                {
                    _consolidationCutoffMethod = value;
                }
            }
        }
        private ZoneConsolidationCuttofMethods _consolidationCutoffMethod;

        /// <summary>
        /// The minimum area threshold for zones to retain
        /// </summary>
        public double MinimumArea
        {
            get { return _minimumArea; }
            set
            {
                if(_minimumArea != value)
                {
                    _minimumArea = value;
                    // Negative thresholds are clamped to 0.
                    if (_minimumArea < 0)
                    { _minimumArea = 0; }
                    int i = this.CutoffAreaPixelCount;
                }
            }
        }
        private double _minimumArea = 10000; //Default minimum area = 10,000 square meters or 1 hectare

        /// <summary>
        /// The minimum percent threshold for zones to retain
        /// </summary>
        public double MinimumPercent
        {
            get { return _minimumPercent; }
            set
            {
                if (_minimumPercent != value)
                {
                    _minimumPercent = value;
                    if (_minimumPercent < 0)
                        _minimumPercent = 0;
                    int i = this.CutoffAreaPixelCount;
                }
            }
        }
        private double _minimumPercent = 1; //Will return a modified value depending on original raster store properties

        /// <summary>
        /// Total area of all zones, excluding the null zone
        /// </summary>
        public double TotalArea
        {
            get 
            {
                if (double.IsNaN(_totalArea))
                {
                    _totalArea = 0;
                    //Doesn't look at null zone
                    for (int i = 0; i < OriginalRasterStore.ColumnCount; i++)
                    {
                        for (int j = 0; j < OriginalRasterStore.RowCount; j++)
                        {
                            if (!IsNull(OriginalRasterStoreGrid[i, j]))
                            {
                                _totalArea++;
                            }
                        }
                    }
                    // The loop first counts non-null cells, and this line converts the count to
                    // area. Example: 2500 cells of 30 x 30 give 2,250,000. NaN marks the value as
                    // not yet computed, and after the first call the cached value is returned
                    // without rescanning.
                    _totalArea = Math.Round(_totalArea * OriginalRasterStore.CellWidth * OriginalRasterStore.CellHeight, 2);
                }
                return _totalArea;
            }
        }
        private double _totalArea = double.NaN; //Will return a modified value depending on original raster store properties

        /// <summary>
        /// The number of zones in the clumped raster store
        /// </summary>
        public double NumberOfZones
        {
            get
            {
                return OriginalClumpValues.Count;
            }
        }

        /// <summary>
        /// Area of smallest zone in raster
        /// </summary>
        public double MinZoneArea
        {
            get
            {
                int retInt = int.MaxValue;
                int count;
                foreach (var item in OriginalClumpMembers.Values)
                {
                    count = item.Count;
                    if (count < retInt) { retInt = count; }
                    // No clump holds fewer than one pixel, so 1 cannot be beaten. With no zones
                    // the result is int.MaxValue times the cell area.
                    if(retInt ==1){break;}
                }
                return Math.Round(retInt * OriginalRasterStore.CellWidth * OriginalRasterStore.CellHeight, 2);
            }
        }
        /// <summary>
        /// Area of largest zone in raster
        /// </summary>
        public double MaxZoneArea
        {
            get
            {
                // With no zones the result is int.MinValue times the cell area.
                int retInt = int.MinValue;
                int count;
                foreach (var item in OriginalClumpMembers.Values)
                {
                    count = item.Count;
                    if (count > retInt) { retInt = count; }
                }
                return Math.Round(retInt * OriginalRasterStore.CellWidth * OriginalRasterStore.CellHeight, 2);
            }
        }

        public int CutoffAreaPixelCount
        {
            get
            {
                int retInt = 0;
                switch (ConsolidationCutoffMethod)
                {
                    case ZoneConsolidationCuttofMethods.MinimumArea:
                        // Example: MinimumArea 10000 with 30 x 30 cells gives 10000 / 900 = 11.11,
                        // which rounds to 11 pixels. Math.Round uses banker's rounding, so 12.5
                        // gives 12.
                        retInt = Convert.ToInt32(Math.Round(MinimumArea / (OriginalRasterStore.CellWidth * OriginalRasterStore.CellHeight), 0));
                        break;
                    case ZoneConsolidationCuttofMethods.MinimumPercent:
                        // MinimumPercent is a whole-number percent. Example: TotalArea 2,250,000
                        // at 1 percent with 900-unit cells gives 22,500 / 900 = 25 pixels.
                        retInt = Convert.ToInt32(Math.Round(TotalArea * (MinimumPercent / 100) / (OriginalRasterStore.CellWidth * OriginalRasterStore.CellHeight), 0));
                        break;
                    case ZoneConsolidationCuttofMethods.Open:
                        break;
                    default: break;
                }
                return retInt;
            }
        }

        #endregion

        #region Private

        private void RaiseStatusEvent(int percentProgress, string status)
        {
            if (StatusEvent != null) { StatusEvent(this, new KeyValuePair<int, string>(percentProgress, status)); }
        }

        private void FillClumpValues()
        {
            OriginalClumpValues = new Dictionary<uint, double>(OriginalClumpMembers.Count);
            foreach (var item in OriginalClumpMembers)
            {
                Int32Point p = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount, item.Value.First());
                OriginalClumpValues.Add(item.Key, OriginalRasterStoreGrid[p.X, p.Y]);
            }
        }

        private void FindOriginalZonesByScanMethod()
        {
            int cols = OriginalRasterStore.ColumnCount;
            int rows = OriginalRasterStore.RowCount;
            OriginalClumpMembers = new Dictionary<uint, List<uint>>();
            OriginalClumpIdArray = new uint[cols, rows];
            Dictionary<uint,List<uint>> currZones = new Dictionary<uint,List<uint>>();
            uint currZoneId = 0;
            uint nextZoneId = 1;

            for (int j = 0; j < rows; j++)
            {
                //Clear the dictionary for this row
                currZones = new Dictionary<uint,List<uint>>();
                //Initialize zone ids and pixels in this row
                currZoneId = 0;
                //Examine each pixel in the row
                for (int i = 0; i < cols; i++)
                {
                    //Start a new dictionary on the first pixel, and add the first pixel to the new dictionary
                    if (i == 0)
                    {
                        // j * cols is the row-major index of column 0 in row j. Run keys restart
                        // at 0 in each row and are only local to that row.
                        currZones.Add(0, new List<uint>(new uint[] { Convert.ToUInt32(j * cols) }));
                    }
                    //If the above pixel has same value, the new pixel is added to the previous clump and id is preserved
                    else if (OriginalRasterStoreGrid[i, j].CompareTo(OriginalRasterStoreGrid[i - 1, j]) == 0)
                    {
                        currZones[currZoneId].Add(GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(cols, i, j));
                    }
                    //Otherwise, a new clump is added to the dictionary, its id is changed, and the pixel added
                    else
                    {
                        currZoneId++;
                        currZones.Add(currZoneId, new List<uint>(new uint[] { GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(cols, i, j) }));
                    }
                }
               //Start the process over for the first row
                if (j == 0)
                {
                    //Add the new clump, its members, and change the clump id array
                    foreach (List<uint> zone in currZones.Values)
                    {
                        // Every run in the first row becomes its own clump, because there is no
                        // row above to join.
                        OriginalClumpMembers.Add(nextZoneId, zone);
                        foreach (uint cell in zone)
                        {
                            Int32Point cellPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(cols, rows, cell);
                            OriginalClumpIdArray[cellPoint.X, cellPoint.Y] = nextZoneId;
                        }
                        nextZoneId++;
                    }
                }
                else
                {
                    uint currSingleZoneId = 0;
                    foreach (List<uint> zone in currZones.Values)
                    {
                        //Check the complete list of pixels in the zone - if any pixels match a clump change its id
                        currSingleZoneId = 0;
                        //Check complete list of pixels in the zone 
                        foreach (uint pixel in zone)
                        {
                            Int32Point p = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(cols, rows, pixel);
                            // Row-run joining looks only at the pixel directly above, so clumps
                            // are 4-connected and diagonal contact never joins zones. p.Y - 1 is
                            // valid here because this branch runs only for rows after the first.
                            if (OriginalRasterStoreGrid[p.X, p.Y].CompareTo(OriginalRasterStoreGrid[p.X, p.Y - 1]) == 0)
                            {
                                if (currSingleZoneId == 0)
                                {
                                    currSingleZoneId = OriginalClumpIdArray[p.X, p.Y - 1];
                                }
                                else
                                {
                                    if (currSingleZoneId != OriginalClumpIdArray[p.X, p.Y - 1])
                                    {
                                        // This run touches two different clumps above, so the
                                        // clump above is folded into the one already chosen.
                                        // OriginalClumpIdArray is updated at once, so later pixels
                                        // of this run read the merged id.
                                        ChangeOriginalClumpId(OriginalClumpIdArray[p.X, p.Y - 1], currSingleZoneId);
                                    }
                                }
                            }
                        }
                        //If a match, append to the matching source clump, preserving the old id
                        if (currSingleZoneId > 0)
                        {
                            foreach (uint pixel in zone)
                            {
                                Int32Point p = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(cols, rows, pixel);
                                OriginalClumpMembers[currSingleZoneId].Add(pixel);
                                OriginalClumpIdArray[p.X, p.Y] = currSingleZoneId;
                            }
                        }
                        //If not a match, add the row zone to the clumpMembers list with a new id
                        else
                        {
                            // No pixel of this run matches the row above, so it starts a new
                            // clump. Ids only grow and are never reused.
                            OriginalClumpMembers.Add(nextZoneId, zone);
                            foreach (uint pixel in zone)
                            {
                                Int32Point p = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(cols, rows, pixel);
                                OriginalClumpIdArray[p.X, p.Y] = nextZoneId;
                            }
                            nextZoneId++;
                            if (nextZoneId == uint.MaxValue)
                            {
                                System.Console.WriteLine("s");
                            }
                        }
                    }
                }
            }
        }

        public RasterStore ConsolidateImmediate()
        {
            //For purposes of calculating progress, if the main form wishes it...
            _originalClumpMembersCount = OriginalClumpMembers.Count;
            return ConsolidateImmediateEx();
        }
        private int _originalClumpMembersCount;

        /// <summary>
        /// Remove spurious zone membership, as determined by threshold, by adding zones to their surrounding 
        /// neighbors, cut off by a threshold of 
        /// </summary>
        /// <returns>A raster store with a grid of consolidated pixel values</returns>
        private RasterStore ConsolidateImmediateEx()
        {
            int lastProgress = 0;
            if (ConsolidationCutoffMethod != ZoneConsolidationCuttofMethods.Open)
            {
                //Make an array of arrays, rows are uints of id's and uints of counts, for sorting by size
                uint[][] SortedZones = new uint[OriginalClumpMembers.Count][];

                int i = 0;
                foreach (KeyValuePair<uint, List<uint>> item in OriginalClumpMembers)
                {

                    SortedZones[i] = (new uint[] { item.Key, Convert.ToUInt32(item.Value.Count) });
                    i++;
                }
                //Sort by ascending size
                Array.Sort(SortedZones, (x, y) => x[1].CompareTo(y[1]));

                for (int k = 0; k < SortedZones.Length; k++) //Less then num membership biggest clump
                {
                    //Examine zones from smallest to largest
                    uint currentId = SortedZones[k][0];
                    //Find the adjacent zones and the length of their shared border with the 
                    //current zone.  Collect them in a hash table
                    if (OriginalClumpMembers[currentId].Count > CutoffAreaPixelCount) //Handles Open method, and no concolidation if single zone.
                    { break; } //If it's bigger than the specified minimum, ignore it
                    //Index searcher to find the surrounding clumps for current
                    System.Collections.Hashtable surroundingZonesTable =
                        GetSurroundingClumps(currentId);
                    // No usable neighbour exists, for example when the zone is fully bordered by
                    // null cells or the raster edge. The zone is kept.
                    if (surroundingZonesTable.Count == 0) 
                    { 
                        continue; 
                    }  //If no surrounding zones, ignore - could happen if the 
                    //clump is completely surrounded by null value...
                    //Sort remaining surrounding clumps such that the last of the resulting
                    //array contains the dominant surrounding clump id.  Big nast hack here,
                    //but sorting takes arrays, not hash tables...
                    double[][] surroundingZonesArray = new double[surroundingZonesTable.Count][];
                    IDictionaryEnumerator enumerator = surroundingZonesTable.GetEnumerator();
                    int l = 0;
                    while (enumerator.MoveNext())
                    {
                        surroundingZonesArray[l] = new double[] { (uint)enumerator.Key, (double)enumerator.Value };
                        l++;
                    }
                    Array.Sort(surroundingZonesArray, (x, y) => x[1].CompareTo(y[1]));
                    //The following should guarantee a unique key...
                    uint dominantZoneId = (uint)surroundingZonesArray[surroundingZonesArray.Length - 1][0];

                    //Count members of new dominant clump; members are added in ChangeOriginalClumpId
                    int origMemberCount = OriginalClumpMembers[dominantZoneId].Count;
                    int newMemberCount = origMemberCount + OriginalClumpMembers[currentId].Count;
                    //Remove from the clump array and the clump dictionary so there is 
                    //no confusion later with old clump ids
                    ChangeOriginalClumpId(currentId, dominantZoneId);
                    //Remove the clump from consideration
                    OriginalClumpValues.Remove(currentId);
                    // ChangeOriginalClumpId has already removed this key, so this Remove just
                    // returns false. Removing the value entry on the line above is still needed,
                    // since ChangeOriginalClumpId leaves values alone.
                    OriginalClumpMembers.Remove(currentId);
                    // Progress is measured against the zone count captured in
                    // ConsolidateImmediate, not against each recursive pass. For example, with
                    // 1000 original zones and 950 left, Ceiling(100 - 95) = 5.
                    int currProgress = Convert.ToInt32(Math.Ceiling(100 - ((double)100 * OriginalClumpMembers.Count / (double)_originalClumpMembersCount)));
                    // The status event is raised only when the whole-percent figure rises, which
                    // limits how often handlers are called.
                    if (currProgress > lastProgress)
                    {
                        lastProgress = currProgress;
                        RaiseStatusEvent(currProgress, "Removing small zones... ");
                    }

                    //Handle recursion in the external loop, rather than this one so that the entire consolidation
                    //loop can be called from an outside procedure.  The reason for this is to defer to the
                    //background worker of the calling function that will update the gui, while preserving lower level
                    //functions from this class.  Technically, returning a progress status desireable at each iteration 
                    //doesn't require outside event handling, and one might still be able to come up with a method to do this,
                    //but the method should preserve use of the Dictionary:IEnumerable structure, as opposed to using Ienumerable
                    //with linq, and should not require more memory than is current.
                    if (origMemberCount <= CutoffAreaPixelCount && newMemberCount >= CutoffAreaPixelCount)
                    { return ConsolidateImmediateEx(); }
                }
            }
            return ConsolidatedRasterStore;
        }

        private void ChangeOriginalClumpId(uint oldId, uint newId)
        {
            // Both ids must exist in OriginalClumpMembers, and they must differ. With equal ids
            // the entry is removed and then AddRange targets a missing key. OriginalClumpValues is
            // not touched here.
            List<uint> members = OriginalClumpMembers[oldId];
            OriginalClumpMembers.Remove(oldId);
            foreach (var item in members)
            {
                Int32Point p = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount, item);
                OriginalClumpIdArray[p.X, p.Y] = newId;
            }
            OriginalClumpMembers[newId].AddRange(members);
        }

        /// <summary>
        /// Returns a hashtable of surrounding clumps.  The key is the uint id of the clump, and 
        /// the value a double representing a count of compass points of adjacent pixels.  diagonal
        /// points are double-counted.
        /// </summary>
        /// <param name="clumpId">Id of the clump from which to search the surroundings</param>
        /// <returns>surrounding clumps</returns>
        private System.Collections.Hashtable GetSurroundingClumps(uint clumpId)
        {
            System.Collections.Hashtable retTable = new System.Collections.Hashtable();
            List<uint> clump = OriginalClumpMembers[clumpId];

            Int32Point p;
            p = new Int32Point();
            foreach (uint memberIndex in clump)
            {
                //Bounds checked in methods below
                Int32Point rowMajorPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount, memberIndex); 
                //Northwest
                p = new Int32Point(rowMajorPoint.X - 1, rowMajorPoint.Y - 1);
                // Weights are 1 for edge neighbours and 0.5 for diagonal ones. They are summed
                // once per member pixel, so an outside pixel touching several members counts
                // several times. Off-grid points are rejected in ExaminePointOfInterest.
                ExaminePointOfInterest(p, 0.5, clumpId, ref retTable);
                //West
                p = new Int32Point(rowMajorPoint.X - 1, rowMajorPoint.Y);
                ExaminePointOfInterest(p, 1, clumpId, ref retTable);
                //Southwest
                p = new Int32Point(rowMajorPoint.X - 1, rowMajorPoint.Y + 1);
                ExaminePointOfInterest(p, 0.5, clumpId, ref retTable);
                //South
                p = new Int32Point(rowMajorPoint.X, rowMajorPoint.Y + 1);
                ExaminePointOfInterest(p, 1, clumpId, ref retTable);
                //Southeast
                p = new Int32Point(rowMajorPoint.X + 1, rowMajorPoint.Y + 1);
                ExaminePointOfInterest(p, 0.5, clumpId, ref retTable);
                //East
                p = new Int32Point(rowMajorPoint.X + 1, rowMajorPoint.Y);
                ExaminePointOfInterest(p, 1, clumpId, ref retTable);
                //Northeast
                p = new Int32Point(rowMajorPoint.X + 1, rowMajorPoint.Y - 1);
                ExaminePointOfInterest(p, 0.5, clumpId, ref retTable);
                //North
                p = new Int32Point(rowMajorPoint.X, rowMajorPoint.Y - 1);
                ExaminePointOfInterest(p, 1, clumpId, ref retTable);
            }
            return retTable;
           
        }

        private bool ClumpIsOnBorder(uint clumpId)
        {
            //Loop through each member of the clump
            List<uint> clump = OriginalClumpMembers[clumpId];
            foreach (uint memberIndex in clump)
            {
                //Bounds checked in methods below
                Int32Point rowMajorPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(OriginalRasterStore.ColumnCount, 
                    OriginalRasterStore.RowCount, memberIndex);
                // Any member in the first or last row or column puts the clump on the border.
                if ((rowMajorPoint.X == 0) || (rowMajorPoint.Y == 0) ||
                    (rowMajorPoint.X == OriginalRasterStore.ColumnCount - 1) || 
                    (rowMajorPoint.Y == OriginalRasterStore.RowCount - 1)) { return true; }
            }
            return false;
        }

        private void ExaminePointOfInterest(Int32Point point, 
            double value, uint currClumpId, ref System.Collections.Hashtable surroundingClumps)
        {
            // Points off the grid are ignored, so edge pixels simply have fewer neighbours.
            if((point.X >= 0) && (point.Y>=0) &&
               (point.X < OriginalRasterStore.ColumnCount)  && (point.Y < OriginalRasterStore.RowCount))
            {
                uint oldId = OriginalClumpIdArray[point.X, point.Y];
                // Null-valued cells are never counted, so a null area is never picked as the
                // dominant neighbour. Cells of the clump itself are also skipped.
                if(!IsNull(OriginalRasterStoreGrid[point.X, point.Y]) && oldId != currClumpId)
                {
                    if (!surroundingClumps.ContainsKey(oldId))
                    {
                        surroundingClumps.Add(oldId, value);
                    }
                    else
                    {
                        surroundingClumps[oldId] = (double)surroundingClumps[oldId] + value;
                    }  
                }
            }
        }

        #endregion
    }
}
