/*
 * Holds a georeferenced grid of doubles with its UTM zone and hemisphere, cell size, origin at the
 * smallest X and Y, and null marker, and builds such layers from rasters and boundary polygons.
 * For XML the array is skipped and the cells travel as text through GridString, whose setter
 * rebuilds the array. Statistics are computed on first request and cached until Grid is assigned
 * again. The helper class converts to and from RasterStore, and creates grids sized to a polygon's
 * bounds whose inside cells get one default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using CommonLib.HelperCode;
using Shapes2DHelper;
using TwoDTree.Double;

namespace MapLib
{
    [Serializable]
    public class SerializableGridLayer
    {
        /// <summary>
        /// Unset layers default to zone -1, hemisphere "S", pixel size NaN, origin (0,0) and null
        /// value double.MaxValue.
        /// </summary>
        public int UtmZone
        {
            get { return _utmZone; }
            set { _utmZone = value; }
        }
        private int _utmZone = -1;

        public string UtmNS
        {
            get { return _utmNS; }
            set { _utmNS = value; }
        }
        private string _utmNS = "S";
        
        public double PixelSize
        {
            get { return _pixelSize; }
            set { _pixelSize = value; }
        }
        /// <summary>
        /// NaN stays until a pixel size is assigned, so Envelope and other size arithmetic give NaN
        /// on a layer that never got one.
        /// </summary>
        private double _pixelSize = double.NaN;
        
        public Point Origin 
        {
            get { return _origin; }
            set { _origin = value; }
        }
        private Point _origin =new Point(0.0, 0.0);

        public double NullValue
        {
            get { return _nulValue; }
            set { _nulValue = value; }
        }
        private double _nulValue = double.MaxValue;

        [XmlIgnore]
        public double[,] Grid
        {
            get { return _grid; }
            set
            {
                // Only assigning Grid clears the cached statistics; writing into cells of the
                // existing array leaves the earlier Stats in place.
                _grid = value;
                _stats = null;
            }
        }
        private double[,] _grid;

        public string GridString
        {
            get {
                // Values are separated by spaces and rows by newlines, with NullValue handed to
                // the helper in both directions.
                return GridHelpers.SerializeGridToString(Grid, " ", "\n", NullValue);
            }
            set {
                Grid = GridHelpers.DeserializeGridFromString(value, " ", "\n", NullValue);
            }
        }

        [XmlIgnore]
        public TwoDTree.Double.TwoDTree<double> EdgesKdTree { get; set; }

        [XmlIgnore]
        public Rect Envelope 
        {
            get {
                // Dimension 0 is the X count and dimension 1 the Y count. Example: origin (10,20),
                // a 4x3 grid and pixel size 2 give Rect(10, 20, 8, 6).
                return new Rect(Origin, new Size(Grid.GetLength(0) * PixelSize, Grid.GetLength(1) * PixelSize));
            }
        }

        [XmlIgnore]
        public DataStatistics Stats 
        {
            get
            {
                if (_stats == null)
                    _stats = GridHelpers.GetStatisticsFromGrid(Grid, NullValue);
                return _stats;
            }
        }
        private DataStatistics _stats;
    }

    public class SerializableGridLayerHelpers
    {
        /// <summary>
        /// This function converts the SerializableGridLayer into a RasterStore object.
        /// The size and position are honored.
        /// </summary>
        /// <param name="serializableGridLayer"></param>
        /// <returns></returns>
        public static RasterStore SerializableGridLayerToRasterStore(SerializableGridLayer serializableGridLayer)
        {
            // The store is a Double raster with the thermal color table, and its envelope is
            // derived exactly as SerializableGridLayer.Envelope is.
            RasterStore rasterStore = new RasterStore(RasterDataTypes.Double, "Serialized Grid");
            rasterStore.NullValue = serializableGridLayer.NullValue;
            rasterStore.UTMNS = serializableGridLayer.UtmNS;
            rasterStore.UTMZone = serializableGridLayer.UtmZone;
            rasterStore.Envelope = new Rect(serializableGridLayer.Origin.X, serializableGridLayer.Origin.Y, serializableGridLayer.PixelSize * serializableGridLayer.Grid.GetLength(0), serializableGridLayer.PixelSize * serializableGridLayer.Grid.GetLength(1));
            rasterStore.ContinuousColorTable = ColorTablesLib.DefaultThermalContinuousColorTable();
            rasterStore.SetGrid(serializableGridLayer.Grid);
            return rasterStore;
        }

        /// <summary>
        /// This function converts a RasterStore object into a SerializableGridLayer.
        /// The raster store must have its grid created.  All UTM data is also included.
        /// </summary>
        /// <param name="rasterStore"></param>
        /// <returns></returns>
        public static SerializableGridLayer CreateSerializableGridLayer(RasterStore rasterStore)
        {
            // A null store gives a null layer; PixelSize comes from the cell width alone.
            SerializableGridLayer sl = null;
            if (rasterStore != null)
            {
                sl = new SerializableGridLayer
                {
                    UtmNS = rasterStore.UTMNS,
                    UtmZone = rasterStore.UTMZone,
                    NullValue = rasterStore.NullValue,
                    PixelSize = rasterStore.CellWidth,
                    Origin = new Point(rasterStore.Envelope.X, rasterStore.Envelope.Y),
                    Grid = rasterStore.GetGrid()
                };

                // When DataUnits reads FEET in any letter case, the grid is multiplied by the
                // fixed factor; DataUnits is dereferenced here, so it must not be null.
                if (rasterStore.DataUnits.ToUpperInvariant() == "FEET")
                    sl.Grid = GridHelpers.MultiplyGridByValue(sl.Grid, sl.NullValue, 0.304799999536704);

            }
            return sl;
        }

        /// <summary>
        /// This function creates a generic, empty SerializableGridLayer from the provided boundary.  
        /// </summary>
        public static SerializableGridLayer CreateEmptySerializableGridLayerFromBoundary(List<Point> boundary, double nullValue, double cellSize, 
                                                                                                int utmZone, string utmNs)
        {
            // Fewer than three points cannot enclose an area and throw; a null list throws at the
            // Count access.
            if (boundary.Count < 3)
                throw new Exception("Boundary must have at least 3 points to create a SerializableGridLayer");
            Rect rect;
            // The helper returns the grid and, through rect, the bounds it covers; rect.X and
            // rect.Y become the origin.
            double[,] start_grid = GridHelpers.InitializeGridBasedOnBoundary(boundary, out rect, nullValue, cellSize);
            
            //Create the SerializableGridLayer (empty)
            SerializableGridLayer serializableGridLayer = new SerializableGridLayer
                { Grid = start_grid, NullValue = nullValue, UtmZone = utmZone, UtmNS = utmNs,
                    Origin = new Point(rect.X, rect.Y), PixelSize = cellSize};

            return serializableGridLayer;
        }

        /// <summary>
        /// This method sets all cells inside the boundary to the same value:  defaultValue.
        /// </summary>
        public static SerializableGridLayer CreateDefaultSerializableGridLayerFromBoundary(List<Point> boundary, double nullValue, double defaultValue, 
                                                                                                double cellSize, int utmZone, string utmNs)
        {
            SerializableGridLayer serializableGridLayer = CreateEmptySerializableGridLayerFromBoundary(boundary, nullValue, cellSize, utmZone, utmNs);

            //Set up the array based on boundary locations
            // From the current boundary, create a rectangular grid.  Cycle through and assign cells which are INSIDE the boundary a default value "X".
            List<Point> insidePoints = RasterMorphs.GetPointsWithinPolygonByScanLineOblique(boundary, cellSize);

            Int32Point curLocation;
            // grids is the layer's own array, so writes land in the layer without going through
            // the Grid setter.
            double[,] grids = serializableGridLayer.Grid;
            Rect rect  = serializableGridLayer.Envelope;

            // Inside points come from a scan of the polygon at cellSize spacing; each is mapped to
            // its cell through the layer's envelope and set to defaultValue, and cells not hit
            // keep their initial values.
            foreach (Point insPt in insidePoints)
            {
                curLocation = RasterMorphs.GetGridLocation(rect, grids, insPt);
                grids[curLocation.X, curLocation.Y] = defaultValue;
            }

            return serializableGridLayer;
        }

        public static List<SerializableGridLayer> CreateDefaultSerializableGridLayersFromBoundaries(List<List<Point>> boundaries, double nullValue, double defaultValue,
                                                                                            double cellSize, int utmZone, string utmNs)
        {
            // One layer per boundary, in input order; a boundary with fewer than three points
            // throws and no list is returned.
            List<SerializableGridLayer> gridLayers = new List<SerializableGridLayer>(boundaries.Count);
            foreach (List<Point> boundary in boundaries)
                gridLayers.Add(CreateDefaultSerializableGridLayerFromBoundary(boundary, nullValue, defaultValue, cellSize, utmZone, utmNs));
            return gridLayers;
        }
    }
}
