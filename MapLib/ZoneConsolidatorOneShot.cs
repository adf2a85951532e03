/*
 * Groups a raster grid into contiguous zones (clumps) and merges zones smaller than a size cutoff
 * into a neighbouring zone. The constructor scans the grid into three linked structures: segment
 * lists keyed by clump id, a per-cell clump id array, and the value of each clump. It then drops
 * null-valued clumps that touch the raster border. ConsolidateImmediate walks the clumps from
 * smallest to largest, relabels each undersized one into a neighbour, and reports progress through
 * StatusEvent. ZValueArrayClumped and ConsolidatedRasterStore then write each surviving clump's
 * value back over its cells. All of these state objects are changed in place, so a second run
 * starts from the already merged result.
 */
namespace MapLib
{
    public class ZoneConsolidatorOneShot
    {
        private StatusEventHandler _statusEvent = null;

        /// <summary>
        /// Handlers are added and removed without a lock by a compare-and-swap loop rather than a
        /// plain field-like event.
        /// </summary>
        public event StatusEventHandler StatusEvent
        {
            add
            {
                // Read the current list, build a combined list, and store it only if the field
                // still holds what was read; if another thread changed it in between,
                // CompareExchange returns the newer list and the loop retries with it.
                StatusEventHandler current = this._statusEvent;
                StatusEventHandler comparand;
                do
                {
                    comparand = current;
                    StatusEventHandler statusEventHandler2 = (StatusEventHandler)global::System.Delegate.Combine(comparand, value);
                    current = global::System.Threading.Interlocked.CompareExchange<StatusEventHandler>(ref this._statusEvent, statusEventHandler2, comparand);
                }
				while (current != comparand);
            }
            remove
            {
                // Same retry loop as add, but Delegate.Remove builds the list without the handler;
                // removing a handler that was never added leaves the list unchanged.
                StatusEventHandler current = this._statusEvent;
                StatusEventHandler comparand;
                do
                {
                    comparand = current;
                    StatusEventHandler statusEventHandler2 = (StatusEventHandler)global::System.Delegate.Remove(comparand, value);
                    current = global::System.Threading.Interlocked.CompareExchange<StatusEventHandler>(ref this._statusEvent, statusEventHandler2, comparand);
                }
				while (current != comparand);
            }
        }

        /// <summary>
        /// The constructor overwrites both defaults with the same minimumZoneSize. How that number
        /// is read depends on the cutoff method: area in squared cell units for FixedArea, or a
        /// percent for PercentOfTotalArea.
        /// </summary>
        private double _minimumArea = 10000;
        private double _minimumPercent = 1;

        /// <summary>
        /// NaN marks the total as not yet computed; TotalArea fills it on first read and caches it
        /// from then on.
        /// </summary>
        private double _totalArea = double.NaN;

        private CommonLib.HelperCode.ZoneConsolidationCuttofMethods _consolidationCutoffMethod;

        /// <summary>
        /// Baseline clump count for progress percentages, set by ConsolidateImmediate before each
        /// run; the recursive restarts inside ConsolidateImmediateEx keep the same baseline.
        /// </summary>
        private int _originalClumpMembersCount = 0;

