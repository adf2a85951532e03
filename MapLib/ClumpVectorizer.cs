/*
 * Traces the outer boundary of a clump of raster cells and offers row-wise tests of clump shape.
 * GetClumpOuterRing starts a wall-following walk at a leftmost cell and asks GetNextEdge for each
 * next unit cell side until the starting side and direction come round again. It then turns those
 * sides into a closed vertex ring in half-cell grid units and maps the ring into the raster's
 * envelope. ClumpIsSolid and the GetInternalPixelPosibilities overloads convert member indices or
 * set bits into cell points, then scan each row's sorted X values for gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonLib.HelperCode;
using System.Collections;

namespace MapLib
{
    public class ClumpVectorizer
    {
        /// <summary>
        /// The returned ring is closed, since its last vertex equals its first, and runs clockwise
        /// when viewed with north up. Holes are not traced, and cells not 8-connected to the
        /// starting cell are left out.
        /// </summary>
        public static List<Point> GetClumpOuterRing(RasterStore rasterStore, List<Int32Point> gridCells)
        {
            // The HashSet makes each neighbour test during the walk a lookup; duplicate cells
            // collapse into one.
            List<DirectionalEdge> directionalEdges = GetClumpOuterRing(new HashSet<Int32Point>(gridCells), rasterStore.ColumnCount, rasterStore.RowCount);
            return ConvertGridIndiciesToRealCoords(GetRingFromDirectionalEdges(directionalEdges), rasterStore);
        }

        /// <summary>
        /// Walks the boundary so that clump cells lie to the right of the travelled side and empty
        /// or off-grid cells lie to the left. For a single cell at (2,3), the walk yields North,
        /// East, South and West on that same cell and then stops.
        /// </summary>
        private static List<DirectionalEdge> GetClumpOuterRing(HashSet<Int32Point> points, int numberOfColumns, int numberOfRows)
        {
            // Seeded with int.MaxValue so any real cell replaces it. The strict comparison keeps
            // the first leftmost cell enumerated when several share the smallest X. No clump cell
            // lies west of that cell, so its west side is on the outer boundary.
            Int32Point minXPoint = new Int32Point(int.MaxValue, int.MaxValue);
            foreach (Int32Point point in points)
            {
                if (point.X < minXPoint.X)
                {
                    minXPoint = point;
                }
            }

            List<DirectionalEdge> directionalEdges = new List<DirectionalEdge>();
            // The walk starts by travelling north up the west side of the leftmost cell, which
            // GetRingFromDirectionalEdges places at X - 0.5. Eastern is the label NextEdge pairs
            // with North.
            DirectionalEdge directionalEdge = new DirectionalEdge(new Int32Point(minXPoint.X, minXPoint.Y), Edge.Eastern, Direction.North);
            directionalEdges.Add(directionalEdge);
            DirectionalEdge currentEdge = directionalEdge;

            while (true)
            {
                currentEdge = GetNextEdge(currentEdge, points, numberOfColumns, numberOfRows);

                // All four fields are compared because a cell is revisited with other directions;
                // a single cell appears four times, so matching on position alone would stop
                // early. The start edge is not added a second time.
                if (currentEdge.PixelCenter.X == directionalEdge.PixelCenter.X
                    && currentEdge.PixelCenter.Y == directionalEdge.PixelCenter.Y
                    && currentEdge.PixelEdge == directionalEdge.PixelEdge
                    && currentEdge.TravelDirection == directionalEdge.TravelDirection)
                { return directionalEdges; }

                directionalEdges.Add(currentEdge);
            }
        }

        /// <summary>
        /// The order of checks shapes the walk. If the cell straight ahead is missing, the boundary
        /// wraps right around the current cell. If it is present and the ahead-left diagonal cell
        /// also exists, the walk steps left onto that diagonal cell, so corner-touching cells join
        /// one shape. Otherwise it goes straight on. Example: travelling north on (5,5) with (5,4)
        /// and (4,4) present turns west onto the bottom side of (4,4).
        /// </summary>
        private static DirectionalEdge GetNextEdge(DirectionalEdge currentEdge, HashSet<Int32Point> points, int numberOfColumns, int numberOfRows)
        {
            if (!(FrontRightPointExists(currentEdge.PixelCenter, currentEdge.TravelDirection, points, numberOfColumns, numberOfRows)))
            { return NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Right); }
            else if ((FrontLeftPointExists(currentEdge.PixelCenter, currentEdge.TravelDirection, points, numberOfColumns, numberOfRows)))
            { return NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Left); }
            else
            { return NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Straight); }
        }

        /// <summary>
        /// Tests the diagonal cell one step ahead and one step left of travel, with Y growing
        /// southward: east looks at (X+1, Y-1) and north at (X-1, Y-1).
        /// </summary>
        private static bool FrontLeftPointExists(Int32Point currentPoint, Direction currentDirection, HashSet<Int32Point> points, int numberOfColumns, int numberOfRows)
        {
            bool result = false;
            switch (currentDirection)
            {
                case Direction.East:
                    // Bounds are checked before each lookup, so cells off the raster count as
                    // absent and a clump touching the border is traced along it.
                    if (currentPoint.X < numberOfColumns - 1 && currentPoint.Y > 0 && points.Contains(new Int32Point(currentPoint.X + 1, currentPoint.Y - 1)))
                    { return true; }
                    break;
                case Direction.North:
                    if (currentPoint.Y > 0 && currentPoint.X > 0 && points.Contains(new Int32Point(currentPoint.X - 1, currentPoint.Y - 1)))
                    { return true; }
                    break;
                case Direction.West:
                    if (currentPoint.X > 0 && currentPoint.Y < numberOfRows - 1 && points.Contains(new Int32Point(currentPoint.X - 1, currentPoint.Y + 1)))
                    { return true; }
                    break;
                case Direction.South:
                    if (currentPoint.Y < numberOfRows - 1 && currentPoint.X < numberOfColumns - 1 && points.Contains(new Int32Point(currentPoint.X + 1, currentPoint.Y + 1)))
                    { return true; }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Tests the cell directly ahead in the travel direction, which lies to the right of the
        /// walked side.
        /// </summary>
        private static bool FrontRightPointExists(Int32Point currentPoint, Direction currentDirection, HashSet<Int32Point> points, int numberOfColumns, int numberOfRows)
        {
            bool result = false;
            switch (currentDirection)
            {
                case Direction.East:
                    if (currentPoint.X < numberOfColumns - 1 && points.Contains(new Int32Point(currentPoint.X + 1, currentPoint.Y)))
                    { return true; }
                    break;
                case Direction.North:
                    if (currentPoint.Y > 0 && points.Contains(new Int32Point(currentPoint.X, currentPoint.Y - 1)))
                    { return true; }
                    break;
                case Direction.West:
                    if (currentPoint.X > 0 && points.Contains(new Int32Point(currentPoint.X - 1, currentPoint.Y)))
                    { return true; }
                    break;
                case Direction.South:
                    if (currentPoint.Y < numberOfRows - 1 && points.Contains(new Int32Point(currentPoint.X, currentPoint.Y + 1)))
                    { return true; }
                    break;
            }
            return result;
        }

        private static DirectionalEdge NextDirectionalEdge(Int32Point currentPoint, Edge currentEdge, Direction currentDirection, TurnDirection turnDirection)
        {
            return new DirectionalEdge(NextPoint(currentPoint, currentDirection, turnDirection), NextEdge(currentEdge, currentDirection, turnDirection), NextDirection(currentDirection, turnDirection));
        }

        /// <summary>
        /// A left turn moves to the diagonal cell that FrontLeftPointExists tested, and straight
        /// moves one cell ahead. A right turn stays on the same cell and only changes which of its
        /// sides is walked.
        /// </summary>
        private static Int32Point NextPoint(Int32Point currentPoint, Direction currentDirection, TurnDirection turnDirection)
        {
            Int32Point result = new Int32Point();
            switch (turnDirection)
            {
                case TurnDirection.Left:
                    switch (currentDirection)
                    {
                        case Direction.East:
                            result = new Int32Point(currentPoint.X + 1, currentPoint.Y - 1);
                            break;
                        case Direction.North:
                            result = new Int32Point(currentPoint.X - 1, currentPoint.Y - 1);
                            break;
                        case Direction.West:
                            result = new Int32Point(currentPoint.X - 1, currentPoint.Y + 1);
                            break;
                        case Direction.South:
                            result = new Int32Point(currentPoint.X + 1, currentPoint.Y + 1);
                            break;
                    }
                    break;
                case TurnDirection.Straight:
                    switch (currentDirection)
                    {
                        case Direction.East:
                            result = new Int32Point(currentPoint.X + 1, currentPoint.Y);
                            break;
                        case Direction.North:
                            result = new Int32Point(currentPoint.X, currentPoint.Y - 1);
                            break;
                        case Direction.West:
                            result = new Int32Point(currentPoint.X - 1, currentPoint.Y);
                            break;
                        case Direction.South:
                            result = new Int32Point(currentPoint.X, currentPoint.Y + 1);
                            break;
                    }
                    break;
                case TurnDirection.Right:
                    switch (currentDirection)
                    {
                        case Direction.East: result = new Int32Point(currentPoint.X, currentPoint.Y); break;
                        case Direction.North: result = new Int32Point(currentPoint.X, currentPoint.Y); break;
                        case Direction.West: result = new Int32Point(currentPoint.X, currentPoint.Y); break;
                        case Direction.South: result = new Int32Point(currentPoint.X, currentPoint.Y); break;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Each edge label pairs with one direction: Western with South, Northern with East,
        /// Eastern with North, Southern with West. Every turn maps to a pair that keeps this rule,
        /// and straight moves keep the label. A mismatched pair only writes a console message and
        /// keeps the current edge.
        /// </summary>
        private static Edge NextEdge(Edge currentEdge, Direction currentDirection, TurnDirection turnDirection)
        {
            Edge result = currentEdge;
            if (turnDirection != TurnDirection.Straight)
            {
                switch (currentEdge)
                {
                    case Edge.Western:
                        if (currentDirection == Direction.South)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left: result = Edge.Northern; break;
                                case TurnDirection.Right: result = Edge.Southern; break;
                            }
                        }
                        else
                        { Console.WriteLine("Can only go south on a western edge"); }
                        break;
                    case Edge.Northern:
                        if (currentDirection == Direction.East)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left: result = Edge.Eastern; break;
                                case TurnDirection.Right: result = Edge.Western; break;
                            }
                        }
                        else
                        { Console.WriteLine("Can only go east on a northern edge"); }
                        break;
                    case Edge.Eastern:
                        if (currentDirection == Direction.North)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left: result = Edge.Southern; break;
                                case TurnDirection.Right: result = Edge.Northern; break;
                            }
                        }
                        else
                        { Console.WriteLine("Can only go north on a eastern edge"); }
                        break;
                    case Edge.Southern:
                        if (currentDirection == Direction.West)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left: result = Edge.Western; break;
                                case TurnDirection.Right: result = Edge.Eastern; break;
                            }
                        }
                        else
                        { Console.WriteLine("Can only go west on a southern edge"); }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Left turns rotate counter-clockwise, for example East to North, and right turns
        /// clockwise, for example East to South; north means decreasing Y.
        /// </summary>
        private static Direction NextDirection(Direction currentDirection, TurnDirection turnDirection)
        {
            Direction result = currentDirection;
            if (turnDirection != TurnDirection.Straight)
            {
                switch (currentDirection)
                {
                    case Direction.East:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left: result = Direction.North; break;
                            case TurnDirection.Right: result = Direction.South; break;
                        }
                        break;
                    case Direction.North:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left: result = Direction.West; break;
                            case TurnDirection.Right: result = Direction.East; break;
                        }
                        break;
                    case Direction.West:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left: result = Direction.South; break;
                            case TurnDirection.Right: result = Direction.North; break;
                        }
                        break;
                    case Direction.South:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left: result = Direction.East; break;
                            case TurnDirection.Right: result = Direction.West; break;
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns each unit side into its start and end corner at half-cell offsets from the cell
        /// centre, with Y growing downward: a North edge on (2,3) runs from (1.5,3.5) to (1.5,2.5).
        /// </summary>
        private static List<Point> GetRingFromDirectionalEdges(List<DirectionalEdge> edgeList)
        {
            List<Point> coords = new List<Point>();
            foreach (DirectionalEdge edge in edgeList)
            {
                Point startPoint = new Point();
                Point endPoint = new Point();
                Int32Point gridIndicies = edge.PixelCenter;
                switch (edge.TravelDirection)
                {
                    case Direction.East:
                        startPoint = new Point(gridIndicies.X - 0.5, gridIndicies.Y - 0.5);
                        endPoint = new Point(gridIndicies.X + 0.5, gridIndicies.Y - 0.5);
                        break;
                    case Direction.North:
                        startPoint = new Point(gridIndicies.X - 0.5, gridIndicies.Y + 0.5);
                        endPoint = new Point(gridIndicies.X - 0.5, gridIndicies.Y - 0.5);
                        break;
                    case Direction.West:
                        startPoint = new Point(gridIndicies.X + 0.5, gridIndicies.Y + 0.5);
                        endPoint = new Point(gridIndicies.X - 0.5, gridIndicies.Y + 0.5);
                        break;
                    case Direction.South:
                        startPoint = new Point(gridIndicies.X + 0.5, gridIndicies.Y - 0.5);
                        endPoint = new Point(gridIndicies.X + 0.5, gridIndicies.Y + 0.5);
                        break;
                }

                // Consecutive edges share a corner, so only the first edge adds its start point.
                // The final end point equals the first start, which closes the ring with one more
                // vertex than there are edges. Collinear corners along straight runs are kept.
                if (coords.Count == 0)
                {
                    coords.Add(startPoint);
                    coords.Add(endPoint);
                }
                else
                { coords.Add(endPoint); }
            }
            return coords;
        }

        /// <summary>
        /// Grid index 0 maps to the first cell centre and half offsets map to cell corners. Y is
        /// flipped so that row 0 is at the top of the envelope. Example: with Envelope.X 100 and
        /// CellWidth 10, grid X -0.5 gives 100 and X 1.5 gives 120; grid Y -0.5 gives Envelope.Y +
        /// Height.
        /// </summary>
        private static List<Point> ConvertGridIndiciesToRealCoords(List<Point> coords, RasterStore rasterStore)
        {
            List<Point> result = new List<Point>();
            double cellWidth = rasterStore.CellWidth;
            double cellHeight = rasterStore.CellHeight;
            foreach (Point p in coords)
            {
                Point newPoint = new Point(rasterStore.Envelope.X + cellWidth / 2 + p.X * cellWidth, rasterStore.Envelope.Y + rasterStore.Envelope.Height - cellHeight / 2 - p.Y * cellHeight);
                result.Add(newPoint);
            }

            return result;
        }
        /// <summary>
        /// Keeps clumps with strictly fewer members than numberOfCells: a limit of 5 keeps a 4-cell
        /// clump and drops a 5-cell one. The kept clumps are sorted by member count from largest to
        /// smallest before the dictionary is built. The member lists are the same List instances as
        /// in the input.
        /// </summary>
        public static Dictionary<uint, List<uint>> GetClumpMembersWithFewPixelsThan(Dictionary<uint, List<uint>> clumpMembers, int numberOfCells)
        {
            var result = clumpMembers.Where(clump => clump.Value.Count < numberOfCells).OrderByDescending(clump => clump.Value.Count).ToDictionary(k => k.Key, v => v.Value);
            return result;
        }

        /// <summary>
        /// Passes the array's first and second dimension lengths where the BitArray overload passes
        /// column and row counts, then applies the row test below.
        /// </summary>
        public static bool ClumpIsSolid(double[,] grid, List<uint> clumpMembers)
        {
            List<Int32Point> points = new List<Int32Point>(clumpMembers.Count);
            foreach (var member in clumpMembers)
            { points.Add(GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(grid.GetLength(0), grid.GetLength(1), member)); }
            
            return ClumpIsSolid(points);
        }
        
        /// <summary>
        /// Solid means every row's cells form one unbroken run in X; columns are not checked, and
        /// an empty list counts as solid. Example: a row with X values 2, 3 and 5 fails because 5 -
        /// 3 = 2. Duplicate X values differ by 0 and pass.
        /// </summary>
        public static bool ClumpIsSolid(List<Int32Point> clumpPoints)
        {
            List<int> rowsWithPoints = clumpPoints.GroupBy(points => points.Y).OrderBy(p => p.Key).Select(p => p.Key).ToList();

            foreach (int lineY in rowsWithPoints)
            {
                List<int> pointsOnLine = clumpPoints.Where(points => points.Y == lineY).OrderBy(points => points.X).Select(points => points.X).ToList();
                int previousPoint = 0;
                int count = 0;
                foreach (int pointOnLine in pointsOnLine)
                {
                    // The count guard skips the first X in each row, so the placeholder 0 in
                    // previousPoint is never compared.
                    if (count > 0)
                    {
                        if ((pointOnLine - previousPoint) > 1)
                        { return false; }
                    }
                    previousPoint = pointOnLine;
                    count++;
                }
            }
            return true;
        }

        public static List<Int32Point> GetInternalPixelPosibilities(uint[,] clumpIdArray, List<uint> clumpGridIndicies)
        {
            List<Int32Point> clumpPoints = new List<Int32Point>(clumpGridIndicies.Count);
            foreach (uint item in clumpGridIndicies)
	        {
		        clumpPoints.Add(GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(clumpIdArray.GetLength(0), clumpIdArray.GetLength(1), item));
            }
            return GetInternalPixelPosibilities(clumpPoints);
        }

        /// <summary>
        /// Bit i is treated as cell index i. The list capacity is the full bit count, although only
        /// set bits are added.
        /// </summary>
        public static List<Int32Point> GetInternalPixelPosibilities(int columnCount, int rowCount, BitArray bitArray)
        {
            List<Int32Point> clumpPoints = new List<Int32Point>(bitArray.Count);
            for (int i = 0; i < bitArray.Count; i++)
            {
                if (bitArray.Get(i))
                { clumpPoints.Add(GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, (uint)i)); }
            }
            return GetInternalPixelPosibilities(clumpPoints);
        }

        /// <summary>
        /// Returns candidate cells from the horizontal gaps in each row. For each gap it adds the
        /// cell just right of the left run and, when two or more cells are missing, the cell just
        /// left of the right run; middle cells of wider gaps are not added. Rows with one run add
        /// nothing. Example: X values 2 and 6 give 3 and 5, while 2 and 4 give only 3.
        /// </summary>
        public static List<Int32Point> GetInternalPixelPosibilities(List<Int32Point> clumpPoints)
        {
            List<Int32Point> internalPositions = new List<Int32Point>();
            List<int> rowsWithPoints = clumpPoints.GroupBy(points => points.Y).OrderBy(p => p.Key).Select(p => p.Key).ToList();

            foreach (int lineY in rowsWithPoints)
            {
                List<int> pointsOnLine = clumpPoints.Where(points => points.Y == lineY).OrderBy(points => points.X).Select(points => points.X).ToList();
                int previousPoint = 0;
                int count = 0;
                foreach (int pointOnLine in pointsOnLine)
                {
                    if (count > 0)
                    {
                        if ((pointOnLine - previousPoint) > 1)
                        { 
                            internalPositions.Add(new Int32Point(previousPoint + 1, lineY));
                            // A one-cell gap, a difference of 2, would otherwise add the same cell
                            // twice.
                            if (pointOnLine - previousPoint > 2)
                            {
                                internalPositions.Add(new Int32Point(pointOnLine - 1, lineY));
                            }
                        }
                    }
                    previousPoint = pointOnLine;
                    count++;
                }
            }
            return internalPositions;
        }
    }
}
