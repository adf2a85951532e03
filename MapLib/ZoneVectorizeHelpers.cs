/*
 * Traces the outer boundary of a zone of grid pixels and turns it into a polygon ring.
 * VectorizeZone starts on the low-X side of a leftmost pixel and repeatedly asks GetNextEdge for
 * the next unit edge. GetNextEdge checks the pixel ahead and the diagonal pixel ahead, then
 * chooses a right turn, a left turn or a straight step. NextPoint, NextEdge and NextDirection
 * together build each new edge. GetRingFromDirectionalEdges then maps each edge to a unit segment
 * at the pixel's half-offsets. Pixels are Int32Point values with X as column and Y as row, checked
 * against columnCount and rowCount.
 */
using CommonLib.HelperCode;
using System;
using System.Collections.Concurrent ; 
using System.Collections.Generic;
using System.Linq;

namespace MapLib
{
    public class ZoneVectorizeHelpers
    {
        /// <summary>
        /// Returns one DirectionalEdge per unit side of the boundary, in travel order. Tracing
        /// stops when the start edge comes round again, so the start edge appears only once. Only
        /// the region connected to the start pixel through shared sides is traced; a pixel that
        /// touches it only at a corner is not followed.
        /// </summary>
        public static List<DirectionalEdge> VectorizeZone(HashSet<Int32Point> points, int columnCount, int  rowCount)
        {
            // Find the left most point in a zone, its eastern edge, travelled
            // in the eastern direction, is the start edge.
            Int32Point startPoint = new Int32Point(int.MaxValue, int.MaxValue);

            // Strict less-than keeps the first pixel found among those with equal X, so the choice
            // follows HashSet enumeration order. Any leftmost pixel works, because its low-X side
            // always lies on the outer boundary.
            foreach( Int32Point p in points)
            {
                if (p.X < startPoint.X)
                {
                    startPoint = p;
                }
            }

            List<DirectionalEdge> zoneEdgeList = new List<DirectionalEdge>();
          
            // Geometrically this edge is the pixel's X − 0.5 side, travelled toward decreasing Y,
            // with the zone on its +X side. Edge names always match travel-direction names along
            // the trace.
            DirectionalEdge startEdge = new DirectionalEdge(new Int32Point(startPoint.X, startPoint.Y), Edge.East, Direction.East);
            zoneEdgeList.Add(startEdge);
            DirectionalEdge currentEdge = startEdge;

            while (true)
            {
                currentEdge = GetNextEdge(currentEdge, points, columnCount, rowCount);

                // The four fields are compared directly instead of relying on any equality defined
                // on DirectionalEdge.
                if (currentEdge.PixelCenter.X == startEdge.PixelCenter.X
                    && currentEdge.PixelCenter.Y == startEdge.PixelCenter.Y
                    && currentEdge.PixelEdge == startEdge.PixelEdge
                    && currentEdge.TravelDirection == startEdge.TravelDirection)
                {
                    // we are done
                    break;
                }
                zoneEdgeList.Add(currentEdge);
            }

            return zoneEdgeList;
        }


        /// <summary>
        /// FrontRightPointExists tests the pixel straight ahead along the travel direction, and
        /// FrontLeftPointExists tests the diagonal pixel beyond it. The order of the tests matters:
        /// a missing ahead pixel always turns right, even when the diagonal exists. That is why
        /// corner-only contacts are never crossed.
        /// </summary>
        private static DirectionalEdge GetNextEdge(DirectionalEdge currentEdge, HashSet<Int32Point> points, int columnCount, int rowCount)
        {
            DirectionalEdge nextEdge; 

             // Look in front right
            if (!FrontRightPointExists(currentEdge.PixelCenter, currentEdge.TravelDirection, points, columnCount, rowCount))
            {
                // Convex corner: the trace stays on the same pixel and turns onto its next side.
                // For example, travelling East at (2,3) with (2,2) absent gives a North edge at
                // (2,3).
                nextEdge = NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Right);
            }
           
            // Look in front left  
            else if (FrontLeftPointExists(currentEdge.PixelCenter, currentEdge.TravelDirection, points, columnCount, rowCount))
            {
                // Concave corner: the trace moves to the diagonal pixel and runs along its side.
                // For example, travelling East at (2,3) with (2,2) and (1,2) present gives a South
                // edge at (1,2).
                nextEdge = NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Left);
            }
            // Go straight ahead
            else 
            {
                // Straight step: both pixels have the same side on the boundary, so the edge name
                // and direction carry over unchanged.
                nextEdge = NextDirectionalEdge(currentEdge.PixelCenter, currentEdge.PixelEdge, currentEdge.TravelDirection, TurnDirection.Ahead);
            }