        /// <summary>
        /// Assigns _minimumArea and _minimumPercent directly, so the negative-to-zero clamping in
        /// the MinimumArea and MinimumPercent setters does not apply to the constructor argument.
        /// </summary>
        public ZoneConsolidatorOneShot(RasterStore rasterStore, CommonLib.HelperCode.ZoneConsolidationCuttofMethods consolidationCutoffMethod, double minimumZoneSize)
        {
            this.OriginalRasterStore = rasterStore;
            this.OriginalRasterStoreGrid = rasterStore.GetGrid();

            ConsolidationCutoffMethod = consolidationCutoffMethod;
            this._minimumArea = minimumZoneSize;
            this._minimumPercent = minimumZoneSize;

            uint[, ] originalClumpIds;
            // Fills originalClumpIds with the clump id of every cell and returns each clump's
            // cells as ClumpSegment runs keyed by that id.
            OriginalClumpMembers = ZoneClump.FindZonesByScanMethod(this.OriginalRasterStoreGrid, out originalClumpIds);
            this.OriginalClumpIdArray = originalClumpIds;

            // Maps each clump id to the single grid value shared by its cells.
            OriginalClumpValues = ZoneClump.GetClumpValues(this.OriginalRasterStoreGrid, OriginalClumpMembers);

            /*
             * since these are clumps that are coming from the NULL area, 
             * if the are on the boundary of the raster they are not
             * "enclosed" by anything The current algorithm has them
             * grow until they eat the entire grid - so if the NULL
             * part isn't anything except part of the rectangular
             * grid extent - get rid of these clumps.
             */
            System.Collections.Generic.List<uint> toRemove = new System.Collections.Generic.List<uint>();
            // Ids are gathered first and removed in a second loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            foreach (System.Collections.Generic.KeyValuePair<uint, double> item in this.OriginalClumpValues)
            {
                if (IsNull(item.Value))
                {
                    toRemove.Add(item.Key);
                }
            }

            for (int i = 0; i < toRemove.Count; i++)
            {
                uint clumpId = toRemove[i];
                System.Collections.Generic.List<ClumpSegment> theClump = OriginalClumpMembers[clumpId];
                // Only null clumps on the border are dropped. Enclosed null areas stay in both
                // dictionaries and count as zones. The dropped ids still appear in
                // OriginalClumpIdArray.
                if (ZoneClump.ClumpIsOnBorder(theClump, this.OriginalRasterStore.ColumnCount, this.OriginalRasterStore.RowCount))
                {
                    this.OriginalClumpValues.Remove(toRemove[i]);
                    OriginalClumpMembers.Remove(toRemove[i]);
                }
            }
        }

        public RasterStore OriginalRasterStore { get; set; }

        public double[,] OriginalRasterStoreGrid { get; set; }

        /// <summary>
        /// Each read builds a new RasterStore with the original's metadata and runs
        /// ZValueArrayClumped, which writes into the original grid array before that array is
        /// handed to SetGrid.
        /// </summary>
        public RasterStore ConsolidatedRasterStore
        {
            get
            {
                RasterStore rasterStore = new RasterStore(this.OriginalRasterStore.RasterDataType, this.OriginalRasterStore.RasterName);
                rasterStore.RasterName = this.OriginalRasterStore.RasterName;
                rasterStore.Description = this.OriginalRasterStore.Description;
                rasterStore.Comments = this.OriginalRasterStore.Comments;
                rasterStore.ColorTableList = this.OriginalRasterStore.ColorTableList;
                rasterStore.ContinuousColorTable = this.OriginalRasterStore.ContinuousColorTable;
                rasterStore.Envelope = this.OriginalRasterStore.Envelope;
                rasterStore.NullValue = this.OriginalRasterStore.NullValue;
                rasterStore.UTMNS = this.OriginalRasterStore.UTMNS;
                rasterStore.UTMZone = this.OriginalRasterStore.UTMZone;
                rasterStore.DataIndex = this.OriginalRasterStore.DataIndex;
                rasterStore.DataUnits = this.OriginalRasterStore.DataUnits;

                rasterStore.SetGrid(this.ZValueArrayClumped);
                return rasterStore;
            }
        }

        /// <summary>
        /// Exact comparison with the raster's null value. Double.CompareTo treats NaN as equal to
        /// NaN, unlike ==, so a NaN null value still matches NaN cells.
        /// </summary>
        private bool IsNull(double value)
        {
            return (value.CompareTo(this.OriginalRasterStore.NullValue) == 0);
        }

