/*
 * Holds one raster layer: descriptive metadata (name, UTM zone, activity period, envelope, colour
 * tables, units) plus fourteen typed value stores, of which only the one matching RasterDataType
 * is ever read or written. Grid, cell, null-value and size requests are routed through a switch on
 * RasterDataType to that live store, and data is exchanged as double matrices indexed [column,
 * row]. Statistics over the live grid are computed on the first read of ZStatistics and cached.
 * SetGrid, SetGridCellValue, ClearZStatistics or a store replacement discards the cache. The
 * discrete and continuous colour table types the raster carries are declared here as well.
 */
namespace MapLib {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using CommonLib.HelperCode;

    /// <summary>
    /// [Serializable] puts every field into binary serialization, including the fourteen stores and
    /// the cached statistics. Each of those types must therefore be serializable as well, or
    /// serialization throws.
    /// </summary>
    [Serializable]
    public class RasterStore {
        private string _rasterName = string.Empty;
        private string _description = string.Empty;
        private string _comments = string.Empty;
        /// <summary>
        /// Starts at -1, outside the usual 1–60 UTM zone numbers; the setter accepts any int
        /// without checking it.
        /// </summary>
        private int _uTMZone = -1;
        /// <summary>
        /// Defaults to "N"; the setter stores any string without checking it.
        /// </summary>
        private string _uTMNS = "N";
        /// <summary>
        /// Together with the end default of DateTime.MaxValue, an unset period covers the whole
        /// DateTime range; nothing keeps start before end.
        /// </summary>
        private DateTime _activityPeriodStart = DateTime.MinValue;
        private DateTime _activityPeriodEnd = DateTime.MaxValue;
        /// <summary>
        /// In WPF, Rect.Empty has infinite position and negative-infinite width and height, so
        /// CellWidth and CellHeight give no finite value until an envelope is assigned.
        /// </summary>
        private Rect _envelope = Rect.Empty;
        /// <summary>
        /// Discrete colour bands; the list starts empty and can be replaced wholesale through
        /// ColorTableList.
        /// </summary>
        private List<DiscreteColorTableEntry> _colorTableList = new List<DiscreteColorTableEntry>();
        private ContinuousColorTables _continuousColorTable = new ContinuousColorTables();
        /// <summary>
        /// Field initializers run before any constructor body, so all stores already exist when the
        /// typed constructors call the RasterDataType setter on them.
        /// </summary>
        private RasterDataTypes _rasterDataType = RasterDataTypes.Double;

        private RasterValues<bool> _zValuesBoolean = new RasterValues<bool>(RasterDataTypes.Boolean, Convert.ToDouble(false));
        private RasterValues<byte> _zValuesByte = new RasterValues<byte>(RasterDataTypes.Byte, Convert.ToDouble(Byte.MaxValue));
        private RasterValues<sbyte> _zValuesSByte = new RasterValues<sbyte>(RasterDataTypes.SByte, Convert.ToDouble(SByte.MaxValue));
        /// <summary>
        /// The Char slot is a RasterValues&lt;sbyte&gt; built with RasterDataTypes.SByte, the same
        /// element type as the SByte slot. It is nevertheless a separate object, picked only when
        /// RasterDataType is Char.
        /// </summary>
        private RasterValues<sbyte> _zValuesChar = new RasterValues<sbyte>(RasterDataTypes.SByte, Convert.ToDouble(SByte.MaxValue));
        private RasterValues<Int16> _zValuesInt16 = new RasterValues<Int16>(RasterDataTypes.Int16, Convert.ToDouble(Int16.MaxValue));
        private RasterValues<UInt16> _zValuesUInt16 = new RasterValues<UInt16>(RasterDataTypes.UInt16, Convert.ToDouble(UInt16.MaxValue));
        private RasterValues<Int32> _zValuesInt32 = new RasterValues<Int32>(RasterDataTypes.Int32, Convert.ToDouble(Int32.MaxValue));
        private RasterValues<UInt32> _zValuesUInt32 = new RasterValues<UInt32>(RasterDataTypes.UInt32, Convert.ToDouble(UInt32.MaxValue));
        private RasterValues<Int64> _zValuesInt64 = new RasterValues<Int64>(RasterDataTypes.Int64, Convert.ToDouble(Int64.MaxValue));
        private RasterValues<UInt64> _zValuesUInt64 = new RasterValues<UInt64>(RasterDataTypes.UInt64, Convert.ToDouble(UInt64.MaxValue));
        private RasterValues<float> _zValuesSingle = new RasterValues<float>(RasterDataTypes.Single, Convert.ToDouble(Single.MaxValue));
        private RasterValues<double> _zValuesDouble = new RasterValues<double>(RasterDataTypes.Double, Convert.ToDouble(Double.MaxValue));
        private RasterValues<decimal> _zValuesDecimal = new RasterValues<decimal>(RasterDataTypes.Decimal, Convert.ToDouble(Decimal.MaxValue));
        private RasterValues<Int32> _zValuesARGBByte = new RasterValues<Int32>(RasterDataTypes.ARGBByte, Convert.ToDouble(Int32.MaxValue));