            return nextEdge;
        }


        /// <summary>
        /// Checks the diagonal pixel ahead for each direction: North (X+1, Y−1), East (X−1, Y−1),
        /// South (X−1, Y+1), West (X+1, Y+1). Both bounds are tested, so a diagonal off the grid
        /// counts as absent.
        /// </summary>
        private static bool FrontLeftPointExists(Int32Point currentPoint, Direction currentDirection, HashSet<Int32Point> points, int columnCount, int rowCount)
        {

            bool pointExists = false;
            switch (currentDirection)
            {
                case Direction.North:
                    // Not exists if on northern border
                    if (currentPoint.X < columnCount - 1 && currentPoint.Y > 0)
                        if (points.Contains(new Int32Point(currentPoint.X + 1, currentPoint.Y - 1)))
                            return true;
                    break;

                case Direction.East:
                    // Not exists if on eastern border
                    if (currentPoint.Y > 0 && currentPoint.X > 0)
                        if (points.Contains(new Int32Point(currentPoint.X - 1, currentPoint.Y - 1)))
                            return true;
                    break;

                case Direction.South:
                    // Not exists if on southern border
                    if (currentPoint.X > 0 && currentPoint.Y < rowCount - 1)
                        if (points.Contains(new Int32Point(currentPoint.X - 1, currentPoint.Y + 1)))
                            return true;
                    break;

                case Direction.West:
                    // Not exists if on western border
                    if (currentPoint.Y < rowCount - 1 && currentPoint.X < columnCount - 1)
                        if (points.Contains(new Int32Point(currentPoint.X + 1, currentPoint.Y + 1)))
                            return true;
                    break;
            }
            return pointExists;


        }

        /// <summary>
        /// Checks the pixel straight ahead: North X+1, East Y−1, South X−1, West Y+1. These are the
        /// same offsets NextPoint uses for a straight step.
        /// </summary>
        private static bool FrontRightPointExists(Int32Point currentPoint, Direction currentDirection, HashSet<Int32Point> points, int columnCount, int rowCount)
        {

            bool pointExists = false;
            switch (currentDirection)
            {
                case Direction.North:
                    // Not exists if on northern border
                    if (currentPoint.X < columnCount - 1)
                        if (points.Contains(new Int32Point(currentPoint.X + 1, currentPoint.Y)))
                            return true;
                    break;

                case Direction.East:
                    // Not exists if on eastern border
                    if (currentPoint.Y > 0)
                        if (points.Contains(new Int32Point(currentPoint.X, currentPoint.Y - 1)))
                            return true;
                    break;

                case Direction.South:
                    // Not exists if on southern border
                    if (currentPoint.X > 0)
                        if (points.Contains(new Int32Point(currentPoint.X - 1, currentPoint.Y)))
                            return true;
                    break;

                case Direction.West:
                    // Not exists if on western border
                    if (currentPoint.Y < rowCount - 1)
                        if (points.Contains(new Int32Point(currentPoint.X, currentPoint.Y + 1)))
                            return true;
                    break;
            }
            return pointExists;
        }

        private static DirectionalEdge NextDirectionalEdge(Int32Point currentPoint, Edge currentEdge, Direction currentDirection, TurnDirection turnDirection)
        {
            return new DirectionalEdge(NextPoint(currentPoint, currentDirection, turnDirection), NextEdge(currentEdge, currentDirection, turnDirection), NextDirection(currentDirection, turnDirection));
           
        }

        /// <summary>
        /// A right turn keeps the current pixel, a straight step moves one pixel ahead, and a left
        /// turn moves to the diagonal pixel. These offsets mirror the two Exists checks, so the new
        /// pixel is one that was just found to exist.
        /// </summary>
        private static Int32Point NextPoint(Int32Point currentPoint, Direction currentDirection, TurnDirection turnDirection)
        {
            Int32Point point = new Int32Point();
            switch (turnDirection)
            {
                case TurnDirection.Left:
                    switch (currentDirection)
                    {
                        case Direction.North:
                            point = new Int32Point(currentPoint.X + 1, currentPoint.Y - 1);
                            break;
                        case Direction.East:
                            point = new Int32Point(currentPoint.X - 1, currentPoint.Y - 1);
                            break;
                        case Direction.South:
                            point = new Int32Point(currentPoint.X - 1, currentPoint.Y + 1);
                            break;
                        case Direction.West:
                            point = new Int32Point(currentPoint.X + 1, currentPoint.Y + 1);
                            break;
                    }
                    break;
                case TurnDirection.Ahead:
                    switch (currentDirection)
                    {
                        case Direction.North:
                            point = new Int32Point(currentPoint.X + 1, currentPoint.Y);
                            break;
                        case Direction.East:
                            point = new Int32Point(currentPoint.X, currentPoint.Y - 1);
                            break;
                        case Direction.South:
                            point = new Int32Point(currentPoint.X - 1, currentPoint.Y);
                            break;
                        case Direction.West:
                            point = new Int32Point(currentPoint.X, currentPoint.Y + 1);
                            break;
                    }
                    break;
                case TurnDirection.Right:
                    switch (currentDirection)
                    {
                        case Direction.North:
                            point = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                        case Direction.East:
                            point = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                        case Direction.South:
                            point = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;

                        case Direction.West:
                            point = new Int32Point(currentPoint.X, currentPoint.Y);
                            break;
                    }
                    break;
            }

            return point;
        }

        /// <summary>
        /// A left turn rotates the edge North→East→South→West→North, and a right turn rotates it
        /// the opposite way, which is the same mapping NextDirection applies. If the edge name does
        /// not match the direction, a message is written to the console and the edge is left
        /// unchanged.
        /// </summary>
        private static Edge NextEdge(Edge currentEdge, Direction currentDirection, TurnDirection turnDirection)
        {
            Edge nextEdge = currentEdge;
            if (turnDirection != TurnDirection.Ahead)
            {
                switch (currentEdge)
                {
                    case Edge.West:
                        if (currentDirection == Direction.West)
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
                        else Console.WriteLine( "Can only go south on a western edge");
                        break;
                    case Edge.North:
                        if (currentDirection == Direction.North)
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
                        else Console.WriteLine("Can only go east on a northern edge");
                        break;
                    case Edge.East:
                        if (currentDirection == Direction.East)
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
                        else Console.WriteLine("Can only go north on a eastern edge");
                         break;
                    case Edge.South:
                        if (currentDirection == Direction.South)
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
                        else Console.WriteLine("Can only go west on a southern edge");
                        break;

                }

            }
            return nextEdge;

        }

        /// <summary>
        /// The rotation matches NextEdge, so an edge's name and its direction stay equal along the
        /// whole trace.
        /// </summary>
        private static Direction NextDirection(Direction currentDirection, TurnDirection turnDirection)
        {
            Direction nextDirection = currentDirection;
            if (turnDirection != TurnDirection.Ahead)
            {
                switch (currentDirection)
                {
                    case Direction.North:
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
                    case Direction.East:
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
                                nextDirection = Direction.North;
                                break;
                            case TurnDirection.Right:
                                nextDirection = Direction.South;
                                break;
                        }
                        break;
                }
            }

            return nextDirection;
        }

        /// <summary>
        /// Each edge becomes a unit segment on its pixel's side at half-pixel offsets. The first
        /// edge adds both endpoints, and every later edge adds only its end, because each segment
        /// starts where the previous one ended. The result is closed, with the first point repeated
        /// last, and collinear points are kept.
        /// </summary>
        public static List<System.Windows.Point> GetRingFromDirectionalEdges (List<DirectionalEdge> edgeList)
        {
            List<System.Windows.Point> ring = new List<System.Windows.Point>(); 
            foreach (DirectionalEdge edge in edgeList)
            {
                System.Windows.Point point1 = new System.Windows.Point ();
                System.Windows.Point point2 = new System.Windows.Point();
              

                Int32Point center = edge.PixelCenter; 

                switch (edge.TravelDirection)
                {
                    case Direction.North:
                        point1 = new System.Windows.Point(center.X - 0.5, center.Y - 0.5);
                        point2 = new System.Windows.Point(center.X + 0.5, center.Y - 0.5); 
                        break;

                    case Direction.East:
                        point1 = new System.Windows.Point(center.X - 0.5, center.Y + 0.5);
                        point2 = new System.Windows.Point(center.X - 0.5, center.Y - 0.5);
                        break;

                    case Direction.South:
                        point1 = new System.Windows.Point(center.X + 0.5, center.Y + 0.5);
                        point2 = new System.Windows.Point(center.X - 0.5, center.Y + 0.5);
                        break;

                    case Direction.West:
                        point1 = new System.Windows.Point(center.X + 0.5, center.Y - 0.5);
                        point2 = new System.Windows.Point(center.X + 0.5, center.Y + 0.5);
                        break;

                }
                // For example, a single pixel at (2,3) traces East, North, West and South edges.
                // These give (1.5,3.5), (1.5,2.5), (2.5,2.5), (2.5,3.5) and (1.5,3.5).
                if (ring.Count == 0)
                {
                    ring.Add(point1);
                    ring.Add(point2);
                }
                else
                {
                    ring.Add(point2);
                }
            }
            return ring;
        }


    }
}