        /// <summary>
        /// Paints every cell of each remaining clump with that clump's value. The array returned is
        /// OriginalRasterStoreGrid itself, changed in place. Cells of border null clumps removed in
        /// the constructor keep their original values.
        /// </summary>
        public double[,] ZValueArrayClumped
        {
            get
            {
                double nullVal = this.OriginalRasterStore.NullValue;
                int numCols = this.OriginalRasterStore.ColumnCount;
                int numRows = this.OriginalRasterStore.RowCount;

                double[,] grid = this.OriginalRasterStoreGrid;
                foreach (object listKey in this.OriginalClumpMembers.Keys)
                {
                    System.Collections.Generic.List<ClumpSegment> value = this.OriginalClumpMembers[(uint)listKey];
                    double dataValue = this.OriginalClumpValues[(uint)listKey];

                    foreach (ClumpSegment item in value)
                    {
                        for (uint i = 0; i < item.Length; i++)
                        {
                            // Segments are runs of consecutive row-major indices; a segment with
                            // StartIndex 10 and Length 3 covers indices 10, 11 and 12.
                            uint rowMajorIndex = item.StartIndex + i;
                            CommonLib.HelperCode.Int32Point indexTuple = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(numCols, numRows, rowMajorIndex);

                            // The grid is indexed [column, row], as TotalArea also reads it.
                            grid[indexTuple.X, indexTuple.Y] = dataValue;
                        }
                    }
                }

                return grid;
            }
        }

        public System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<ClumpSegment>> OriginalClumpMembers { get; set; }

        public System.Collections.Generic.Dictionary<uint, double> OriginalClumpValues { get; set; }

        public uint[,] OriginalClumpIdArray { get; set; }

        public CommonLib.HelperCode.ZoneConsolidationCuttofMethods ConsolidationCutoffMethod
        {
            get
            {
                return this._consolidationCutoffMethod;
            }
            set
            {
                // Only stores the new method; nothing is recomputed here, because
                // CutoffAreaPixelCount reads the method afresh each time.
                if (this._consolidationCutoffMethod != value)
                {
                    this._consolidationCutoffMethod = value;
                }
            }
        }

        /// <summary>
        /// Area threshold used by FixedArea; negative values are clamped to 0.
        /// </summary>
        public double MinimumArea
        {
            get
            {
                return _minimumArea;
            }
            set
            {
                if (_minimumArea != value)
                {
                    _minimumArea = value;
                    if (_minimumArea < 0)
                    {
                        _minimumArea = 0;
                    }
                    int checkCutoffAreaPixelCount = this.CutoffAreaPixelCount;
                }
            }
        }

        /// <summary>
        /// Percent threshold used by PercentOfTotalArea; negative values are clamped to 0.
        /// </summary>
        public double MinimumPercent
        {
            get
            {
                return _minimumPercent;
            }
            set
            {
                if (_minimumPercent != value)
                {
                    _minimumPercent = value;
                    if (_minimumPercent < 0)
                    {
                        _minimumPercent = 0;
                    }
                    int checkCutoffAreaPixelCount = this.CutoffAreaPixelCount;
                }
            }
        }

        /// <summary>
        /// Counts the non-null cells once, then converts the count to area. For example, 400
        /// non-null cells of 30 by 30 give 360000, rounded to two decimals. The cache is never
        /// reset, so later changes to the grid do not update it.
        /// </summary>
        public double TotalArea
        {
            get
            {
                if (double.IsNaN(_totalArea))
                {
                    _totalArea = 0;
                    for (int col = 0; col < this.OriginalRasterStore.ColumnCount; col++)
                    {
                        for (int row = 0; row < this.OriginalRasterStore.RowCount; row++)
                        {
                            if (!IsNull(this.OriginalRasterStoreGrid[col, row]))
                            {
                                _totalArea++;
                            }
                        }
                    }
                    _totalArea = System.Math.Round(_totalArea * this.OriginalRasterStore.CellWidth * this.OriginalRasterStore.CellHeight, 2);
                }
                return _totalArea;
            }
        }

        /// <summary>
        /// Counts every clump left in OriginalClumpValues, including enclosed null clumps, and
        /// returns the count as a double.
        /// </summary>
        public double NumberOfZones
        {
            get
            {
                return this.OriginalClumpValues.Count;
            }
        }