        /// <summary>
        /// Cache behind ZStatistics; null means it must be rebuilt. SetGrid, SetGridCellValue,
        /// ClearZStatistics and the private store setters reset it to null.
        /// </summary>
        private DataStatistics _zStatistics;

        /// <summary>
        /// String-to-double lookup exposed through DataIndex; this class only stores it and never
        /// reads it.
        /// </summary>
        private Dictionary<string, double> _dataIndex = new Dictionary<string, double>();
        private string _dataUnits = string.Empty;

        /// <summary>
        /// Leaves RasterDataType at its field default, Double, without going through the setter.
        /// </summary>
        public RasterStore() {
        }

        /// <summary>
        /// Goes through the RasterDataType setter, so ClearGrid is called once on every store
        /// except the chosen one.
        /// </summary>
        public RasterStore(RasterDataTypes rasterDataType) {
            this.RasterDataType = rasterDataType;
        }

        /// <summary>
        /// Same as the one-argument form, then stores the name as given, including null.
        /// </summary>
        public RasterStore(RasterDataTypes rasterDataType, string name) {
            this.RasterDataType = rasterDataType;
            this.RasterName = name;
        }

        /// <summary>
        /// RasterName, Description and Comments are plain pass-through properties that start as
        /// empty strings.
        /// </summary>
        public string RasterName {
            get { return this._rasterName; }
            set { this._rasterName = value; }
        }

        public string Description {
            get { return this._description; }
            set { this._description = value; }
        }

        public string Comments {
            get { return this._comments; }
            set { this._comments = value; }
        }

        public int UTMZone {
            get { return this._uTMZone; }
            set { this._uTMZone = value; }
        }

        public string UTMNS {
            get { return this._uTMNS; }
            set { this._uTMNS = value; }
        }

        public DateTime ActivityPeriodStart {
            get { return this._activityPeriodStart; }
            set { this._activityPeriodStart = value; }
        }

        public DateTime ActivityPeriodEnd {
            get { return this._activityPeriodEnd; }
            set { this._activityPeriodEnd = value; }
        }

        /// <summary>
        /// Envelope is independent of the grid; neither SetGrid nor a type switch changes it, so it
        /// must be kept in step with the data by the caller.
        /// </summary>
        public Rect Envelope {
            get { return this._envelope; }
            set { this._envelope = value; }
        }

        public List<DiscreteColorTableEntry> ColorTableList {
            get { return this._colorTableList; }
            set { this._colorTableList = value; }
        }

