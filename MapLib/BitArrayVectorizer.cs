/*
 * Turns the set cells of a row-major bit grid into one closed outline in map coordinates.
 * GetClumpOuterRing runs three stages in order. GetOuterRingOfClump picks a start cell and walks
 * cell edges until it returns to the starting edge. GetRingFromDirectionalEdges turns that chain
 * of edges into corner points in grid units, and ConvertGridIndiciesToRealCoords scales those
 * points into the envelope. Each step of the walk is chosen by GetNextEdge from the two cells
 * ahead, then built from the NextPoint, NextEdge and NextDirection tables, which must stay in step
 * with one another. Only the clump that holds the start cell is traced.
 */
using CommonLib;
using CommonLib.HelperCode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MapLib
{
    /// <summary>
    /// Stateless: every member is static and works only on its arguments.
    /// </summary>
    public class BitArrayVectorizer
    {
        /// <summary>
        /// Precondition: bitArray is row-major with index row * columnCount + column, holds at
        /// least columnCount * rowCount bits, and columnCount is above zero. With no set bit, every
        /// stage passes an empty list along, so the result is empty. The returned ring repeats its
        /// first point at the end, so a lone set cell gives five points.
        /// </summary>
        public static List<Point> GetClumpOuterRing(Rect envelope, double cellSize, BitArray bitArray, int columnCount, int rowCount)
        {
            List<DirectionalEdge> directionalEdgeList = GetOuterRingOfClump(bitArray, columnCount, rowCount);
            List<Point> gridRing = GetRingFromDirectionalEdges(directionalEdgeList);
            List<Point> coordRing = ConvertGridIndiciesToRealCoords(gridRing, envelope, cellSize);
            return coordRing;
        }

        /// <summary>
        /// Returns false at the first set bit, so it reads the whole array only when no bit is set;
        /// an array of zero bits counts as empty.
        /// </summary>
        private static bool BitArrayIsEmpty(BitArray bitArray)
        {
            for(int i = 0; i < bitArray.Count; i++)
            {
                if (bitArray[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Scans rows from the top to pick the start cell, then walks the boundary from that cell's
        /// low-x side. The start is the smallest-column cell in the band of consecutive non-empty
        /// rows that begins at the first non-empty row. So no cell of its 4-connected clump lies
        /// further left, and its low-x side is on the clump's outer boundary. Example with 5
        /// columns: first set columns 3, 1, 1 in rows 0 to 2 and an empty row 3 give start index 11
        /// (row 2, column 1), because an equal column replaces the earlier row.
        /// </summary>
        private static List<DirectionalEdge> GetOuterRingOfClump(BitArray bitArray, int numberOfColumns, int numberOfRows)
        {
            // bitArray.Count marks "not found yet"; no cell index of the grid reaches it.
            int startIndex = bitArray.Count;
            bool clumpFound = false;
            bool newClump = false;
            for (int rowId = 0; rowId < numberOfRows; rowId++)
            {
                for(int columnId = 0; columnId < numberOfColumns; columnId++)
                {
                    // Reset for each column, so if a row has no set bit, newClump is still false
                    // when the row loop ends.
                    newClump = false;
                    int currIndex = rowId * numberOfColumns + columnId;
                    // Every branch below breaks, so only the leftmost set cell of each row is
                    // compared with the current start.
                    if(bitArray[currIndex])
                    {
                        clumpFound = true;
                        newClump = true;
                        if (startIndex == bitArray.Count)
                        {
                            startIndex = currIndex;
                            break;
                        }
                        else
                        {
                            // A cell further right keeps the current start; an equal or smaller
                            // column takes over, so ties go to the lower row.
                            if (columnId > startIndex % numberOfColumns)
                                break;
                            else
                            {
                                startIndex = currIndex;
                                break;
                            }
                        }
                    }
                }
                // Column 0 cannot be beaten, so the scan stops early.
                if(startIndex != bitArray.Count && startIndex % numberOfColumns == 0)
                {
                    break;
                }

                // An empty row after the clump was found ends the band; rows below it are not
                // looked at.
                if (clumpFound && !newClump)
                    break;
            }
            // No set bit was found: the message is written and an empty edge list is returned,
            // which the later stages pass through as an empty ring.
            if (startIndex == bitArray.Count)
            {
                Console.WriteLine("is there no set pixels in the bit array?");
                return new List<DirectionalEdge>();
            }
            List<DirectionalEdge> directionalEdgeList = new List<DirectionalEdge>();
            // The start edge is the segment on the start cell's low-x side, running from y + 0.5
            // to y - 0.5 in grid units. East must be paired with NorthToSouth, as NextEdge
            // expects.
            DirectionalEdge firstEdge = new DirectionalEdge(GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(numberOfColumns, numberOfRows, Convert.ToUInt32(startIndex)), Edge.East, Direction.NorthToSouth);
            directionalEdgeList.Add(firstEdge);
            DirectionalEdge currEdge = new DirectionalEdge(GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(numberOfColumns, numberOfRows, Convert.ToUInt32(startIndex)), Edge.East, Direction.NorthToSouth);
            // The loop ends only when the walk reaches an edge equal to the start edge in cell,
            // edge and direction. The start edge is stored once, at the head of the list.
            while(true)
            {
                currEdge = GetNextEdge(currEdge, bitArray, numberOfColumns, numberOfRows);
                if (currEdge.PixelCenter.X == firstEdge.PixelCenter.X && currEdge.PixelCenter.Y == firstEdge.PixelCenter.Y && currEdge.PixelEdge == firstEdge.PixelEdge
                    && currEdge.TravelDirection == firstEdge.TravelDirection)
                {
                    break;
                }
                else
                {
                    directionalEdgeList.Add(currEdge);
                }
            }
            return directionalEdgeList;
        }

        /// <summary>
        /// Each step is decided from the two cells ahead of the current edge. If the front-right
        /// cell is empty, the walk turns round the current cell's corner (Forward). If both cells
        /// are set, it steps diagonally onto the front-left cell (Left). If only the front-right
        /// cell is set, it carries straight on along that cell (Right). Front-left is looked at
        /// only when front-right is set, so cells that meet at just a corner are not joined.
        /// Example: a lone cell hits the empty case four times and closes after four edges.
        /// </summary>
        private static DirectionalEdge GetNextEdge(DirectionalEdge currentEdge, BitArray bitArray, int numberOfColumns, int numberOfRows)
        {
            DirectionalEdge newEdge;
            if(!FrontRightPointExists(currentEdge.PixelCenter, currentEdge.TravelDirection, bitArray, numberOfColumns, numberOfRows))
            {
                newEdge = NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Forward);
            }
            else if (FrontLeftPointExists(currentEdge.PixelCenter, currentEdge.TravelDirection, bitArray, numberOfColumns, numberOfRows))
            {
                newEdge = NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Left);
            }
            else
            {
                newEdge = NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Right);
            }
            return newEdge;
        }

        /// <summary>
        /// Checks the cell diagonally ahead; for NorthToSouth at (x, y) that is (x - 1, y - 1).
        /// Cells outside the grid count as unset, and the bounds test comes first, so no index is
        /// computed off the grid.
        /// </summary>
        private static bool FrontLeftPointExists(Int32Point currentPoint, Direction currentDirection, BitArray bitArray, int numberOfColumns, 
            int numberOfRows)
        {
            bool frontLeftPointExists = false;
            switch(currentDirection)
            {
                case Direction.EastToWest:
                    if (currentPoint.X < numberOfColumns - 1 && currentPoint.Y > 0 && bitArray[(currentPoint.Y - 1) * numberOfColumns + currentPoint.X + 1])
                        return true;
                    break;
                case Direction.NorthToSouth:
                    if (currentPoint.Y > 0 && currentPoint.X > 0 && bitArray[(currentPoint.Y - 1) * numberOfColumns + currentPoint.X - 1])
                        return true;
                    break;
                case Direction.WestToEast:
                    if (currentPoint.X > 0 && currentPoint.Y < numberOfRows - 1 && bitArray[(currentPoint.Y + 1) * numberOfColumns + currentPoint.X - 1])
                        return true;
                    break;
                case Direction.SouthToNorth:
                    if (currentPoint.Y < numberOfRows - 1 && currentPoint.X < numberOfColumns - 1 && bitArray[(currentPoint.Y + 1) * numberOfColumns + currentPoint.X + 1])
                        return true;
                    break;
            }
            return frontLeftPointExists;
        }

        /// <summary>
        /// Checks the cell straight ahead of the edge, for example (x, y - 1) for NorthToSouth and
        /// (x + 1, y) for EastToWest. Cells off the grid count as unset.
        /// </summary>
        private static bool FrontRightPointExists(Int32Point currentPoint, Direction currentDirection, BitArray bitArray, int numberOfColumns,
            int numberOfRows)
        {
            bool frontRightPointExists = false;
            switch (currentDirection)
            {
                case Direction.EastToWest:
                    if (currentPoint.X < numberOfColumns - 1 && bitArray[currentPoint.Y * numberOfColumns + currentPoint.X + 1])
                        return true;
                    break;
                case Direction.NorthToSouth:
                    if (currentPoint.Y > 0 && bitArray[(currentPoint.Y - 1) * numberOfColumns + currentPoint.X])
                        return true;
                    break;
                case Direction.WestToEast:
                    if (currentPoint.X > 0 && bitArray[currentPoint.Y * numberOfColumns + currentPoint.X - 1])
                        return true;
                    break;
                case Direction.SouthToNorth:
                    if (currentPoint.Y < numberOfRows - 1 && bitArray[(currentPoint.Y + 1) * numberOfColumns + currentPoint.X])
                        return true;
                    break;
            }
            return frontRightPointExists;
        }

        /// <summary>
        /// Builds the next edge from three separate tables, which must agree for each turn or the
        /// chain of segments no longer joins up.
        /// </summary>
        private static DirectionalEdge NextDirectionalEdge(Int32Point currentPoint, Edge currentEdge, Direction currentDirection, TurnDirection turnDirection)
        {
            return new DirectionalEdge(NextPoint(currentPoint, currentDirection, turnDirection), NextEdge(currentEdge, currentDirection, turnDirection),
                        NextDirection(currentDirection, turnDirection));
        }

        /// <summary>
        /// Forward keeps the same cell in all four directions, since the walk only turns round its
        /// corner. Right moves one cell straight ahead and Left one cell diagonally ahead, matching
        /// the cells tested by FrontRightPointExists and FrontLeftPointExists.
        /// </summary>
        private static Int32Point NextPoint(Int32Point currentPoint, Direction currentDirection, TurnDirection turnDirection)
        {
            Int32Point newPoint = new Int32Point();
            switch (turnDirection)
            {
                case TurnDirection.Left:
                    switch (currentDirection)
                    {
                        case Direction.EastToWest:
                            newPoint = new Int32Point(currentPoint.X + 1, currentPoint.Y - 1);
                            break;
                        case Direction.NorthToSouth:
                            newPoint = new Int32Point(currentPoint.X - 1, currentPoint.Y - 1);
                            break;
                        case Direction.WestToEast:
                            newPoint = new Int32Point(currentPoint.X - 1, currentPoint.Y + 1);
                            break;
                        case Direction.SouthToNorth:
                            newPoint = new Int32Point(currentPoint.X + 1, currentPoint.Y + 1);
                            break;
                    }
                    break;
                case TurnDirection.Right:
                    switch (currentDirection)
                    {
                        case Direction.EastToWest:
                            newPoint = new Int32Point(currentPoint.X + 1, currentPoint.Y);
                            break;
                        case Direction.NorthToSouth:
                            newPoint = new Int32Point(currentPoint.X, currentPoint.Y - 1);
                            break;
                        case Direction.WestToEast:
                            newPoint = new Int32Point(currentPoint.X - 1, currentPoint.Y);
                            break;
                        case Direction.SouthToNorth:
                            newPoint = new Int32Point(currentPoint.X, currentPoint.Y + 1);
                            break;
                    }
                    break;
                case TurnDirection.Forward:
                    switch (currentDirection)
                    {
                        case Direction.EastToWest:
                            newPoint = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                        case Direction.NorthToSouth:
                            newPoint = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                        case Direction.WestToEast:
                            newPoint = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                        case Direction.SouthToNorth:
                            newPoint = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                    }
                    break;
            }
            return newPoint;
        }

        /// <summary>
        /// Each edge pairs with one direction: West with SouthToNorth, North with EastToWest, East
        /// with NorthToSouth, South with WestToEast. The walk keeps that pairing because this
        /// method and NextDirection step through the same cycle. Right keeps the edge. A mismatched
        /// pair only writes a message and returns the edge unchanged.
        /// </summary>
        private static Edge NextEdge(Edge currentEdge, Direction currentDirection, TurnDirection turnDirection)
        {
            Edge newEdge = currentEdge;
            if (turnDirection != TurnDirection.Right)
            {
                switch (currentEdge)
                {
                    case Edge.West:
                        if(currentDirection == Direction.SouthToNorth)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left:
                                    newEdge = Edge.North;
                                    break;
                                case TurnDirection.Forward:
                                    newEdge = Edge.South;
                                    break;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Can only go south on a western edge");
                        }
                        break;
                    case Edge.North:
                        if (currentDirection == Direction.EastToWest)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left:
                                    newEdge = Edge.East;
                                    break;
                                case TurnDirection.Forward:
                                    newEdge = Edge.West;
                                    break;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Can only go east on a northern edge");
                        }
                        break;
                    case Edge.East:
                        if (currentDirection == Direction.NorthToSouth)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left:
                                    newEdge = Edge.South;
                                    break;
                                case TurnDirection.Forward:
                                    newEdge = Edge.North;
                                    break;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Can only go north on a eastern edge");
                        }
                        break;
                    case Edge.South:
                        if (currentDirection == Direction.WestToEast)
                        {
                            switch (turnDirection)
                            {
                                case TurnDirection.Left:
                                    newEdge = Edge.West;
                                    break;
                                case TurnDirection.Forward:
                                    newEdge = Edge.East;
                                    break;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Can only go west on a southern edge");
                        }
                        break;
                }
            }
            return newEdge;

        }

        /// <summary>
        /// Right keeps the direction, and Forward and Left each move it along the cycle. Example:
        /// NorthToSouth becomes EastToWest on Forward and WestToEast on Left, matching the edge
        /// changes East to North and East to South in NextEdge.
        /// </summary>
        private static Direction NextDirection(Direction currentDirection, TurnDirection turnDirection)
        {
            Direction newDirection = currentDirection;
            if (turnDirection != TurnDirection.Right)
            {
                switch (currentDirection)
                {
                    case Direction.SouthToNorth:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left:
                                newDirection = Direction.EastToWest;
                                break;
                            case TurnDirection.Forward:
                                newDirection = Direction.WestToEast;
                                break;
                        }
                        break;
                    case Direction.EastToWest:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left:
                                newDirection = Direction.NorthToSouth;
                                break;
                            case TurnDirection.Forward:
                                newDirection = Direction.SouthToNorth;
                                break;
                        }
                        break;
                    case Direction.NorthToSouth:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left:
                                newDirection = Direction.WestToEast;
                                break;
                            case TurnDirection.Forward:
                                newDirection = Direction.EastToWest;
                                break;
                        }
                        break;
                    case Direction.WestToEast:
                        switch (turnDirection)
                        {
                            case TurnDirection.Left:
                                newDirection = Direction.SouthToNorth;
                                break;
                            case TurnDirection.Forward:
                                newDirection = Direction.NorthToSouth;
                                break;
                        }
                        break;
                }
            }
            return newDirection;
        }

        /// <summary>
        /// Maps each edge to its segment between two cell corners, in grid units where corners sit
        /// at half-cell offsets from cell centres. Each segment starts where the previous one
        /// ended, so only the first edge adds both ends and the rest add only their end point.
        /// Because the walk closes, the last point equals the first. Example: a lone cell at (2, 1)
        /// yields (1.5, 1.5), (1.5, 0.5), (2.5, 0.5), (2.5, 1.5), (1.5, 1.5).
        /// </summary>
        private static List<Point> GetRingFromDirectionalEdges(List<DirectionalEdge> edgeList)
        {
            List<Point> coordList = new List<Point>();
            foreach(DirectionalEdge edge in edgeList)
            {
                Point firstNode = new Point(0, 0);
                Point secondNode = new Point(0, 0);
                Int32Point centerPoint = edge.PixelCenter;
                switch(edge.TravelDirection)
                {
                    case Direction.EastToWest:
                        firstNode = new Point(centerPoint.X - 0.5, centerPoint.Y - 0.5);
                        secondNode = new Point(centerPoint.X + 0.5, centerPoint.Y - 0.5);
                        break;
                    case Direction.NorthToSouth:
                        firstNode = new Point(centerPoint.X - 0.5, centerPoint.Y + 0.5);
                        secondNode = new Point(centerPoint.X - 0.5, centerPoint.Y - 0.5);
                        break;
                    case Direction.WestToEast:
                        firstNode = new Point(centerPoint.X + 0.5, centerPoint.Y + 0.5);
                        secondNode = new Point(centerPoint.X - 0.5, centerPoint.Y + 0.5);
                        break;
                    case Direction.SouthToNorth:
                        firstNode = new Point(centerPoint.X + 0.5, centerPoint.Y - 0.5);
                        secondNode = new Point(centerPoint.X + 0.5, centerPoint.Y + 0.5);
                        break;
                }
                // An empty edge list never reaches this, so the result stays empty.
                if (coordList.Count == 0)
                {
                    coordList.Add(firstNode);
                    coordList.Add(secondNode);
                }
                else
                {
                    coordList.Add(secondNode);
                }
            }
            return coordList;
        }

        /// <summary>
        /// Grid x grows to the right from envelope.X, and grid row y grows downward from the
        /// envelope's top edge (Y + Height), with cell centres half a cell in from those edges.
        /// Example: an envelope at (0, 0) with height 30 and cellSize 10 maps grid point (1.5, 0.5)
        /// to (20, 20) and corner (-0.5, -0.5) to (0, 30).
        /// </summary>
        private static List<Point> ConvertGridIndiciesToRealCoords(List<Point> coords, Rect envelope, double cellSize)
        {
            List<Point> coordsList = new List<Point>();
            foreach (Point testPoint in coords)
            {
                Point convertedPoint = new Point(envelope.X + cellSize / 2 + testPoint.X * cellSize, envelope.Y + envelope.Height - cellSize / 2 - testPoint.Y * cellSize);
                coordsList.Add(convertedPoint);                 
            }
            return coordsList;
        }
    }
}