        /// <summary>
        /// Finds the smallest clump size in cells, then converts it to area. The scan stops early
        /// on a one-cell clump. With no clumps, Int32.MaxValue is multiplied by the cell area.
        /// </summary>
        public double MinZoneArea
        {
            get
            {
                int minClumpSize = System.Int32.MaxValue;
                int currentSize;
                foreach (System.Collections.Generic.List<ClumpSegment> item in this.OriginalClumpMembers.Values)
                {
                    currentSize = 0;
                    foreach (ClumpSegment seg in item)
                    {
                        currentSize += seg.Length;
                    }

                    if (currentSize < minClumpSize)
                    {
                        minClumpSize = currentSize;
                    }
                    if (minClumpSize == 1)
                    {
                        //we hit the bottom - can't get smaller than a single cell
                        break;
                    }
                }
                return System.Math.Round(minClumpSize * this.OriginalRasterStore.CellWidth * this.OriginalRasterStore.CellHeight, 2);
            }
        }

        /// <summary>
        /// Finds the largest clump size in cells and converts it to area; with no clumps the result
        /// is Int32.MinValue times the cell area, a negative number.
        /// </summary>
        public double MaxZoneArea
        {
            get
            {
                int maxClumpSize = System.Int32.MinValue;
                int currentSize;
                foreach (System.Collections.Generic.List<ClumpSegment> item in this.OriginalClumpMembers.Values)
                {
                    currentSize = 0;
                    foreach (ClumpSegment seg in item)
                    {
                        currentSize += seg.Length;
                    }

                    if (currentSize > maxClumpSize)
                    {
                        maxClumpSize = currentSize;
                    }
                }
                return System.Math.Round(maxClumpSize * this.OriginalRasterStore.CellWidth * this.OriginalRasterStore.CellHeight, 2);
            }
        }

        /// <summary>
        /// Converts the threshold into a cell count, read again on every check during
        /// consolidation. FixedArea with MinimumArea 10000 and 30 by 30 cells gives 10000/900 =
        /// 11.1, which rounds to 11. PercentOfTotalArea at 1% of 360000 gives 3600/900 = 4. None
        /// gives 0.
        /// </summary>
        public int CutoffAreaPixelCount
        {
            get
            {
                int result = 0;
                switch (this.ConsolidationCutoffMethod)
                {
                    case CommonLib.HelperCode.ZoneConsolidationCuttofMethods.FixedArea:
                        // Math.Round uses banker's rounding, so 2.5 becomes 2. Convert.ToInt32
                        // throws OverflowException if the quotient is infinite, NaN or beyond the
                        // Int32 range, for example with a zero cell size.
                        result = System.Convert.ToInt32(System.Math.Round(this.MinimumArea / (this.OriginalRasterStore.CellWidth * this.OriginalRasterStore.CellHeight), 0));
                        break;
                    case CommonLib.HelperCode.ZoneConsolidationCuttofMethods.PercentOfTotalArea:
                        result = System.Convert.ToInt32(System.Math.Round((this.TotalArea * (this.MinimumPercent / 100)) / (this.OriginalRasterStore.CellWidth * this.OriginalRasterStore.CellHeight), 0));
                        break;
                    case CommonLib.HelperCode.ZoneConsolidationCuttofMethods.None:
                        break;
                }

                return result;
            }
        }

        #region Internal Methods
        /// <summary>
        /// Sends the sender and a pair of percent complete and message text to every subscribed
        /// handler; nothing is sent when there are no subscribers.
        /// </summary>
        private void RaiseStatusEvent(int percentProgress, string status)
        {
            if (_statusEvent != null)
            {
                _statusEvent(this, new global::System.Collections.Generic.KeyValuePair<int, string>(percentProgress, status));
            }
        }
        #endregion