        /// <summary>
        /// Starts with three 256-entry arrays from ContinuousColorTables' default constructor;
        /// replacing it swaps the whole object.
        /// </summary>
        public ContinuousColorTables ContinuousColorTable {
            get { return _continuousColorTable; }
            set { _continuousColorTable = value; }
        }

        /// <summary>
        /// Selects which of the fourteen stores every grid member uses.
        /// </summary>
        public RasterDataTypes RasterDataType {
            get { return this._rasterDataType; }
            // Stores the new type first, then calls ClearGrid on every store whose type differs.
            // No data is converted or copied between stores, so after a switch the new store has
            // to be filled with SetGrid. Setting the current type again leaves its grid alone.
            // This setter does not touch _zStatistics.
            set {
                this._rasterDataType = value;
                if (this._rasterDataType != RasterDataTypes.Boolean) { this._zValuesBoolean.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.Byte) { this._zValuesByte.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.SByte) { this._zValuesSByte.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.Char) { this._zValuesChar.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.Decimal) { this._zValuesDecimal.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.Double) { this._zValuesDouble.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.Single) { this._zValuesSingle.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.Int16) { this._zValuesInt16.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.UInt16) { this._zValuesUInt16.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.Int32) { this._zValuesInt32.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.UInt32) { this._zValuesUInt32.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.Int64) { this._zValuesInt64.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.UInt64) { this._zValuesUInt64.ClearGrid(); }
                if (this._rasterDataType != RasterDataTypes.ARGBByte) { this._zValuesARGBByte.ClearGrid(); }
            }
        }

        /// <summary>
        /// Envelope width divided by the live store's column count, rounded to 6 decimal places: a
        /// width of 1000 over 3 columns gives 333.333333. Double division means zero columns yields
        /// infinity or NaN rather than an exception.
        /// </summary>
        public double CellWidth {
            get { return Math.Round(Envelope.Width / GridSize.ColumnCount, 6); }
        }

        /// <summary>
        /// Same rule on the vertical axis: a height of 500 over 4 rows gives exactly 125.
        /// </summary>
        public double CellHeight {
            get { return Math.Round(Envelope.Height / GridSize.RowCount, 6); }
        }

        /// <summary>
        /// Size of the live store, read by CellWidth, CellHeight, ColumnCount, RowCount and
        /// ZStatistics. It goes through the private ZValues properties, which return the same
        /// objects the other switches reach through the fields.
        /// </summary>
        private GridDimensions GridSize {
            get {

                GridDimensions gridSize;
                switch (RasterDataType) {
                    case RasterDataTypes.Boolean: {
                            gridSize = this.ZValuesBoolean.GridSize;
                            break;
                        }
                    case RasterDataTypes.Byte: {
                            gridSize = this.ZValuesByte.GridSize;
                            break;
                        }
                    case RasterDataTypes.SByte: {
                            gridSize = this.ZValuesSByte.GridSize;
                            break;
                        }
                    // Char maps to its own store, not to the SByte one, even though both hold
                    // sbyte elements.
                    case RasterDataTypes.Char: {
                            gridSize = this.ZValuesChar.GridSize;
                            break;
                        }
                    case RasterDataTypes.Decimal: {
                            gridSize = this.ZValuesDecimal.GridSize;
                            break;
                        }
                    case RasterDataTypes.Double: {
                            gridSize = this.ZValuesDouble.GridSize;
                            break;
                        }
                    case RasterDataTypes.Single: {
                            gridSize = this.ZValuesSingle.GridSize;
                            break;
                        }
                    case RasterDataTypes.Int16: {
                            gridSize = this.ZValuesInt16.GridSize;
                            break;
                        }
                    case RasterDataTypes.UInt16: {
                            gridSize = this.ZValuesUInt16.GridSize;
                            break;
                        }
                    case RasterDataTypes.Int32: {
                            gridSize = this.ZValuesInt32.GridSize;
                            break;
                        }
                    case RasterDataTypes.UInt32: {
                            gridSize = this.ZValuesUInt32.GridSize;
                            break;
                        }
                    case RasterDataTypes.Int64: {
                            gridSize = this.ZValuesInt64.GridSize;
                            break;
                        }
                    case RasterDataTypes.UInt64: {
                            gridSize = this.ZValuesUInt64.GridSize;
                            break;
                        }
                    case RasterDataTypes.ARGBByte: {
                            gridSize = this.ZValuesARGBByte.GridSize;
                            break;
                        }
                    // Reached only for a RasterDataType value with no case above. Every switch in
                    // this class ends with the same plain Exception.
                    default:
                        throw new Exception("Crap. can't figure out what the GridDimensions for " + this.RasterDataType.ToString() + " are");
                }
                return gridSize;

            }
        }

