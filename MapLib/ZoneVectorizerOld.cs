/*
 * Turns a raster grid into polygons, one per 4-connected zone of equal-valued cells, with enclosed
 * zones attached as holes and null-valued zones dropped. VectorizeImmediate runs the pipeline in
 * order. It copies the grid and null value from the RasterStore, then labels zones with a
 * column-by-column scan and records each zone's value. Next it traces each zone's outer boundary
 * as a chain of cell edges and converts that chain into a ring of corner points. Finally it sorts
 * the rings by area so smaller rings can become holes in larger rings that contain them. Each
 * stage stores its output in the public properties, where the next stage reads it, and every run
 * rebuilds them from scratch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;

using CommonLib.HelperCode;
using Shapes2DHelper;

namespace MapLib
{
    /// <summary>
    /// Instances keep each stage's output from the latest run in their properties, and the next run
    /// overwrites it.
    /// </summary>
    public class ZoneVectorizerOld : INotifyPropertyChanged
    {
        public delegate void VectorizationUpdatedHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised by Vectorize after a run finishes; VectorizeImmediate does not raise it.
        /// </summary>
        public event VectorizationUpdatedHandler VectorizationUpdatedEvent;

        /// <summary>
        /// Returns the same list object it stores in AllPolygons. The steps depend on each other's
        /// stored results: labelling needs ZValueArray, value lookup needs ClumpMembers, tracing
        /// needs the members and the grid bounds, and hole matching needs the area-sorted list.
        /// </summary>
        public List<Polygon> VectorizeImmediate(RasterStore rasterStore)
        {
            // From here on the grid's first index is treated as X and its second as Y, including
            // in the tracer's bounds checks.
            this.ZValueArray = rasterStore.GetGrid();
            // Cell size in envelope units, for example a width of 1000 over 200 columns gives 5
            // per cell; the ring coordinates built below stay in cell-index units.
            this.CellSizeX = rasterStore.Envelope.Width / rasterStore.ColumnCount;
            this.CellSizeY = rasterStore.Envelope.Height / rasterStore.RowCount;
            this.NullValue = rasterStore.NullValue;

            // Labelling must finish before FillClumpValues, which reads the first member of every
            // zone.
            FindZonesByScanMethod();
            FillClumpValues();

            this.DirectionalEdgeMembers = new Hashtable();
            this.OuterRingMembers = new Hashtable();
            this.AllPolygons = new List<Polygon>();
            int iCountCalc = 0;
            foreach (var value in this.ClumpMembers)
            {
                // Each zone's cells go into a HashSet so the tracer's neighbour tests are set
                // lookups. Those lookups build new Int32Point values, so they find a cell only if
                // Int32Point equality compares coordinates.
                this.DirectionalEdgeMembers.Add(value.Key, VectorizeZone(new HashSet<Int32Point>(value.Value)));
                iCountCalc++;
            }

            IDictionaryEnumerator ifindRingsEnumerator;
            ifindRingsEnumerator = this.DirectionalEdgeMembers.GetEnumerator();
            while ( ifindRingsEnumerator.MoveNext() )
            {
                // Only the outer boundary is traced per zone; holes are attached later from other
                // zones' rings.
                this.OuterRingMembers.Add(ifindRingsEnumerator.Key, GetRingFromDirectionalEdges((List<DirectionalEdge>)(ifindRingsEnumerator.Value)));
            }

            //Create polygon objects from rings
            List<Polygon> tempSortedPolygons = new List<Polygon>();
            // Each row pairs a polygon's position in tempSortedPolygons with its NetArea rounded
            // to an int, so sorting the rows reorders positions without moving the polygons.
            int[][] returnIdAreaMatrix = new int[this.OuterRingMembers.Count][];
            ifindRingsEnumerator = this.OuterRingMembers.GetEnumerator();
            Polygon tempPolygon;
            int counter = 0;
            while (ifindRingsEnumerator.MoveNext())
            {
                tempPolygon = new Polygon((List<Point>)(ifindRingsEnumerator.Value));
                tempPolygon.Id = (int)(ifindRingsEnumerator.Key);
                // Id is the zone key, and keys are not contiguous because zones merged during
                // labelling lose their ids.
                tempPolygon.Value = Convert.ToDouble(this.ClumpValues[tempPolygon.Id]);
                tempSortedPolygons.Add(tempPolygon);
                returnIdAreaMatrix[counter] = new int[] { counter, Convert.ToInt32(tempPolygon.NetArea) };
                counter++;
            }

            // Ascending by rounded area. Array.Sort is not stable, so polygons with equal rounded
            // areas, including areas that differ only below the rounding, can come out in either
            // order.
            Array.Sort(returnIdAreaMatrix, delegate(int[] x, int[] y){ return x[1].CompareTo(y[1]); });

            for (int i = 0; i < returnIdAreaMatrix.Length; i++)
            {
                // AllPolygons now runs from smallest to largest area, the order the hole matching
                // relies on.
                this.AllPolygons.Add(tempSortedPolygons[returnIdAreaMatrix[i][0]]);
            }

            //Add holes where appropriate
            //Points on given ring are checked for being inside larger rings.
            //If there are points inside of a larger ring, its ring is added to
            //the larger ring as a hole.
            for (int i = 0; i < this.AllPolygons.Count; i++)
            {
                for (int j = 0; j < this.AllPolygons.Count; j++)
                {
                    // The area test rules out candidates too small to enclose polygon i before the
                    // more costly point test.
                    if (this.AllPolygons[j].NetArea > this.AllPolygons[i].GrossArea)
                    {
                        // The probe is the centre of the cell where polygon i's trace started,
                        // which belongs to zone i. Ring corners sit at half-cell offsets, so a
                        // cell centre such as (3,5) never lies on a ring edge like the one from
                        // (2.5,5.5) to (2.5,4.5), and boundary cases cannot affect the containment
                        // test.
                        Int32Point temppoint = ((List<DirectionalEdge>)this.DirectionalEdgeMembers[this.AllPolygons[i].Id])[0].PixelCenter;
                        if (PolygonMath.PointInPolygon(this.AllPolygons[j], new Point(temppoint.X, temppoint.Y)))
                        {
                            // The hole is a new Polygon built from i's coordinates. The break
                            // attaches each ring to at most one container. Because j runs from the
                            // start of the ascending list, smaller enclosing polygons are tried
                            // first, so a zone nested two deep becomes a hole only in its nearest
                            // qualifying container.
                            this.AllPolygons[j].AddInnerRing(new Polygon(this.AllPolygons[i].PolyCoords));
                            break;
                        }
                    }
                }
            }

            //Remove empty polygon space
            List<int> nulls = new List<int>();
            for (int i = 0; i < this.AllPolygons.Count; i++)
            {
                // Null zones stay in the list through the hole step, so a null area surrounded by
                // a zone still becomes a hole in that zone before the null polygon itself is
                // dropped here.
                if (IsNull(this.AllPolygons[i].Value))
                {
                    nulls.Add(i);
                    // Only ClumpMembers is pruned; ClumpValues, DirectionalEdgeMembers and
                    // OuterRingMembers keep their entries for null zones.
                    this.ClumpMembers.Remove(this.AllPolygons[i].Id);
                }
            }

            // Removing from the highest index down keeps the indices still waiting in the list
            // valid.
            for (int i = nulls.Count - 1; i >= 0; i--)
            {
                this.AllPolygons.RemoveAt(nulls[i]);
            }
            return this.AllPolygons;
            
        }

        /// <summary>
        /// Runs the same pipeline, leaves the result in AllPolygons instead of returning it, and
        /// then notifies VectorizationUpdatedEvent subscribers.
        /// </summary>
        public void Vectorize(RasterStore rasterStore)
        {
            this.VectorizeImmediate(rasterStore);
            
            //Register Changes
            if (this.VectorizationUpdatedEvent != null)
                this.VectorizationUpdatedEvent(this, new EventArgs());

        }

        public double NullValue { get; set; }

        private bool IsNull(double value)
        {
            // double.CompareTo treats NaN as equal to NaN, so a NaN NullValue still matches NaN
            // cells, which the == operator would not.
            return (value.CompareTo(this.NullValue) == 0);
        }


        public double[,] ZValueArray { get; set; }
        public double[,] ZValueArrayCurrent { get; set; }
        public double CellSizeX { get; set; }
        public double CellSizeY { get; set; }
        /// <summary>
        /// Zone id to member cells. Ids come from a running counter, and merges leave gaps in them.
        /// </summary>
        public Dictionary<int, List<Int32Point>> ClumpMembers { get; set; }
        public Dictionary<int,double> ClumpValues { get; set; }
        /// <summary>
        /// Untyped Hashtables keyed by zone id, holding List&lt;DirectionalEdge&gt; and
        /// List&lt;Point&gt; values, so readers must cast.
        /// </summary>
        public Hashtable DirectionalEdgeMembers { get; set; }
        public Hashtable OuterRingMembers { get; set; }
        public List<Polygon> AllPolygons { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Labels zones in one pass over the columns. Each column is split into runs of equal
        /// values, and each run either joins the zone of an equal-valued neighbour in the previous
        /// column or starts a new zone. When a run touches two different zones, they merge.
        /// </summary>
        private void FindZonesByScanMethod()
        {
            //Find groups of zone cells and assign id to each cell
            ClumpMembers = new Dictionary<int, List<Int32Point>>(); //[id, [cell1index, cell2index,...]]

            int rowCount = ZValueArray.GetLength(0);
            int colCount = ZValueArray.GetLength(1);
            // Holds the current zone id of every labelled cell; the next column reads it, and
            // merges rewrite it.
            int[,] idArray = new int[rowCount, colCount];

            Dictionary<int, List<Int32Point>> Dictionary_RunLengths = new Dictionary<int, List<Int32Point>>();
            int previousOrCurrentClumpNumber = 0;
            int idCounter = 0;


            //Follow raster to First Pass
            for (int j = 0; j < colCount; j++)
            {
                // Run keys restart at 0 in every column and have meaning only within that column.
                Dictionary_RunLengths = new Dictionary<int, List<Int32Point>>(); //[id, [cell1, cell2, ...]]
                previousOrCurrentClumpNumber = 0;
                //for each cell in a row...
                for (int i = 0; i < rowCount; i++)
                {
                    // The first cell of a column always opens run 0.
                    if (i == 0)
                    {
                        Dictionary_RunLengths.Add(0, new List<Int32Point> { new Int32Point(i, j) }); //[id, [cell1index, cell2index,...]]
                    }
                    else if (this.ZValueArray[i, j].CompareTo(this.ZValueArray[i - 1, j]) == 0)
                    {
                        // A cell equal to the one before it extends the current run. For example,
                        // column values 5,5,7,5 give runs {0,1}, {2} and {3}. The last 5 starts
                        // its own run because the 7 breaks it, though it can still join the same
                        // zone through a neighbouring column.
                        Dictionary_RunLengths[previousOrCurrentClumpNumber].Add(new Int32Point(i, j));
                    }
                    else
                    {
                        previousOrCurrentClumpNumber++;
                        Dictionary_RunLengths.Add(previousOrCurrentClumpNumber, new List<Int32Point> { new Int32Point(i, j) }); // [id, [cell1index, ...]]
                    }
                }

                //if this is the first run through
                if (j == 0)
                {
                    // The first column has no neighbours to its left, so every run becomes its own
                    // zone, and the run's list object becomes that zone's member list.
                    foreach (List<Int32Point> runPoints in Dictionary_RunLengths.Values)
                    {
                        this.ClumpMembers.Add(idCounter, runPoints);
                        foreach (Int32Point point in runPoints)
                        {
                            idArray[point.X, point.Y] = idCounter;
                        }
                        idCounter++;
                    }
                }
                else
                {
                    int ThisOrPreviousClumpNumber = -1;
                    foreach (List<Int32Point> runPoints in Dictionary_RunLengths.Values)
                    {
                        ThisOrPreviousClumpNumber = -1;
                        foreach (Int32Point point in runPoints)
                        {
                            // Each cell is compared with its neighbour at Y-1 in the previous
                            // column; an equal value means the run belongs to that neighbour's
                            // zone.
                            if (this.ZValueArray[point.X, point.Y].CompareTo(this.ZValueArray[point.X, point.Y - 1]) == 0)
                            {
                                if (ThisOrPreviousClumpNumber == -1)
                                {
                                    // The first matching neighbour decides the run's zone.
                                    ThisOrPreviousClumpNumber = idArray[point.X, point.Y - 1];
                                }
                                else if (ThisOrPreviousClumpNumber != idArray[point.X, point.Y - 1])
                                {
                                    // A second, different matching zone is folded into the first,
                                    // for example zone 7 into zone 2. Because the merge rewrites
                                    // idArray, later cells of this run that touch the old zone 7
                                    // now read 2 and do not trigger another merge.
                                    ChangeOriginalClumpId(idArray[point.X, point.Y - 1], ThisOrPreviousClumpNumber, ref idArray);
                                }
                            }
                        }
                        // No matching neighbour means the run starts a new zone under the next
                        // counter id.
                        if (ThisOrPreviousClumpNumber >= 0)
                        {
                            foreach (Int32Point point in runPoints)
                            {
                                this.ClumpMembers[ThisOrPreviousClumpNumber].Add(point);
                                idArray[point.X, point.Y] = ThisOrPreviousClumpNumber;
                            }
                        }
                        else
                        {
                            this.ClumpMembers.Add(idCounter, runPoints);
                            foreach (Int32Point point in runPoints)
                            {
                                idArray[point.X, point.Y] = idCounter;
                            }
                            idCounter++;
                        }
                    }
                }
            }
        }

        private void ChangeOriginalClumpId(int oldId, int newId, ref int[,] idArray)
        {
            // Moves every cell of oldId into newId and relabels those cells in idArray, so oldId
            // disappears from ClumpMembers. newId must already be a key, or the indexer below
            // throws KeyNotFoundException.
            List<Int32Point> TempMembers = this.ClumpMembers[oldId];
            this.ClumpMembers.Remove(oldId);
            foreach (Int32Point point in TempMembers)
            {
                idArray[point.X, point.Y] = newId;
            }
            this.ClumpMembers[newId].AddRange(TempMembers);
        }

        /// <summary>
        /// One member's value stands for the whole zone, because a cell joins a zone only when its
        /// value equals that of a neighbour already in it.
        /// </summary>
        private void FillClumpValues()
        {
            this.ClumpValues = new Dictionary<int, double>();
            Int32Point firstPoint;
            foreach (KeyValuePair<int,List<Int32Point>> clump in ClumpMembers)
            {
                firstPoint = clump.Value.First();
                ClumpValues.Add(clump.Key, this.ZValueArray[firstPoint.X, firstPoint.Y]);
            }
        }

        /// <summary>
        /// Traces a zone's outer boundary. The cell with the smallest X has no zone cell to its
        /// west, so its West edge is on the outer boundary, and heading North along it keeps the
        /// zone on the right. When several cells share the smallest X, the strict comparison keeps
        /// whichever the set yields first, and any of them works.
        /// </summary>
        private List<DirectionalEdge> VectorizeZone(HashSet<Int32Point> points)
        {
            //Begin with Western edge
            Int32Point startPoint = new Int32Point(Int32.MaxValue, Int32.MaxValue);
            foreach (Int32Point point in points)
            {
                if (point.X < startPoint.X)
                {
                    startPoint = point;
                }
            }

            List<DirectionalEdge> edgeList = new List<DirectionalEdge>();

            DirectionalEdge tempEdge = new DirectionalEdge(new Int32Point(startPoint.X, startPoint.Y), Edge.West, Direction.North);
            edgeList.Add(tempEdge);

            Int32Point currentPoint = tempEdge.PixelCenter;
            Direction currentDirection = tempEdge.TravelDirection;
            Edge currentEdge = tempEdge.PixelEdge;

            // The loop ends only when the starting edge, cell and direction come round again. For
            // a single cell the trace runs West/North, North/East, East/South, South/West and then
            // returns to the start, giving four edges.
            while (true)
            {
                tempEdge = GetNextEdge(tempEdge, points);
                if ((tempEdge.PixelCenter.X == currentPoint.X) &&
                    (tempEdge.PixelCenter.Y == currentPoint.Y) &&
                    (tempEdge.PixelEdge == currentEdge) &&
                    (tempEdge.TravelDirection == currentDirection))
                    break;
                else
                    edgeList.Add(tempEdge);
            }

            return edgeList;
        }

        /// <summary>
        /// Picks the move at the end of the current edge from two cells. Front-right is the cell
        /// directly ahead of the current cell; front-left is the cell diagonally ahead on the outer
        /// side. If the cell ahead is missing, the trace turns right around the same cell. If both
        /// cells exist, it turns left onto the diagonal cell. If only the cell ahead exists, it
        /// goes straight onto that cell.
        /// </summary>
        private DirectionalEdge GetNextEdge (DirectionalEdge currentEdge, HashSet<Int32Point> points)
        {

            // Testing the cell ahead first means two cells that touch only at a corner are never
            // joined, which matches the 4-connected labelling.
            if (!FrontRightPointExists(currentEdge.PixelCenter, currentEdge.TravelDirection, points))
            {
                //Take a right
                return NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Right);
            }
            else if (FrontLeftPointExists(currentEdge.PixelCenter, currentEdge.TravelDirection, points))
            {
                //Take a left (note: this is for weird cases involving two pixels adjacent to each other on the diagonal
                return NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Left);
            }
            else
            {
                //Go straight
                return NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Straight);
            }
        }

        private bool FrontLeftPointExists(Int32Point currentPoint, Direction currentDirection, HashSet<Int32Point> points)
        {
            bool exists = false;
            switch (currentDirection)
            {
                case Direction.East:
                    // Neighbours outside the grid count as absent. X is checked against
                    // GetLength(0) and Y against GetLength(1).
                    if ((currentPoint.X < (this.ZValueArray.GetLength(0) - 1)) && (currentPoint.Y > 0))
                    {
                        if (points.Contains(new Int32Point(currentPoint.X + 1, currentPoint.Y - 1)))
                            return true;
                    }
                    break;
                case Direction.North:
                    if ((currentPoint.Y > 0) && (currentPoint.X > 0))
                    {
                        if (points.Contains(new Int32Point(currentPoint.X - 1, currentPoint.Y - 1)))
                            return true;
                    }
                    break;
                case Direction.West:
                    if ((currentPoint.X > 0) && (currentPoint.Y < (this.ZValueArray.GetLength(1) - 1)))
                    {
                        if (points.Contains(new Int32Point(currentPoint.X - 1, currentPoint.Y + 1)))
                            return true;
                    }
                    break;
                case Direction.South:
                    if ((currentPoint.Y < (this.ZValueArray.GetLength(1) - 1)) && (currentPoint.X < (this.ZValueArray.GetLength(0) - 1)))
                    {
                        if (points.Contains(new Int32Point(currentPoint.X + 1, currentPoint.Y + 1)))
                            return true;
                    }
                    break;
            }
            return exists;
        }

        private bool FrontRightPointExists(Int32Point currentPoint, Direction currentDirection, HashSet<Int32Point> points)
        {
            bool exists = false;
            switch (currentDirection)
            {
                case Direction.East:
                    if (currentPoint.X < (this.ZValueArray.GetLength(0) - 1))
                    {
                        if (points.Contains(new Int32Point(currentPoint.X + 1, currentPoint.Y)))
                            return true;
                    }
                    break;
                case Direction.North:
                    if (currentPoint.Y > 0)
                    {
                        if (points.Contains(new Int32Point(currentPoint.X, currentPoint.Y - 1)))
                            return true;
                    }
                    break;
                case Direction.West:
                    if (currentPoint.X > 0)
                    {
                        if (points.Contains(new Int32Point(currentPoint.X - 1, currentPoint.Y)))
                            return true;
                    }
                    break;
                case Direction.South:
                    if (currentPoint.Y < (this.ZValueArray.GetLength(1) - 1))
                    {
                        if (points.Contains(new Int32Point(currentPoint.X, currentPoint.Y + 1)))
                            return true;
                    }
                    break;
            }
            return exists;
        }

        /// <summary>
        /// All three lookups use the same turn, which keeps each edge paired with its travel
        /// direction: West with North, North with East, East with South, and South with West.
        /// </summary>
        private DirectionalEdge NextDirectionalEdge(Int32Point currentPoint, Edge currentEdge, Direction currentDirection, TurnDirection turnDirection)
        {
            return new DirectionalEdge (NextPoint(currentPoint,currentDirection,turnDirection),
                                        NextEdge(currentEdge,currentDirection,turnDirection),
                                        NextDirection(currentDirection,turnDirection));
        }

        /// <summary>
        /// A right turn keeps the same cell, going straight moves one cell in the travel direction,
        /// and a left turn moves diagonally forward and outward. East is +X, West is −X, North is
        /// −Y and South is +Y.
        /// </summary>
        private Int32Point NextPoint(Int32Point currentPoint, Direction currentDirection, TurnDirection turnDirection)
        {
            Int32Point nextPoint = new Int32Point();
            switch (turnDirection)
            {
                case TurnDirection.Left:
                    switch (currentDirection)
                    {
                        case Direction.East:
                            nextPoint = new Int32Point(currentPoint.X + 1, currentPoint.Y - 1);
                            break;
                        case Direction.North:
                            nextPoint = new Int32Point(currentPoint.X - 1, currentPoint.Y - 1);
                            break;
                        case Direction.West:
                            nextPoint = new Int32Point(currentPoint.X - 1, currentPoint.Y + 1);
                            break;
                        case Direction.South:
                            nextPoint = new Int32Point(currentPoint.X + 1, currentPoint.Y + 1);
                            break;
                    }
                    break;
                case TurnDirection.Straight:
                    switch (currentDirection)
                    {
                        case Direction.East:
                            nextPoint = new Int32Point(currentPoint.X + 1, currentPoint.Y);
                            break;
                        case Direction.North:
                            nextPoint = new Int32Point(currentPoint.X, currentPoint.Y - 1);
                            break;
                        case Direction.West:
                            nextPoint = new Int32Point(currentPoint.X - 1, currentPoint.Y);
                            break;
                        case Direction.South:
                            nextPoint = new Int32Point(currentPoint.X, currentPoint.Y + 1);
                            break;
                    }
                    break;
                case TurnDirection.Right:
                    switch (currentDirection)
                    {
                        case Direction.East:
                            nextPoint = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                        case Direction.North:
                            nextPoint = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                        case Direction.West:
                            nextPoint = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                        case Direction.South:
                            nextPoint = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                    }
                    break;
            }
            return nextPoint;
        }

        /// <summary>
        /// Going straight keeps the edge. A turn rotates the edge along with the direction: for
        /// example, a West edge heading North becomes the North edge (heading East) on a right
        /// turn, or the diagonal cell's South edge (heading West) on a left turn. An edge paired
        /// with any other direction keeps its value and writes a console message.
        /// </summary>
        private Edge NextEdge (Edge currentEdge, Direction currentDirection, TurnDirection turnDirection)
        {
            Edge nextEdge = currentEdge;
            if (turnDirection != TurnDirection.Straight)
            {
                switch (currentEdge)
                {
                    case Edge.East:
                        if (currentDirection == Direction.South)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left:
                                    nextEdge = Edge.North;
                                    break;
                                case TurnDirection.Right:
                                    nextEdge = Edge.South;
                                    break;
                            }
                        }
                        else
                            Console.WriteLine("Can only go south on a western edge");

                        break;
                    case Edge.North:
                        if (currentDirection == Direction.East)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left:
                                    nextEdge = Edge.West;
                                    break;
                                case TurnDirection.Right:
                                    nextEdge = Edge.East;
                                    break;
                            }
                        }
                        else
                            Console.WriteLine("Can only go east on a northern edge");

                        break;
                    case Edge.West:
                        if (currentDirection == Direction.North)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left:
                                    nextEdge = Edge.South;
                                    break;
                                case TurnDirection.Right:
                                    nextEdge = Edge.North;
                                    break;
                            }
                        }
                        else
                            Console.WriteLine("Can only go north on a eastern edge");

                        break;
                    case Edge.South:
                        if (currentDirection == Direction.West)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left:
                                    nextEdge = Edge.East;
                                    break;
                                case TurnDirection.Right:
                                    nextEdge = Edge.West;
                                    break;
                            }
                        }
                        else
                            Console.WriteLine("Can only go west on a southern edge");

                        break;
                }
            }
            return nextEdge;
        }

        /// <summary>
        /// A right turn steps North→East→South→West→North, a left turn steps the other way, and
        /// going straight keeps the direction.
        /// </summary>
        private Direction NextDirection(Direction currentDirection, TurnDirection turnDirection)
        {
            Direction nextDirection = currentDirection;
            if (turnDirection != TurnDirection.Straight)
            {
                switch (currentDirection)
                {
                    case Direction.East:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left:
                                nextDirection = Direction.North;
                                break;
                            case TurnDirection.Right:
                                nextDirection = Direction.South;
                                break;
                        }
                        break;
                    case Direction.North:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left:
                                nextDirection = Direction.West;
                                break;
                            case TurnDirection.Right:
                                nextDirection = Direction.East;
                                break;
                        }
                        break;
                    case Direction.West:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left:
                                nextDirection = Direction.South;
                                break;
                            case TurnDirection.Right:
                                nextDirection = Direction.North;
                                break;
                        }
                        break;
                    case Direction.South:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left:
                                nextDirection = Direction.East;
                                break;
                            case TurnDirection.Right:
                                nextDirection = Direction.West;
                                break;
                        }
                        break;
                }
            }
            return nextDirection;
        }

        /// <summary>
        /// Each edge spans two corners at ±0.5 from its cell centre, ordered in the travel
        /// direction; for example, heading North along the West edge of (3,5) runs from (2.5,5.5)
        /// to (2.5,4.5). Every edge starts where the previous one ended, and the last edge ends at
        /// the first point. So the ring comes out closed with its first point repeated, and the
        /// corners along straight runs are kept.
        /// </summary>
        private List<System.Windows.Point> GetRingFromDirectionalEdges(List<DirectionalEdge> edgeList)
        {
            List<System.Windows.Point> ringPoints = new List<System.Windows.Point>();

            foreach (DirectionalEdge de in edgeList)
            {
                Point newPointOne = new Point();
                Point newPointTwo = new Point();
                Int32Point temppoint = de.PixelCenter;

                switch (de.TravelDirection)
                {
                    case Direction.East:
                        newPointOne = new Point(temppoint.X - .5, temppoint.Y - 0.5);
                        newPointTwo = new Point(temppoint.X + .5, temppoint.Y - 0.5);
                        break;
                    case Direction.North:
                        newPointOne = new Point(temppoint.X - .5, temppoint.Y + 0.5);
                        newPointTwo = new Point(temppoint.X - .5, temppoint.Y - 0.5);
                        break;
                    case Direction.West:
                        newPointOne = new Point(temppoint.X + .5, temppoint.Y + 0.5);
                        newPointTwo = new Point(temppoint.X - .5, temppoint.Y + 0.5);
                        break;
                    case Direction.South:
                        newPointOne = new Point(temppoint.X + .5, temppoint.Y - 0.5);
                        newPointTwo = new Point(temppoint.X + .5, temppoint.Y + 0.5);
                        break;
                }
                // Only the first edge adds both corners. A single cell therefore yields 5 points:
                // four corners plus the repeated start.
                if (ringPoints.Count == 0)
                {
                    ringPoints.Add(newPointOne);
                    ringPoints.Add(newPointTwo);
                }
                else
                {
                    ringPoints.Add(newPointTwo);
                }
            }
            return ringPoints;
        }

        #region PropertyChanged stuff

        //This conforms to the INotifyPropertyChanged interface.
        public event PropertyChangedEventHandler PropertyChanged;
        
        //This notifes that a property has changed its value.
        private void OnPropertyChanged(string propName)
        {
            // Raises PropertyChanged only when at least one handler is attached.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion
    }
}
