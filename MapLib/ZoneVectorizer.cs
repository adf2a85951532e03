/*
 * Turns a raster into polygons, one per zone of cells found by ZoneClump. Each zone's cells are
 * traced in parallel into directional edges and an outer ring. The rings become polygons tagged
 * with the zone id and value, ordered by ascending area. Each polygon is then added as an inner
 * ring to the first larger polygon containing its first edge's pixel centre, and zones whose value
 * equals the raster's null value are dropped from the result and from ClumpMembers.
 */
using System;
using System.Collections.Generic;
using CommonLib.HelperCode;
using System.Windows;
using System.Diagnostics;
using System.Collections.Concurrent;
using Shapes2DHelper;

namespace MapLib
{
    public class ZoneVectorizer
    {
        public List<Shapes2DHelper.Polygon> VectorizeImmediate(RasterStore rasterStore)
        {
            Stopwatch sw = Stopwatch.StartNew();
            ZValueArray = rasterStore.GetGrid();
            // Cell size is envelope extent divided by cell count; for example, a width of 1000
            // over 200 columns gives 5.
            CellSizeX = rasterStore.Envelope.Width / rasterStore.ColumnCount;
            CellSizeY = rasterStore.Envelope.Height / rasterStore.RowCount;
            NullValue = rasterStore.NullValue;

            int columnCount = rasterStore.ColumnCount;
            int rowCount = rasterStore.RowCount;
            uint[,] zoneArray;
            // Each clump is a list of runs of consecutive row-major cell indexes, keyed by zone
            // id.
            ClumpMembers = ZoneClump.FindZonesByScanMethod(ZValueArray, out zoneArray);
            zoneArray = null;
            ClumpValues = ZoneClump.GetClumpValues(ZValueArray, ClumpMembers);

            // These are concurrent dictionaries because the parallel loop below adds to them from
            // several threads.
            DirectionalEdgeMembers = new ConcurrentDictionary<uint, List<DirectionalEdge>>();
            OuterRingMembers = new System.Collections.Concurrent.ConcurrentDictionary<uint, List<Point>>();

            AllPolygons = new List<Polygon>();
            int zoneCount = 0;
            System.Threading.Tasks.Parallel.ForEach(ClumpMembers, (item) =>
            {
                var clumpSegments = item.Value;
                HashSet<Int32Point> points = new HashSet<Int32Point>();
                foreach (var segment in clumpSegments)
                {
                    for (uint index = 0; index < segment.Length; index++)
                    {
                        // Each segment covers indexes StartIndex through StartIndex + Length - 1;
                        // each index is converted back to a column and row point.
                        uint element = segment.StartIndex + index;
                        Int32Point point = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, element);
                        points.Add(point);
                    }
                }
                var edges = ZoneVectorizeHelpers.VectorizeZone(points, columnCount, rowCount);
                DirectionalEdgeMembers.TryAdd(item.Key, edges);
                OuterRingMembers.TryAdd(item.Key, ZoneVectorizeHelpers.GetRingFromDirectionalEdges(edges));
                zoneCount++;
            });
            List<Polygon> unsortedPolygons = new List<Polygon>();
            // Pairs of (position in unsortedPolygons, NetArea truncated to int). Sorting them
            // orders polygons by ascending area, whatever the dictionary's enumeration order.
            var polyOrder = new int[OuterRingMembers.Count][];

            int index0 = 0;
            foreach (var item in OuterRingMembers)
            {
                var polygon = new Polygon(item.Value);
                polygon.Id = Convert.ToInt32(item.Key);
                polygon.Value = ClumpValues[item.Key];
                unsortedPolygons.Add(polygon);
                polyOrder[index0] = new int[] { index0, Convert.ToInt32(polygon.NetArea) };
                index0++;
            }
            Array.Sort(polyOrder, (x, y) => ((IComparable)x[1]).CompareTo(y[1]));
            for (int k = 0; k < polyOrder.Length; k++)
            {
                AllPolygons.Add(unsortedPolygons[polyOrder[k][0]]);
            }

            var multiPolygonIndexesToRemove = new List<int>();
            // Nesting runs before null zones are removed, so null zones can still become holes of
            // the polygons around them. For each polygon i, the first polygon in area order whose
            // NetArea exceeds i's GrossArea and contains i's first edge pixel centre receives i's
            // outline as an inner ring, and the break keeps it from being added twice.
            for (int i = 0; i < AllPolygons.Count; i++)
            {
                for (int j = 0; j < AllPolygons.Count; j++)
                {
                    if (AllPolygons[j].NetArea > AllPolygons[i].GrossArea)
                    {
                        var point = DirectionalEdgeMembers[(uint)AllPolygons[i].Id][0].PixelCenter;
                        if (PolygonMath.PointInPolygon(AllPolygons[j], new Point(point.X, point.Y)))
                        {
                            AllPolygons[j].AddInnerRing(new Polygon(AllPolygons[i].PolyCoords));
                            break;
                        }
                    }
                }
            }

            for (int i = 0; i < AllPolygons.Count; i++)
            {
                if (IsNull(AllPolygons[i].Value))
                {
                    multiPolygonIndexesToRemove.Add(i);
                    ClumpMembers.Remove((uint)AllPolygons[i].Id);
                }
            }
            // The indexes were collected in ascending order, so removing from the end keeps the
            // earlier indexes valid.
            for (int i = multiPolygonIndexesToRemove.Count - 1; i >= 0; i--)
            {
                AllPolygons.RemoveAt(multiPolygonIndexesToRemove[i]);
            }

            sw.Stop();
            Console.WriteLine("VectorizeImmediate: " + sw.Elapsed.TotalSeconds);

            return AllPolygons;
        }


        public delegate void VectorizationUpdatedHandler(object sender, EventArgs e);
        public event VectorizationUpdatedHandler VectorizationUpdatedEvent;

        /// <summary>
        /// Runs the whole vectorization synchronously on the calling thread, then raises
        /// VectorizationUpdatedEvent; the result is read from AllPolygons.
        /// </summary>
        public void Vectorize(RasterStore rasterStore)
        {
            VectorizeImmediate(rasterStore);
            if (VectorizationUpdatedEvent != null)
            {
                VectorizationUpdatedEvent(this, new EventArgs());
            }
        }

        public double NullValue { get; set; }

        /// <summary>
        /// CompareTo treats NaN as equal to NaN, so a NaN null marker still matches here, which ==
        /// would not do.
        /// </summary>
        private bool IsNull(double value)
        {
            return value.CompareTo(NullValue) == 0;
        }

        public double[,] ZValueArray { get; set; }
        public double[,] ZValueArrayCurrent { get; set; }
        public double CellSizeX { get; set; }
        public double CellSizeY { get; set; }
        public Dictionary<uint, List<ClumpSegment>> ClumpMembers { get; set; }
        public Dictionary<uint, double> ClumpValues { get; set; }
        public ConcurrentDictionary<uint, List<DirectionalEdge>> DirectionalEdgeMembers { get; set; }
        public ConcurrentDictionary<uint, List<Point>> OuterRingMembers { get; set; }
        public List<Polygon> AllPolygons { get; set; }

        public string Name { get; set; }
    }
}