        /// <summary>
        /// The no-data marker of the live store, as a double. Each store keeps its own, so a value
        /// set under one RasterDataType is not what is read back after switching to another.
        /// </summary>
        public double NullValue {
            get {
                // Placeholder only; every case overwrites it and the default throws.
                double nullValue = double.MaxValue;
                switch (RasterDataType) {
                    case RasterDataTypes.Boolean: {
                            nullValue = this._zValuesBoolean.NullValue;
                            break;
                        }
                    case RasterDataTypes.Byte: {
                            nullValue = this._zValuesByte.NullValue;
                            break;
                        }
                    case RasterDataTypes.SByte: {
                            nullValue = this._zValuesSByte.NullValue;
                            break;
                        }
                    case RasterDataTypes.Char: {
                            nullValue = this._zValuesChar.NullValue;
                            break;
                        }
                    case RasterDataTypes.Decimal: {
                            nullValue = this._zValuesDecimal.NullValue;
                            break;
                        }
                    case RasterDataTypes.Double: {
                            nullValue = this._zValuesDouble.NullValue;
                            break;
                        }
                    case RasterDataTypes.Single: {
                            nullValue = this._zValuesSingle.NullValue;
                            break;
                        }
                    case RasterDataTypes.Int16: {
                            nullValue = this._zValuesInt16.NullValue;
                            break;
                        }
                    case RasterDataTypes.UInt16: {
                            nullValue = this._zValuesUInt16.NullValue;
                            break;
                        }
                    case RasterDataTypes.Int32: {
                            nullValue = this._zValuesInt32.NullValue;
                            break;
                        }
                    case RasterDataTypes.UInt32: {
                            nullValue = this._zValuesUInt32.NullValue;
                            break;
                        }
                    case RasterDataTypes.Int64: {
                            nullValue = this._zValuesInt64.NullValue;
                            break;
                        }
                    case RasterDataTypes.UInt64: {
                            nullValue = this._zValuesUInt64.NullValue;
                            break;
                        }
                    case RasterDataTypes.ARGBByte: {
                            nullValue = this._zValuesARGBByte.NullValue;
                            break;
                        }
                    default:
                        throw new Exception("Crap. can't figure out what the GridDimensions for " + this.RasterDataType.ToString() + " are");
                }
                return nullValue;
            }
            // Writes only to the live store. It does not reset _zStatistics, so statistics that
            // were already read still reflect the old null value until ClearZStatistics runs.
            set {
                switch (RasterDataType) {
                    case RasterDataTypes.Boolean: {
                            this._zValuesBoolean.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.Byte: {
                            this._zValuesByte.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.SByte: {
                            this._zValuesSByte.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.Char: {
                            this._zValuesChar.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.Decimal: {
                            this._zValuesDecimal.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.Double: {
                            this._zValuesDouble.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.Single: {
                            this._zValuesSingle.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.Int16: {
                            this._zValuesInt16.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.UInt16: {
                            this._zValuesUInt16.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.Int32: {
                            this._zValuesInt32.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.UInt32: {
                            this._zValuesUInt32.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.Int64: {
                            this._zValuesInt64.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.UInt64: {
                            this._zValuesUInt64.NullValue = value;
                            break;
                        }
                    case RasterDataTypes.ARGBByte: {
                            this._zValuesARGBByte.NullValue = value;
                            break;
                        }
                    default:
                        throw new Exception("Crap. can't figure out what the GridDimensions for " + this.RasterDataType.ToString() + " are");
                }
            }
        }

        /// <summary>
        /// The first read after a reset scans every cell of the live grid once; later reads return
        /// the same cached object, so its figures describe the grid as it was at that scan.
        /// </summary>
        public DataStatistics ZStatistics {
            get {
                if (this._zStatistics == null) {
                    this._zStatistics = new DataStatistics();
                    // Read once before the loop; a cell is treated as null only when it equals
                    // this value exactly under double.CompareTo.
                    double nullValue = this.NullValue;
                    double[,] grid = this.GetGrid();
                    int columnCount = this.GridSize.ColumnCount;
                    int rowCount = this.GridSize.RowCount;
                    // If the grid is empty or every cell is null, Count stays 0 and Minimum and
                    // Maximum keep whatever DataStatistics starts with.
                    for (int column = 0; column < columnCount; column++) {
                        for (int row = 0; row < rowCount; row++) {
                            // double.CompareTo treats NaN as equal to NaN, so with a NaN null
                            // value the NaN cells are counted as nulls, which an == test would not
                            // do.
                            if (grid[column, row].CompareTo(nullValue) != 0) {
                                double val = Convert.ToDouble(grid[column, row]);
                                // The first non-null cell seeds both bounds; after that a value
                                // can exceed Maximum or undercut Minimum but not both, so the
                                // else-if chain misses nothing. Example: cells 2, null, 5 give
                                // Minimum 2, Maximum 5, Count 2, Sum 7, SumOfSquares 4 + 25 = 29,
                                // NullCount 1.
                                if (this._zStatistics.Count == 0) {
                                    this._zStatistics.Maximum = val;
                                    this._zStatistics.Minimum = val;
                                } else if (val > this._zStatistics.Maximum) {
                                    this._zStatistics.Maximum = val;
                                } else if (val < this._zStatistics.Minimum) {
                                    this._zStatistics.Minimum = val;
                                }
                                this._zStatistics.Count += 1;
                                this._zStatistics.Sum += val;
                                this._zStatistics.SumOfSquares += Math.Pow(val, 2);
                            } else {
                                this._zStatistics.NullCount += 1;
                            }
                        }
                    }
                }
                return this._zStatistics;
            }
        }

        /// <summary>
        /// Private accessors for the stores. Each setter replaces the store and drops the cached
        /// statistics; in this file only the getters are used, by GridSize.
        /// </summary>
        private RasterValues<bool> ZValuesBoolean {
            get { return this._zValuesBoolean; }
            set {
                this._zValuesBoolean = value;
                this._zStatistics = null;
            }
        }
        private RasterValues<byte> ZValuesByte {
            get { return this._zValuesByte; }
            set {
                this._zValuesByte = value;
                this._zStatistics = null;
            }
        }

        private RasterValues<sbyte> ZValuesSByte {
            get { return this._zValuesSByte; }
            set {
                this._zValuesSByte = value;
                this._zStatistics = null;
            }
        }

        private RasterValues<sbyte> ZValuesChar {
            get { return this._zValuesChar; }
            set {
                this._zValuesChar = value;
                this._zStatistics = null;
            }
        }
        private RasterValues<Int16> ZValuesInt16 {
            get { return this._zValuesInt16; }
            set {
                this._zValuesInt16 = value;
                this._zStatistics = null;
            }
        }
        private RasterValues<UInt16> ZValuesUInt16 {
            get { return this._zValuesUInt16; }
            set {
                this._zValuesUInt16 = value;
                this._zStatistics = null;
            }
        }
        private RasterValues<Int32> ZValuesInt32 {
            get { return this._zValuesInt32; }
            set {
                this._zValuesInt32 = value;
                this._zStatistics = null;
            }
        }
        private RasterValues<UInt32> ZValuesUInt32 {
            get { return this._zValuesUInt32; }
            set {
                this._zValuesUInt32 = value;
                this._zStatistics = null;
            }
        }
        private RasterValues<Int64> ZValuesInt64 {
            get { return this._zValuesInt64; }
            set {
                this._zValuesInt64 = value;
                this._zStatistics = null;
            }
        }
        private RasterValues<UInt64> ZValuesUInt64 {
            get { return this._zValuesUInt64; }
            set {
                this._zValuesUInt64 = value;
                this._zStatistics = null;
            }
        }
        private RasterValues<float> ZValuesSingle {
            get { return this._zValuesSingle; }
            set {
                this._zValuesSingle = value;
                this._zStatistics = null;
            }
        }
        private RasterValues<double> ZValuesDouble {
            get { return this._zValuesDouble; }
            set {
                this._zValuesDouble = value;
                this._zStatistics = null;
            }
        }

        private RasterValues<decimal> ZValuesDecimal {
            get { return this._zValuesDecimal; }
            set {
                this._zValuesDecimal = value;
                this._zStatistics = null;
            }
        }

        private RasterValues<Int32> ZValuesARGBByte {
            get { return this._zValuesARGBByte; }
            set {
                this._zValuesARGBByte = value;
                this._zStatistics = null;
            }
        }

        /// <summary>
        /// Drops the cache so the next ZStatistics read rescans the grid; SetGrid and
        /// SetGridCellValue call this themselves.
        /// </summary>
        public void ClearZStatistics() {
            this._zStatistics = null;
        }

        /// <summary>
        /// Passes the [column, row] double matrix to the live store only. How each store narrows
        /// doubles to its element type is up to RasterValues, and the other stores and the envelope
        /// are left untouched.
        /// </summary>
        public void SetGrid(double[,] grid) {
            switch (RasterDataType) {
                case RasterDataTypes.Boolean: {
                        this._zValuesBoolean.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.Byte: {
                        this._zValuesByte.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.SByte: {
                        this._zValuesSByte.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.Char: {
                        this._zValuesChar.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.Decimal: {
                        this._zValuesDecimal.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.Double: {
                        this._zValuesDouble.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.Single: {
                        this._zValuesSingle.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.Int16: {
                        this._zValuesInt16.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.UInt16: {
                        this._zValuesUInt16.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.Int32: {
                        this._zValuesInt32.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.UInt32: {
                        this._zValuesUInt32.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.Int64: {
                        this._zValuesInt64.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.UInt64: {
                        this._zValuesUInt64.SetGrid(grid);
                        break;
                    }
                case RasterDataTypes.ARGBByte: {
                        this._zValuesARGBByte.SetGrid(grid);
                        break;
                    }
                default:
                    throw new Exception("Crap. can't figure out what the SetGrid for " + this.RasterDataType.ToString() + " are");
            }
            // Runs only if the store accepted the grid; if the store's SetGrid throws, the
            // previous cached statistics stay in place.
            ClearZStatistics();
        }

        /// <summary>
        /// Changes one cell by fetching the live store's whole grid as a double matrix, writing val
        /// at [column, row], and handing the whole matrix back to the store. Each call therefore
        /// makes a full GetGrid and SetGrid pair. Many edits done on one GetGrid result and written
        /// back with a single SetGrid need only one pair.
        /// </summary>
        public void SetGridCellValue(int column, int row, double val) {
            double[,] tmpMat;
            switch (RasterDataType) {
                case RasterDataTypes.Boolean: {
                        tmpMat = this._zValuesBoolean.GetGrid();
                        // An out-of-range column or row throws IndexOutOfRangeException here,
                        // before the store is written or the statistics are cleared.
                        tmpMat[column, row] = val;
                        _zValuesBoolean.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.Byte: {
                        tmpMat = this._zValuesByte.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesByte.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.SByte: {
                        tmpMat = this._zValuesSByte.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesSByte.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.Char: {
                        tmpMat = this._zValuesChar.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesChar.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.Decimal: {
                        tmpMat = this._zValuesDecimal.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesDecimal.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.Double: {
                        tmpMat = this._zValuesDouble.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesDouble.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.Single: {
                        tmpMat = this._zValuesSingle.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesSingle.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.Int16: {
                        tmpMat = this._zValuesInt16.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesInt16.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.UInt16: {
                        tmpMat = this._zValuesUInt16.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesUInt16.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.Int32: {
                        tmpMat = this._zValuesInt32.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesInt32.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.UInt32: {
                        tmpMat = this._zValuesUInt32.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesUInt32.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.Int64: {
                        tmpMat = this._zValuesInt64.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesInt64.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.UInt64: {
                        tmpMat = this._zValuesUInt64.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesUInt64.SetGrid(tmpMat);
                        break;
                    }
                case RasterDataTypes.ARGBByte: {
                        tmpMat = this._zValuesARGBByte.GetGrid();
                        tmpMat[column, row] = val;
                        _zValuesARGBByte.SetGrid(tmpMat);
                        break;
                    }
                default:
                    throw new Exception("Crap. can't figure out what the SetGridCellValue for " + this.RasterDataType.ToString() + " are");
            }
            // Done once after the switch rather than in each case, so every type path drops the
            // cache.
            ClearZStatistics();
        }

        /// <summary>
        /// Returns the live store's values as a double matrix indexed [column, row]; ZStatistics
        /// and SetGridCellValue both build on this.
        /// </summary>
        public double[,] GetGrid() {
            // Null is only a starting value; every case assigns it and the default throws.
            double[,] matrix = null;
            switch (RasterDataType) {
                case RasterDataTypes.Boolean: {
                        matrix = this._zValuesBoolean.GetGrid();
                        break;
                    }
                case RasterDataTypes.Byte: {
                        matrix = this._zValuesByte.GetGrid();
                        break;
                    }
                case RasterDataTypes.SByte: {
                        matrix = this._zValuesSByte.GetGrid();
                        break;
                    }
                case RasterDataTypes.Char: {
                        matrix = this._zValuesChar.GetGrid();
                        break;
                    }
                case RasterDataTypes.Decimal: {
                        matrix = this._zValuesDecimal.GetGrid();
                        break;
                    }
                case RasterDataTypes.Double: {
                        matrix = this._zValuesDouble.GetGrid();
                        break;
                    }
                case RasterDataTypes.Single: {
                        matrix = this._zValuesSingle.GetGrid();
                        break;
                    }
                case RasterDataTypes.Int16: {
                        matrix = this._zValuesInt16.GetGrid();
                        break;
                    }
                case RasterDataTypes.UInt16: {
                        matrix = this._zValuesUInt16.GetGrid();
                        break;
                    }
                case RasterDataTypes.Int32: {

                        matrix = this._zValuesInt32.GetGrid();
                        break;
                    }
                case RasterDataTypes.UInt32: {
                        matrix = this._zValuesUInt32.GetGrid();
                        break;
                    }
                case RasterDataTypes.Int64: {
                        matrix = this._zValuesInt64.GetGrid();
                        break;
                    }
                case RasterDataTypes.UInt64: {
                        matrix = this._zValuesUInt64.GetGrid();
                        break;
                    }
                case RasterDataTypes.ARGBByte: {
                        matrix = this._zValuesARGBByte.GetGrid();
                        break;
                    }
                default:
                    throw new Exception("Crap. can't figure out what the SetGrid for " + this.RasterDataType.ToString() + " are");
            }
            return matrix;
        }

        /// <summary>
        /// Reads one cell straight from the live store rather than building a matrix in this class.
        /// The NaN start value is always replaced or followed by a throw.
        /// </summary>
        public double GetGridCellValue(int column, int row) {
            double matrix = double.NaN;
            switch (RasterDataType) {
                case RasterDataTypes.Boolean: {
                        matrix = this._zValuesBoolean.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.Byte: {
                        matrix = this._zValuesByte.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.SByte: {
                        matrix = this._zValuesSByte.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.Char: {
                        matrix = this._zValuesChar.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.Decimal: {
                        matrix = this._zValuesDecimal.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.Double: {
                        matrix = this._zValuesDouble.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.Single: {
                        matrix = this._zValuesSingle.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.Int16: {
                        matrix = this._zValuesInt16.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.UInt16: {
                        matrix = this._zValuesUInt16.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.Int32: {
                        matrix = this._zValuesInt32.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.UInt32: {
                        matrix = this._zValuesUInt32.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.Int64: {
                        matrix = this._zValuesInt64.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.UInt64: {
                        matrix = this._zValuesUInt64.GetGridCellValue(column, row);
                        break;
                    }
                case RasterDataTypes.ARGBByte: {
                        matrix = this._zValuesARGBByte.GetGridCellValue(column, row);
                        break;
                    }
                default:
                    throw new Exception("Crap. can't figure out what the SetGrid for " + this.RasterDataType.ToString() + " are");
            }
            return matrix;
        }

        /// <summary>
        /// Both counts come from the live store's GridSize, so they can change when RasterDataType
        /// switches to a store with a different size.
        /// </summary>
        public int ColumnCount {
            get { return GridSize.ColumnCount; }
        }

        public int RowCount {
            get { return GridSize.RowCount; }
        }

        /// <summary>
        /// Replaceable as a whole; the setter stores whatever reference it is given, null included.
        /// </summary>
        public Dictionary<string, double> DataIndex {
            get { return _dataIndex; }
            set { _dataIndex = value; }
        }

        public string DataUnits {
            get { return _dataUnits; }
            set { _dataUnits = value; }
        }
    }

    /// <summary>
    /// One band of a discrete colour table: a Minimum–Maximum range plus red, green, blue and
    /// opacity as ints. Nothing keeps Minimum at or below Maximum or the colour parts within any
    /// range.
    /// </summary>
    [Serializable]
    public class DiscreteColorTableEntry {

        public DiscreteColorTableEntry() {
        }

        public DiscreteColorTableEntry(double minimum, double maximum, int red, int green, int blue, int opacity) {
            this.Minimum = minimum;
            this.Maximum = maximum;
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
            this.Opacity = opacity;
        }

        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public int Opacity { get; set; }
    }

    /// <summary>
    /// Three parallel per-channel tables, each 256 entries long when built by the default
    /// constructor.
    /// </summary>
    [Serializable]
    public class ContinuousColorTables {
        private int[] _colorTableRed = new int[256];
        private int[] _colorTableGreen = new int[256];
        private int[] _colorTableBlue = new int[256];

        public ContinuousColorTables() {
        }

        /// <summary>
        /// Keeps the caller's array references rather than copies, so later changes to those arrays
        /// show through here; their lengths are not checked.
        /// </summary>
        public ContinuousColorTables(int[] red, int[] green, int[] blue) {
            this.ColorTableRed = red;
            this.ColorTableGreen = green;
            this.ColorTableBlue = blue;
        }

        public int[] ColorTableRed {
            get { return this._colorTableRed; }
            set { this._colorTableRed = value; }
        }

        public int[] ColorTableGreen {
            get { return this._colorTableGreen; }
            set { this._colorTableGreen = value; }
        }

        public int[] ColorTableBlue {
            get { return this._colorTableBlue; }
            set { this._colorTableBlue = value; }
        }
    }
}
