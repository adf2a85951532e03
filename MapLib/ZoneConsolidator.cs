/*
 * Splits a raster into zones of connected, equal-valued pixels and merges zones below a size
 * cutoff into the neighbour they share the most border with. The constructor scans the grid into
 * the Original clump tables, drops null-valued clumps touching the raster edge, and copies the
 * rest into the Current tables. Consolidation only ever edits those copies. Consolidate and
 * ConsolidateImmediate merge the smallest zones under CutoffAreaPixelCount first. Setting the
 * cutoff method, MinimumArea or MinimumPercent reruns consolidation, and starts again from the
 * originals when the cutoff shrinks. ZValueArrayClumped and ConsolidatedRasterStore turn the
 * current tables back into a grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommonLib.HelperCode;

namespace MapLib
{
    /// <summary>
    /// Implementation of clump consolidation
    /// </summary>
    public class ZoneConsolidator : INotifyPropertyChanged
    {
        /// <summary>
        /// ConsolidationUpdatedEvent is raised once at the end of each Consolidate call, even when
        /// the method is None; ConsolidateImmediate and the constructor do not raise it.
        /// </summary>
        public delegate void ConsolidationUpdatedHandler(object sender, EventArgs e);
        public event ConsolidationUpdatedHandler ConsolidationUpdatedEvent;

        #region Fields
        //Consolidation protoperties
        ZoneConsolidationCuttofMethods _consolidationCutoffMethod;
        //Area fields
        double _minimumArea = 10000; // m^2
        /// <summary>
        /// A percentage of TotalArea; CutoffAreaPixelCount reads it only under the Percent method.
        /// </summary>
        double _minimumPercent = 1; // percent
        /// <summary>
        /// NaN marks TotalArea as not yet computed; the first read of TotalArea fills it and later
        /// reads reuse it.
        /// </summary>
        double _totalArea = Double.NaN;
        #endregion//Fields

        #region Constructors
        /// <summary>
        /// The single minimumZoneSize goes into both thresholds, so it is read as square meters
        /// under FixedArea and as a percent under Percent. No merging happens here: the Current
        /// tables match the originals, minus edge null clumps, until Consolidate or a setter runs.
        /// </summary>
        public ZoneConsolidator(RasterStore rasterStore, ZoneConsolidationCuttofMethods consolidationCutoffMethod,
                                double minimumZoneSize)
        {
            OriginalRasterStore = rasterStore;
            _consolidationCutoffMethod = consolidationCutoffMethod;

            _minimumArea = minimumZoneSize;
            _minimumPercent = minimumZoneSize;

            // Order matters: FillClumpValues reads the first member of each clump, so the scan
            // must run first. The border removal needs those values. CloneOriginalZones runs last
            // so the working copies leave out the removed clumps.
            FindOriginalZonesByScanMethod();
            FillClumpValues();

            //remove 'null' clumps anon exterior borders
            List<UInt32> badClumpIds = new List<uint>();
            foreach (KeyValuePair<UInt32, double> entry in OriginalClumpValues)
            {
                if(IsNull(entry.Value))
                    badClumpIds.Add(entry.Key);
            }
            // Only null clumps touching an edge are removed; interior null clumps stay as zones.
            // Pixels of a removed clump keep its id in OriginalClumpIdArray, but they are null and
            // neighbour checks skip null pixels, so the missing dictionary entries are never
            // looked up.
            for (int i = 0; i < badClumpIds.Count; ++i)
            {
                if (ClumpIsOnBorder(badClumpIds[i]))
                {
                    OriginalClumpValues.Remove(badClumpIds[i]);
                    OriginalClumpMembers.Remove(badClumpIds[i]);
                }
            }

            GC.Collect();
            CloneOriginalZones();
        }
        #endregion // Constructors

        #region Properties
        public RasterStore OriginalRasterStore { get; set; }
        /// <summary>
        /// Each read builds a new store from the original's metadata and a grid rebuilt from
        /// ZValueArrayClumped, so it shows the consolidation state at the moment of the read.
        /// </summary>
        public RasterStore ConsolidatedRasterStore
        {
            get
            {
                RasterStore consRasterStore = new RasterStore(OriginalRasterStore.RasterDataType,
                                                              OriginalRasterStore.RasterName);

                consRasterStore.RasterName = OriginalRasterStore.RasterName;
                consRasterStore.Description = OriginalRasterStore.Description;
                consRasterStore.Comments = OriginalRasterStore.Comments;
                consRasterStore.ColorTableList = OriginalRasterStore.ColorTableList;
                consRasterStore.ContinuousColorTable = OriginalRasterStore.ContinuousColorTable;
                consRasterStore.Envelope = OriginalRasterStore.Envelope;
                consRasterStore.NullValue = OriginalRasterStore.NullValue;
                consRasterStore.UTMNS = OriginalRasterStore.UTMNS;
                consRasterStore.UTMZone = OriginalRasterStore.UTMZone;

                consRasterStore.SetGrid(ZValueArrayClumped);
                return consRasterStore;
            }
        }

        private bool IsNull(double value)
        {
            // CompareTo is used instead of == so that a NaN NullValue still matches NaN cells,
            // since Double.CompareTo treats two NaNs as equal.
            return value.CompareTo(this.OriginalRasterStore.NullValue) == 0;
        }
        
        /// <summary>
        /// The grid, indexed [column, row], starts filled with NullValue. Each current clump then
        /// writes its value into all its member pixels, so merged zones take the target's value.
        /// Pixels that belong to no current clump, such as removed edge null clumps, stay null.
        /// </summary>
        public double[,] ZValueArrayClumped
        {
            get
            {
                double[,] array = GridHelpers.InitializeGridWithValue(OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount,
                                                               OriginalRasterStore.NullValue);
                IDictionaryEnumerator myEnumerator = CurrentClumpMembers.GetEnumerator();
                int count = 0;
                while (myEnumerator.MoveNext() == true)
                {
                    List<UInt32> members = (List<uint>)myEnumerator.Value;
                    double thisValue = CurrentClumpValues[(uint)myEnumerator.Key];
                    foreach (uint member in members)
                    {
                        count++;
                        Int32Point pointOfInterest = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(
                            OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount, member);

                        array[pointOfInterest.X, pointOfInterest.Y] = thisValue;
                    }
                }
                return array;
            }
        }
        
        /// <summary>
        /// The Original tables map each clump id to the row-major indices of its pixels and to its
        /// cell value, plus a per-pixel id grid indexed [column, row]. After the constructor they
        /// are only read.
        /// </summary>
        public Dictionary<UInt32, List<UInt32>> OriginalClumpMembers { get; set; }
        public Dictionary<UInt32, double> OriginalClumpValues { get; set; }
        public UInt32[,] OriginalClumpIdArray { get; set; }

        /// <summary>
        /// These are working copies that CloneOriginalZones rebuilds from the originals. Each merge
        /// keeps members and the id grid in step and drops the merged id from both dictionaries.
        /// </summary>
        public Dictionary<UInt32, List<UInt32>> CurrentClumpMembers { get; set; }
        public Dictionary<UInt32, double> CurrentClumpValues { get; set; }
        public UInt32[,] CurrentClumpIdArray { get; set; }
        #endregion//Properties

        #region Public Properties
        #region Consolidation Cutoff Properties
        public ZoneConsolidationCuttofMethods ConsolidationCutoffMethod
        {
            get { return _consolidationCutoffMethod; }
            set
            {
                // A new method can give a different cutoff, so earlier merges are thrown away
                // before consolidating again; the derived zone statistics are then announced as
                // changed.
                if (_consolidationCutoffMethod != value)
                {
                    _consolidationCutoffMethod = value;

                    CloneOriginalZones();
                    Consolidate();

                    OnPropertyChanged("ConsolidationCutoffMethod");
                    OnPropertyChanged("NumberOfZones");
                    OnPropertyChanged("MaxZoneArea");
                    OnPropertyChanged("MinZoneArea");
                }
            }
        }
        public double MinimumArea
        {
            get { return _minimumArea; }
            set
            {
                // Negative input is clamped to 0. Merging only grows zones, so when the pixel
                // cutoff stays the same or rises, consolidation can carry on from the current
                // state. When it falls, zones merged under the larger cutoff must be undone, so
                // the originals are cloned first. For example, with 10 m cells, going from 10000
                // to 5000 m² drops the cutoff from 100 to 50 pixels. The cutoff is read under the
                // active method, so under Percent this setter leaves it unchanged.
                if (_minimumArea != value)
                {
                    int oldCutoffCount = CutoffAreaPixelCount;
                    _minimumArea = value;
                    if (_minimumArea < 0)
                        _minimumArea = 0;
                    int newCutoffCount = CutoffAreaPixelCount;
                    if (oldCutoffCount > newCutoffCount)
                    {
                        CloneOriginalZones();
                    }
                    Consolidate();
                    OnPropertyChanged("MinimumArea");
                    OnPropertyChanged("NumberOfZones");
                    OnPropertyChanged("MaxZoneArea");
                    OnPropertyChanged("MinZoneArea");
                }
            }
        }
        public double MinimumPercent
        {
            get { return _minimumPercent; }
            set
            {
                // Same pattern as MinimumArea: clamp at 0, restart from the originals only if the
                // pixel cutoff fell, then consolidate and notify.
                if (_minimumPercent != value)
                {
                    int oldCutoffCount = CutoffAreaPixelCount;
                    _minimumPercent = value;
                    if (_minimumPercent < 0)
                        _minimumPercent = 0;
                    int newCutoffCount = CutoffAreaPixelCount;
                    if (oldCutoffCount > newCutoffCount)
                    {
                        CloneOriginalZones();
                    }
                    Consolidate();
                    OnPropertyChanged("MinimumPercent");
                    OnPropertyChanged("NumberOfZones");
                    OnPropertyChanged("MaxZoneArea");
                    OnPropertyChanged("MinZoneArea");
                }
            }
        }
        #endregion // Consolidation Cutoff Properties
        #region Final Count Properties
        public double TotalArea
        {
            get 
            {
                // Counts the non-null cells of the original grid, multiplies by cell area and
                // rounds to 2 decimals. For example, 2500 non-null 30 × 30 cells give 2,250,000.
                if (Double.IsNaN(_totalArea))
                {
                    _totalArea = 0;
                    double[,] originalArray = OriginalRasterStore.GetGrid();
                    int colCount = OriginalRasterStore.ColumnCount;
                    int rowCount = OriginalRasterStore.RowCount;

                    for (int colPnt = 0; colPnt < colCount; colPnt++)
                        for (int rowPnt = 0; rowPnt < rowCount; rowPnt++)
                            if (!IsNull(originalArray[colPnt,rowPnt]))
                                _totalArea++;

                    _totalArea = Math.Round(_totalArea * OriginalRasterStore.CellWidth * OriginalRasterStore.CellHeight, 2);
                }
                return _totalArea;
            }
        }
        /// <summary>
        /// Interior null zones that have not been merged count as zones here.
        /// </summary>
        public double NumberOfZones { get { return CurrentClumpValues.Count; } }
        /// <summary>
        /// Smallest member count among current zones times cell area. The loop stops at 1 because
        /// every clump starts with at least one pixel and merged clumps are removed. With no zones,
        /// the Int32.MaxValue start value is what gets scaled.
        /// </summary>
        public double MinZoneArea
        {
            get 
            {
                int minZoneSize = Int32.MaxValue;
                int zoneC;
                foreach(List<UInt32> members in CurrentClumpMembers.Values)
                {
                    zoneC = members.Count;
                    if (zoneC < minZoneSize)
                        minZoneSize = zoneC;
                    if (minZoneSize == 1) break;
                }

                return Math.Round(minZoneSize * OriginalRasterStore.CellWidth *OriginalRasterStore.CellHeight, 2); 
            }
        }
        /// <summary>
        /// Largest member count among current zones times cell area, rounded to 2 decimals; with no
        /// zones, the Int32.MinValue start value is scaled.
        /// </summary>
        public double MaxZoneArea
        {
            get 
            {
                int maxZoneSize = Int32.MinValue;
                int zoneC;
                foreach (List<UInt32> members in CurrentClumpMembers.Values)
                {
                    zoneC = members.Count;
                    if (zoneC > maxZoneSize)
                        maxZoneSize = zoneC;
                }

                return Math.Round(maxZoneSize * OriginalRasterStore.CellWidth * OriginalRasterStore.CellHeight, 2);
            }
        }
        #endregion// Final Count Properties

        #endregion//Public Properties

        #region Private Properties
        /// <summary>
        /// The size cutoff of zones to be consolidated
        /// This number is tested against the number of pixels in a clump
        /// </summary>
        public Int32 CutoffAreaPixelCount
        {
            get
            {
                int value = 0;
                // Turns the active threshold into a pixel count using Math.Round's default
                // half-to-even rounding, so a quotient of 2.5 gives 2. Under None it is 0.
                switch (ConsolidationCutoffMethod)
                {
                    case ZoneConsolidationCuttofMethods.FixedArea:
                        // Example: 10000 m² over 10 × 10 m cells gives 100 pixels.
                        value = Convert.ToInt32(Math.Round(this.MinimumArea / (this.OriginalRasterStore.CellWidth * this.OriginalRasterStore.CellHeight), 0));
                        break;
                    case ZoneConsolidationCuttofMethods.Percent:
                        // Example: a TotalArea of 1,000,000 m² at 1% is 10000 m², which is 100
                        // pixels at 10 m cells.
                        value = Convert.ToInt32(Math.Round(TotalArea * ((MinimumPercent / 100)) / (this.OriginalRasterStore.CellWidth * this.OriginalRasterStore.CellHeight), 0));
                        break;
                    case ZoneConsolidationCuttofMethods.None:
                        break;
                    default:
                        break;
                }
                return value;
            }
        }
        #endregion//Private Properties
     
        #region Methods

        /// <summary>
        /// Used only during the scan, when one run touches two different clumps above it. It
        /// relabels every pixel of oldId, appends them to newId, which must already exist, and
        /// drops oldId. Clump values are not touched because FillClumpValues runs after the scan.
        /// </summary>
        private void ChangeOriginalClumpId(uint oldId, uint newId)
        {
            List<uint> members = OriginalClumpMembers[oldId];
            OriginalClumpMembers.Remove(oldId);
            foreach (uint member in members)
            {
                Int32Point pnt = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount, member);
                OriginalClumpIdArray[pnt.X, pnt.Y] = newId;
            }

            OriginalClumpMembers[newId].AddRange(members);
        }
        /// <summary>
        /// Only relabels the id grid. The caller must move the member list and delete the old
        /// dictionary entries.
        /// </summary>
        private void ChangeCurrentClumpId(uint oldId, uint newId)
        {
            List<uint> members = CurrentClumpMembers[oldId];
            foreach (uint member in members)
            {
                Int32Point pnt = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount, member);
                CurrentClumpIdArray[pnt.X, pnt.Y] = newId;
            }            
        }

        /// <summary>
        /// Takes each clump's value from its first member's cell. Clumps only join pixels of equal
        /// value, so any member would give the same result.
        /// </summary>
        private void FillClumpValues()
        {
            OriginalClumpValues = new Dictionary<UInt32, double>(OriginalClumpMembers.Count);
            double[,] grid = OriginalRasterStore.GetGrid();
            int colCount = OriginalRasterStore.ColumnCount;
            int rowCount = OriginalRasterStore.RowCount;

            Int32Point pnt;
            foreach (KeyValuePair<UInt32, List<UInt32>> entry in OriginalClumpMembers)
            {
                pnt = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(colCount, rowCount, entry.Value.First());
                OriginalClumpValues.Add(entry.Key, grid[pnt.X, pnt.Y]);
            }
        }
        /// <summary>
        /// One pass, row by row. Each row is split into runs of equal consecutive values. In the
        /// first row, each run becomes a clump. In later rows, a run joins the clump of any
        /// equal-valued pixel directly above it; if the pixels above belong to two clumps, those
        /// clumps are merged. A run with no match starts a new clump. Ids start at 1, so 0 can mean
        /// "no clump found".
        /// </summary>
        private void FindOriginalZonesByScanMethod()
        {
            OriginalClumpMembers = new Dictionary<UInt32, List<uint>>();
            OriginalClumpIdArray = new UInt32[OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount];

            int colCount = OriginalRasterStore.ColumnCount;
            int rowCount = OriginalRasterStore.RowCount;
            double[,] grid = OriginalRasterStore.GetGrid();

            Dictionary<UInt32, List<UInt32>> rowMembers = new Dictionary<uint, List<uint>>();
            UInt32 currId = 0;

            UInt32 nextClumpId = 1;
            for (int row = 0; row < rowCount; row++)
            {
                rowMembers = new Dictionary<uint, List<uint>>();
                currId = 0;

                for (int col = 0; col < colCount; col++)
                {
                    if (col == 0)
                    {
                        // Column 0 always starts run 0 of the row; its row-major index is row *
                        // colCount.
                        rowMembers.Add(0, new List<uint>() { Convert.ToUInt32(row * colCount) });
                    }
                    else if (grid[col, row].CompareTo(grid[col - 1, row]) == 0)
                    {
                        rowMembers[currId].Add(GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(colCount, col, row));
                    }
                    else
                    {
                        currId++;
                        rowMembers.Add(currId,
                                       new List<uint>()
                                           {
                                               GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(colCount, col, row)
                                           });
                    }
                }
                if (row == 0)
                {
                    // Nothing lies above the first row, so each run becomes its own clump.
                    foreach (List<uint> list1 in rowMembers.Values)
                    {
                        OriginalClumpMembers.Add(nextClumpId, list1);
                        foreach (uint ii in list1)
                        {
                            Int32Point pnt = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(colCount, rowCount, ii);
                            OriginalClumpIdArray[pnt.X, pnt.Y] = nextClumpId;
                        }
                        nextClumpId++;
                    }
                }
                else
                {
                    UInt32 clumpId = 0;
                    foreach (List<uint> list1 in rowMembers.Values)
                    {
                        //Current version only connects when pixels are vertically connected
                        clumpId = 0;
                        // Only the pixel straight above is compared, so diagonal contact never
                        // joins clumps.
                        foreach (uint ii in list1)
                        {
                            Int32Point pnt = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(colCount, rowCount, ii);
                            if (grid[pnt.X, pnt.Y].CompareTo(grid[pnt.X, pnt.Y - 1]) == 0)
                            {
                                if (clumpId == 0)
                                {
                                    clumpId = OriginalClumpIdArray[pnt.X, pnt.Y - 1];
                                } else if (clumpId != OriginalClumpIdArray[pnt.X, pnt.Y - 1])
                                {
                                    // The run bridges two clumps, so the other clump is relabelled
                                    // into the first. For example, a run of 5s under separate
                                    // 5-clumps 3 and 7 turns clump 7 into 3. Later pixels above
                                    // then already read 3.
                                    ChangeOriginalClumpId(OriginalClumpIdArray[pnt.X, (pnt.Y - 1)], clumpId);
                                }
                            }
                        }
                        // A run that matched a clump above is appended to it; otherwise it gets
                        // the next free id.
                        if (clumpId > 0)
                        {
                            foreach (uint ii in list1)
                            {
                                Int32Point pnt = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(colCount, rowCount, ii);
                                OriginalClumpMembers[clumpId].Add(ii);
                                OriginalClumpIdArray[pnt.X, pnt.Y] = clumpId;
                            }
                        }
                        else
                        {
                            OriginalClumpMembers.Add(nextClumpId, list1);
                            foreach (uint ii in list1)
                            {
                                Int32Point pnt = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(colCount, rowCount, ii);
                                OriginalClumpIdArray[pnt.X, pnt.Y] = nextClumpId;
                            }
                            nextClumpId++;
                            if (nextClumpId == UInt32.MaxValue)
                            {
                                Console.WriteLine("s");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the same merging as Consolidate but returns the resulting raster and raises no
        /// event; on a restart it returns the inner call's result.
        /// </summary>
        public RasterStore ConsolidateImmediate()
        {
            if (this.ConsolidationCutoffMethod != ZoneConsolidationCuttofMethods.None)
            {
                UInt32[][] numOfMembersArray = new UInt32[CurrentClumpMembers.Count][];
                int index = 0;
                foreach (KeyValuePair<uint, List<uint>> entry in CurrentClumpMembers)
                {
                    numOfMembersArray[index] = new uint[] { entry.Key, (uint)entry.Value.Count };
                    index++;
                }
                System.Array.Sort(numOfMembersArray, (x, y) => x[1].CompareTo(y[1]));
                for (int i = 0; i < numOfMembersArray.Length; i++)
                {
                    UInt32 currId = numOfMembersArray[i][0];

                    if (CurrentClumpMembers[currId].Count > CutoffAreaPixelCount)
                        break;

                    Hashtable surroundingClumps = GetSurroundingClumps(currId);
                    if (surroundingClumps.Count == 0) continue;

                    //create array to sorting 
                    double[][] tempArray = new double[surroundingClumps.Count][];
                    IDictionaryEnumerator myEnumerator = surroundingClumps.GetEnumerator();
                    index = 0;
                    while (myEnumerator.MoveNext() == true)
                    {
                        tempArray[index] = new double[] { (UInt32)myEnumerator.Key, (double)myEnumerator.Value };
                        index++;
                    }

                    System.Array.Sort(tempArray, (x, y) => x[1].CompareTo(y[1]));

                    UInt32 targetId = (UInt32)tempArray[tempArray.Length - 1][0];
                    int oldTargetCount = CurrentClumpMembers[targetId].Count;
                    foreach (UInt32 member in CurrentClumpMembers[currId])
                        CurrentClumpMembers[targetId].Add(member);
                    int newTargetCount = CurrentClumpMembers[targetId].Count;
                    ChangeCurrentClumpId(currId, targetId);
                    CurrentClumpValues.Remove(currId);
                    CurrentClumpMembers.Remove(currId);
                    if (oldTargetCount <= CutoffAreaPixelCount && newTargetCount >= CutoffAreaPixelCount)
                    {
                        return ConsolidateImmediate();
                    }
                }
            }
            return ConsolidatedRasterStore;
        }

        /// <summary>
        /// Sorts zones by pixel count, then merges each zone at or below the cutoff into its
        /// strongest neighbour, smallest first. The pass restarts whenever a merge pushes a target
        /// across the cutoff. A small interior null zone can be merged too, and then takes the
        /// neighbour's value.
        /// </summary>
        public void Consolidate()
        {
            if (this.ConsolidationCutoffMethod != ZoneConsolidationCuttofMethods.None)
            {
                UInt32[][] numOfMembersArray = new UInt32[CurrentClumpMembers.Count][];
                int index = 0;
                foreach (KeyValuePair<uint, List<uint>> entry in CurrentClumpMembers)
                {
                    numOfMembersArray[index] = new uint[] { entry.Key, (uint)entry.Value.Count };
                    index++;
                }
                // Sorted ascending by pixel count so the first zone above the cutoff ends the
                // pass.
                System.Array.Sort(numOfMembersArray, (x, y) => x[1].CompareTo(y[1]));
                for (int i = 0; i < numOfMembersArray.Length; i++)
                {
                    UInt32 currId = numOfMembersArray[i][0];

                    // Reads the live count rather than the sorted one. Every later entry still
                    // exists, because only the zone being processed is ever removed.
                    if (CurrentClumpMembers[currId].Count > CutoffAreaPixelCount)
                        break;

                    Hashtable surroundingClumps = GetSurroundingClumps(currId);
                    // A zone with no non-null neighbour, such as one surrounded by nulls, is left
                    // as it is.
                    if (surroundingClumps.Count == 0) continue;

                    //create array to sorting 
                    double[][] tempArray = new double[surroundingClumps.Count][];
                    IDictionaryEnumerator myEnumerator = surroundingClumps.GetEnumerator();
                    index = 0;
                    while (myEnumerator.MoveNext() == true)
                    {
                        tempArray[index] = new double[] {(UInt32) myEnumerator.Key, (double) myEnumerator.Value};
                        index++;
                    }
                    
                    System.Array.Sort(tempArray, (x, y) => x[1].CompareTo(y[1]));

                    // After the ascending sort, the last entry is the neighbour with the largest
                    // shared-border weight.
                    UInt32 targetId = (UInt32)tempArray[tempArray.Length - 1][0];
                    int oldTargetCount = CurrentClumpMembers[targetId].Count;
                    // Members are added to the target before ChangeCurrentClumpId runs, and the
                    // old entries are removed last, so the id grid and dictionaries agree at the
                    // end of each merge.
                    foreach (UInt32 member in CurrentClumpMembers[currId])
                        CurrentClumpMembers[targetId].Add(member);
                    int newTargetCount = CurrentClumpMembers[targetId].Count;
                    ChangeCurrentClumpId(currId, targetId);
                    CurrentClumpValues.Remove(currId);
                    CurrentClumpMembers.Remove(currId);
                    // The target has grown past the cutoff, so the sorted order is now stale. Left
                    // as is, it could end the loop before smaller zones further down the list are
                    // reached. A fresh pass re-sorts the list.
                    if (oldTargetCount <= CutoffAreaPixelCount && newTargetCount >= CutoffAreaPixelCount)
                    {
                        this.Consolidate();
                        return;
                    }
                }
            }
            if (ConsolidationUpdatedEvent != null)
                ConsolidationUpdatedEvent(this, new EventArgs());
        }
        /// <summary>
        /// Scores each neighbouring zone by contact. Each edge-adjacent pixel adds 1 and each
        /// diagonal pixel adds 0.5, summed over all member pixels. For example, a lone pixel with
        /// its four edge neighbours in zone A and its four diagonals in zone B scores A = 4 and B =
        /// 2.
        /// </summary>
        private Hashtable GetSurroundingClumps(UInt32 clumpId)
        {
            Hashtable surroundingClumps = new Hashtable();

            List<UInt32> members = CurrentClumpMembers[clumpId];
            Int32Point point = new Int32Point(0, 0);
            double[,] grid = OriginalRasterStore.GetGrid();

            foreach (UInt32 row_major_ordered_index in members)
            {
                Int32Point pointOfInterest = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(
                    OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount, row_major_ordered_index);
                point = new Int32Point(pointOfInterest.X - 1, pointOfInterest.Y - 1);
                ExaminePointOfInterest(grid, point, 0.5, clumpId, ref surroundingClumps);
                point = new Int32Point(pointOfInterest.X - 1, pointOfInterest.Y);
                ExaminePointOfInterest(grid, point, 1, clumpId, ref surroundingClumps);
                point = new Int32Point(pointOfInterest.X - 1, pointOfInterest.Y + 1);
                ExaminePointOfInterest(grid, point, 0.5, clumpId, ref surroundingClumps);
                point = new Int32Point(pointOfInterest.X, pointOfInterest.Y + 1);
                ExaminePointOfInterest(grid, point, 1, clumpId, ref surroundingClumps);
                point = new Int32Point(pointOfInterest.X + 1, pointOfInterest.Y + 1);
                ExaminePointOfInterest(grid, point, 0.5, clumpId, ref surroundingClumps);
                point = new Int32Point(pointOfInterest.X + 1, pointOfInterest.Y);
                ExaminePointOfInterest(grid, point, 1, clumpId, ref surroundingClumps);
                point = new Int32Point(pointOfInterest.X + 1, pointOfInterest.Y - 1);
                ExaminePointOfInterest(grid, point, 0.5, clumpId, ref surroundingClumps);
                point = new Int32Point(pointOfInterest.X, pointOfInterest.Y - 1);
                ExaminePointOfInterest(grid, point, 1, clumpId, ref surroundingClumps);
            }
            return surroundingClumps;
        }

        private void ExaminePointOfInterest(double[,] grid, Int32Point point, double value, UInt32 currClumpId, ref Hashtable surroundingClumps)
        {
            // The bounds check must come first because GetClumpIdOfPoint reads the id grid without
            // one. Null cells and the zone's own pixels are then ignored.
            if (point.X >= 0 && point.Y >= 0 && point.X < this.OriginalRasterStore.ColumnCount && point.Y < this.OriginalRasterStore.RowCount)
            {
                UInt32 id = GetClumpIdOfPoint(point);
                if (!IsNull(grid[point.X, point.Y]) && id != currClumpId)
                {
                    if (!surroundingClumps.ContainsKey(id))
                        surroundingClumps.Add(id, value);
                    else
                        surroundingClumps[id] = (double)surroundingClumps[id] + value;
                }
            }
        }
        private UInt32 GetClumpIdOfPoint(Int32Point point)
        {
            return this.CurrentClumpIdArray[point.X, point.Y];
        }
        
        /// <summary>
        /// True if any member lies in the first or last column or row.
        /// </summary>
        private bool ClumpIsOnBorder(UInt32 clumpId)
        {
            List<UInt32> clumpMembers = OriginalClumpMembers[clumpId];
            foreach(UInt32 val in clumpMembers)
            {
                Int32Point pnt = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(OriginalRasterStore.ColumnCount, OriginalRasterStore.RowCount, val);
                if (pnt.X == 0 || pnt.Y == 0 || pnt.X == OriginalRasterStore.ColumnCount - 1 || pnt.Y == OriginalRasterStore.RowCount - 1)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Each member list is copied, so merges on the Current tables never change the originals.
        /// Array.Copy copies every element of the two-dimensional id grid in storage order, which
        /// is valid because both arrays have the same shape.
        /// </summary>
        private void CloneOriginalZones()
        {
            CurrentClumpMembers = new Dictionary<uint, List<uint>>(OriginalClumpMembers.Count);
            foreach (KeyValuePair<uint, List<uint>> entry in OriginalClumpMembers)
                CurrentClumpMembers.Add(entry.Key, new List<uint>(entry.Value));
            CurrentClumpValues = new Dictionary<uint, double>(OriginalClumpValues);
            CurrentClumpIdArray = new uint[OriginalClumpIdArray.GetLength(0), OriginalClumpIdArray.GetLength(1)];
            System.Array.Copy(OriginalClumpIdArray, CurrentClumpIdArray, OriginalClumpIdArray.Length);
        }
        private void CopyHash(Hashtable src, out Hashtable dst)
        {
            // Returns a new Hashtable holding the entries of src.
            dst = new Hashtable(src);
        }
        #endregion // Methods

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets bound views refresh the named property, for example NumberOfZones after a merge
        /// pass.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion//INotifyPropertyChanged
    }
}