        #region Main Methods
        /// <summary>
        /// Records the starting clump count as the progress baseline, then runs the merge. The
        /// returned store also reflects the in-place changes to OriginalRasterStoreGrid.
        /// </summary>
        public RasterStore ConsolidateImmediate()
        {
            _originalClumpMembersCount = this.OriginalClumpMembers.Count;
            return ConsolidateImmediateEx();
        }

        /// <summary>
        /// Each pass takes clumps in ascending size order and merges each one at or below the
        /// cutoff into a neighbour. When a merge lifts its target across the cutoff, the method
        /// restarts itself with fresh data. With method None it only rebuilds the output raster.
        /// </summary>
        private RasterStore ConsolidateImmediateEx()
        {
            int status = 0;

            if (this.ConsolidationCutoffMethod != CommonLib.HelperCode.ZoneConsolidationCuttofMethods.None)
            {
                //get a list of keys of the clumpmembers sorted by smallest to largest clump size
                uint[][] sortedArrayOfKeysAndCounts = GetSortedArrayOfKeysAndCounts();

                uint currentKeyToMerge;

                // Computed once per call from the grid and id array; restarts through recursion
                // compute it again.
                System.Collections.Generic.HashSet<uint> nullClumpIds = ZoneClump.GetSetOfNullClumpIds(this.OriginalRasterStoreGrid, this.OriginalRasterStore.NullValue, this.OriginalClumpIdArray);

                int clumpIndex = 0;
                bool again = true;
                // Passes repeat while a merge left its target still below the cutoff, or while the
                // re-sorted array still shows an undersized clump at clumpIndex.
                while (again)
                {
                    clumpIndex = 0;
                    again = false;

                    //go through each clump looking for ones that are below the min size
                    for (int i = 0; i < sortedArrayOfKeysAndCounts.Length; i++)
                    {
                        //sortedArrayOfKeysAndCounts is an array of uint[2] values where
                        //the values in the uint array are the key and the count of pixels
                        currentKeyToMerge = sortedArrayOfKeysAndCounts[i][0];

                        // The size is summed again from the current members because earlier merges
                        // in this pass may have grown this clump. The test is >, so a clump
                        // exactly at the cutoff is still merged; with a cutoff of 11, an 11-cell
                        // clump is merged. The first larger clump ends the pass, since the array
                        // is ascending.
                        if (System.Linq.Enumerable.Sum(this.OriginalClumpMembers[currentKeyToMerge], x => x.Length) > this.CutoffAreaPixelCount)
                        {
                            //then we are done here - end the for loop since we're going in order of clumpsize
                            break;
                        }
                        else
                        {
                            /*
                             * for this segment we have found a clump that is smaller than the threshold
                             * we need to find the number of surrounding/neighboring clumps and sum all of the pixels
                             * that are in clumps that touch the clump in our scope
                             */

                            //get the list of surrounding clumps exluding the clump that we are using as a binder
                            System.Collections.Generic.Dictionary<uint, double> surroundingClumps = ZoneClump.GetSurroundingClumps(this.OriginalClumpMembers, currentKeyToMerge, this.OriginalClumpIdArray, nullClumpIds);


                            // clumpIndex counts clumps in this pass with no usable neighbour, and
                            // is used after the pass as the position in the re-sorted array to
                            // check.
                            if (surroundingClumps.Count == 0)
                            {
                                //this one is surrounded entirely by null clumps - go no further
                                clumpIndex += 1;
                            }
                            else
                            {

                                //make this into an array of arrays where the inner array is the id and the count
                                double[][] cntsArray = new double[surroundingClumps.Count][];
                                int ctr = 0;
                                foreach (System.Collections.Generic.KeyValuePair<uint, double> item in surroundingClumps)
                                {
                                    cntsArray[ctr] = new double[] { item.Key, item.Value };
                                    ctr++;
                                }

                                // Sorts ascending by the count GetSurroundingClumps returned for
                                // each neighbour, so the last entry has the highest count.
                                // Array.Sort is not stable, so among tied neighbours any one may
                                // end up last.
                                System.Array.Sort(cntsArray, (x, y) => x[1].CompareTo(y[1]));


                                uint uniqueIdAsKey = (uint)cntsArray[cntsArray.Length - 1][0];

                                //assign the new clump membership to all values in clumpToMerge
                                int oldClumpSum = System.Linq.Enumerable.Sum(this.OriginalClumpMembers[uniqueIdAsKey], x => x.Length);
                                // Sizes before and after the relabel show whether this merge
                                // pushed the target across the cutoff, which the checks below use.
                                ZoneClump.ChangeClumpId(currentKeyToMerge, uniqueIdAsKey, this.OriginalClumpMembers, this.OriginalClumpIdArray);
                                int newClumpSum = System.Linq.Enumerable.Sum(this.OriginalClumpMembers[uniqueIdAsKey], x => x.Length);


                                //get rid of clumpToMerge
                                this.OriginalClumpValues.Remove(currentKeyToMerge);
                                this.OriginalClumpMembers.Remove(currentKeyToMerge);

                                //update the status
                                double newStatus = 100 - (((double)this.OriginalClumpMembers.Count / (double)this._originalClumpMembersCount) * 100);
                                if (newStatus > status)
                                {
                                    status = (int)System.Math.Ceiling(newStatus);
                                    this.RaiseStatusEvent(status, "Removing small zones... ");
                                }

                                //if we've crossed the threshold and the new clump is big enough to stop consolidation - just return out of here
                                if (oldClumpSum <= this.CutoffAreaPixelCount && newClumpSum >= this.CutoffAreaPixelCount)
                                {
                                    nullClumpIds = null;
                                    sortedArrayOfKeysAndCounts = null;

                                    //get out of all loops and recalc the "answer"
                                    return ConsolidateImmediateEx();
                                }

                                // A target still below the cutoff calls for another pass. Any
                                // later merge in the same pass overwrites this flag.
                                if (newClumpSum < this.CutoffAreaPixelCount)
                                {
                                    again = true;
                                }
                                else
                                {
                                    again = false;
                                }

                            }
                        }
                    }

                    // Re-sorts after the pass, because merges changed sizes and removed keys.
                    sortedArrayOfKeysAndCounts = this.GetSortedArrayOfKeysAndCounts();

                    // Uses < here while the merge test uses >, so a clump exactly at the cutoff
                    // does not by itself start another pass.
                    if (clumpIndex < sortedArrayOfKeysAndCounts.Length && sortedArrayOfKeysAndCounts[clumpIndex][1] < this.CutoffAreaPixelCount)
                    {
                        again = true;
                    }

                }
            }

            // The result is built from whatever clumps remain, whether or not any merge happened.
            return ConsolidatedRasterStore;
        }

        /// <summary>
        /// Builds one [clump id, cell count] pair per clump and sorts the pairs by count in
        /// ascending order. The order among equal counts is not fixed, because Array.Sort is
        /// unstable.
        /// </summary>
        private uint[][] GetSortedArrayOfKeysAndCounts()
        {
            uint[][] sortedArrayOfKeysAndCounts = new uint[this.OriginalClumpMembers.Count][];
            int ctr = 0;
            foreach (System.Collections.Generic.KeyValuePair<uint, System.Collections.Generic.List<ClumpSegment>> item in this.OriginalClumpMembers)
            {
                sortedArrayOfKeysAndCounts[ctr] = new uint[] { item.Key, (uint)System.Linq.Enumerable.Sum(item.Value, x => x.Length) };
                ctr++;
            }

            System.Array.Sort(sortedArrayOfKeysAndCounts, (x, y) => x[1].CompareTo(y[1]));

            return sortedArrayOfKeysAndCounts;
        }
        #endregion

        /// <summary>
        /// Signature for StatusEvent handlers; the pair carries the percent complete and a status
        /// message.
        /// </summary>
        public delegate void StatusEventHandler(object sender, global::System.Collections.Generic.KeyValuePair<int, string> status);
    }
}
