using System.Collections.Generic;
using System.Windows;
using System;
using CommonLib.HelperCode;

namespace Shapes2DHelper
{

    public class PolygonMath
    {
        public static bool PointInPolygon(Polygon poly, Point point)
        {
            return PointInPolygon(poly.PolyCoords, point);
        }

        /// <summary>
        /// Crossing-number test. It counts edges that span the vertical line through the point and
        /// cross it below the point; an odd count means inside. The half-open test (&lt; at one
        /// end, &gt;= at the other) counts a vertex lying exactly at point.X once. A repeated
        /// closing point forms a zero-length edge that never spans, so open and closed rings both
        /// work. An empty list returns false.
        /// </summary>
        public static bool PointInPolygon(List<System.Windows.Point> points, Point point)
        {
            /*
             *  The function will return true if the point is inside the polygon, or
             *  false if it is not.  If the point is exactly on the edge of the polygon,
             *  then the function may return true or false.
             *
             *  Note that division by zero is avoided because the division is protected
             *  by the "if" clause which surrounds it.
             */

            int i, j = points.Count - 1;
            bool oddNodes = false;

            // j trails i and starts at the last index, so the first edge is last-to-first and the
            // ring closes implicitly.
            for ( i = 0; i < points.Count; i++)
            {
                if (points[i].X < point.X && points[j].X >= point.X ||
                    points[j].X < point.X && points[i].X >= point.X)
                {
                    if (points[i].Y + (point.X - points[i].X) / (points[j].X - points[i].X)*(points[j].Y - points[i].Y) < point.Y)
                    {
                        oddNodes = !oddNodes;
                    }
                }
                j = i;
            }

            return oddNodes;
        }

        /// <summary>
        /// Same algorithm as the list overload; the two must stay in step.
        /// </summary>
        public static bool PointInPolygon(System.Windows.Point[] points, Point point)
        {
            /*
             *  The function will return true if the point is inside the polygon, or
             *  false if it is not.  If the point is exactly on the edge of the polygon,
             *  then the function may return true or false.
             *
             *  Note that division by zero is avoided because the division is protected
             *  by the "if" clause which surrounds it.
             */

            int i, j = points.Length - 1;
            bool oddNodes = false;

            for (i = 0; i < points.Length; i++)
            {
                if (points[i].X < point.X && points[j].X >= point.X ||
                    points[j].X < point.X && points[i].X >= point.X)
                {
                    if (points[i].Y + (point.X - points[i].X) / (points[j].X - points[i].X) * (points[j].Y - points[i].Y) < point.Y)
                    {
                        oddNodes = !oddNodes;
                    }
                }
                j = i;
            }

            return oddNodes;
        }

        /// <summary>
        /// An empty listOfPoints yields true. Points lying on the boundary may count either way.
        /// </summary>
        public static bool BoundaryContainsAllPoints(List<Point> boundary, List<Point> listOfPoints)
        {
            foreach (Point currPoint in listOfPoints)
            {
                if (!PointInPolygon(boundary, currPoint))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Grows a zero-size rect from the first point, so a single point gives a zero-size rect
        /// there. Only null or empty input gives Rect.Empty.
        /// </summary>
        public static Rect BoundingBox(List<Point> points)
        {
            if (points == null || points.Count == 0)
            {
                return Rect.Empty;
            }

            Rect boundingBox = new Rect(points[0].X, points[0].Y, 0, 0);

            if (points.Count > 1)
            {
                for (int i = 1; i < points.Count; i++)
                {
                    if (points[i].X < boundingBox.X)
                    {
                        // Moving left grows Width by the shift so the right edge stays put.
                        // Example: X 2, Width 3, new X 0 gives Width 5, and the right edge stays
                        // at 5. Sizes only ever grow, which matters because Rect rejects negative
                        // sizes.
                        boundingBox.Width += (boundingBox.X - points[i].X);
                        boundingBox.X = points[i].X;
                    }
                    else if (points[i].X > boundingBox.X + boundingBox.Width)
                    {
                        boundingBox.Width = points[i].X - boundingBox.X;
                    }

                    if (points[i].Y < boundingBox.Y)
                    {
                        boundingBox.Height += (boundingBox.Y - points[i].Y);
                        boundingBox.Y = points[i].Y;
                    }
                    else if (points[i].Y > boundingBox.Y + boundingBox.Height)
                    {
                        boundingBox.Height = points[i].Y - boundingBox.Y;
                    }
                }
            }

            return boundingBox;

        }

        public static double PolygonArea(List<Point> points)
        {
            return Math.Abs(SignedPolygonArea(points));
        }

        /// <summary>
        /// Shoelace sum over an open copy, so the caller's list is untouched and a closing
        /// duplicate is ignored. The sum is positive when the vertices run counter-clockwise with Y
        /// up. Example: (0,0), (1,0), (1,1), (0,1) gives terms 0, 1, 1, 0, so the area is 2 / 2 =
        /// 1.
        /// </summary>
        public static double SignedPolygonArea(List<Point> points)
        {
            double area = 0;

            points = new List<Point>(points);
            while (points.Count > 1 && points[0] == points[points.Count - 1])
            {
                points.RemoveAt(points.Count - 1);
            }

            if (points.Count <= 1)
            {
                return 0;
            }

            int j = 0;

            for (int i = 0; i < points.Count; i++)
            {
                // The last vertex pairs with vertex 0 to close the ring.
                if (i == points.Count - 1)
                {
                    j = 0;
                }
                else
                {
                    j = i + 1;
                }

                area += points[i].X * points[j].Y - points[j].X * points[i].Y;
            }

            return area / 2;
        }

        /// <summary>
        /// Negative area means clockwise with Y pointing up. With Y pointing down, as in WPF screen
        /// coordinates, the visual sense is reversed. Input with area 0, including an empty list,
        /// returns false.
        /// </summary>
        public static bool WindingIsClockwise(List<Point> points)
        {
            if (points.Count == 0)
            {
                Console.WriteLine("dd");
            }

            if (SignedPolygonArea(points) < 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// point1-point2 is an infinite line; each polygon edge, taken from a copy, is a segment.
        /// Results follow edge order, not position along the line. A line through a vertex hits
        /// both adjacent edges. Contains drops the second copy only when both coordinates come out
        /// exactly equal.
        /// </summary>
        public static List<Point> PointsWhereLineIntersectsPolygon(Point point1, Point point2, List<Point> points)
        {
            List<Point> interectionPoints = new List<Point>();

            points = new List<Point>(points);
            while (points.Count > 1 && points[0] == points[points.Count - 1])
            {
                points.RemoveAt(points.Count - 1);
            }

            if (points.Count > 1)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    int j = i + 1;
                    if (i == points.Count - 1)
                    {
                        j = 0;
                    }

                    Point intersect = FindIntersectionOfLineWithLineSegment(point1, point2, points[i], points[j]);
                    if (!Double.IsNaN(intersect.X) && !interectionPoints.Contains(intersect))
                    {
                        interectionPoints.Add(intersect);
                    }
                }
            }

            return interectionPoints;
        }

        /// <summary>
        /// uaPa is the parameter along start1-end1 and ubPb the parameter along start2-end2. Only
        /// ubPb is range-checked, so the first pair acts as an infinite line and the second as a
        /// segment with both ends included. The NaN point means no intersection, and callers test
        /// its X.
        /// </summary>
        public static Point FindIntersectionOfLineWithLineSegment(Point start1, Point end1, Point start2, Point end2)
        {
            /*
             * Noting the equations of an intersecting pair lines are:
             * x = x1 + ua(x2 - x1)    y = y1 + ua(y2 - y1)
             * x = x3 + ub(x4 - x3)    y = y3 + ub(y4 - y3)
             * 
             * If this is the case, the two lines share the same point at the point of intersection.
             *
             * This in turn meens that the the two equations, y and x, are the same for each line.  This gives us two simultaneous equations:
             * x1 + ua(x2 - x1) = x3 + ub(x4 - x3)
             * y1 + ua(y2 - y1) = y3 + ub(y4 - y3)
             *
             * In these two equations, the only two unknowns are ua and ub.
             *
             * The denominators for the equations for ua and ub are the same, and in our code, it is referred to as demoninator.
             * As you can see from the equations, it is necessary to check if the denominator is 0, because if the denominator is 0, then the lines do not intersect.
             *
             * If you check out the equations for ua and ub, you’ll notice that they have different numerators (taking into account that numerator for both equations is divided by the denominator):
             * ua = (x4 – x3)(y1 – y3) – (y4 – y3)(x1 –x3)
             *          numerator
            * 
             * ub = (x2 – x1)(y1 – y3) – (y2 – y1)(x1 – x3)
             *          numerator
             *
             * How do I use these numbers to determine if the lines intersect?  Well, if ua and ub are in the range between 0 and 1, then they intersect - otherwise they don’t.
             */

            double denominator = (end1.X - start1.X) * (end2.Y - start2.Y) - (end1.Y - start1.Y) * (end2.X - start2.X);
            // Parallel or collinear pairs and zero-length inputs all give 0 here. Example: line
            // (0,0)-(2,0) and segment (1,-1)-(1,1) give denominator 4, ua 2 and ub 2, so both
            // parameters are 0.5 and the point is (1,0).
            if (denominator == 0)
            {
                return new Point(Double.NaN, Double.NaN);
            }

            double ua = (start1.Y - start2.Y) * (end2.X - start2.X) - (start1.X - start2.X) * (end2.Y - start2.Y);
            double uaPa = ua / denominator;

            double ub = (start1.Y - start2.Y) * (end1.X - start1.X) - (start1.X - start2.X) * (end1.Y - start1.Y);
            double ubPb = ub / denominator;

            if (ubPb < 0 || ubPb > 1)
            {
                return new Point(Double.NaN, Double.NaN);
            }

            Point intersectionPoint = new Point(
                start1.X + uaPa * (end1.X - start1.X),
                start1.Y + uaPa * (end1.Y - start1.Y)
                );

            return intersectionPoint;
        }

        public static Point FindIntersectionOfLineSegmentWithLineSegment(Point start1, Point end1, Point start2, Point end2, bool excludingEndPoints = false)
        {
            /*
             * Noting the equations of an intersecting pair lines are:
             * x = x1 + ua(x2 - x1)    y = y1 + ua(y2 - y1)
             * x = x3 + ub(x4 - x3)    y = y3 + ub(y4 - y3)
             * 
             * If this is the case, the two lines share the same point at the point of intersection.
             *
             * This in turn meens that the the two equations, y and x, are the same for each line.  This gives us two simultaneous equations:
             * x1 + ua(x2 - x1) = x3 + ub(x4 - x3)
             * y1 + ua(y2 - y1) = y3 + ub(y4 - y3)
             *
             * In these two equations, the only two unknowns are ua and ub.
             *
             * The denominators for the equations for ua and ub are the same, and in our code, it is referred to as demoninator.
             * As you can see from the equations, it is necessary to check if the denominator is 0, because if the denominator is 0, then the lines do not intersect.
             *
             * If you check out the equations for ua and ub, you’ll notice that they have different numerators (taking into account that numerator for both equations is divided by the denominator):
             * ua = (x4 – x3)(y1 – y3) – (y4 – y3)(x1 –x3)
             *          numerator
            * 
             * ub = (x2 – x1)(y1 – y3) – (y2 – y1)(x1 – x3)
             *          numerator
             *
             * How do I use these numbers to determine if the lines intersect?  Well, if ua and ub are in the range between 0 and 1, then they intersect - otherwise they don’t.
             */

            double denominator = (end1.X - start1.X) * (end2.Y - start2.Y) - (end1.Y - start1.Y) * (end2.X - start2.X);
            if (denominator == 0)
            {
                return new Point(Double.NaN, Double.NaN);
            }

            double ua = (start1.Y - start2.Y) * (end2.X - start2.X) - (start1.X - start2.X) * (end2.Y - start2.Y);
            double uaPa = ua / denominator;

            double ub = (start1.Y - start2.Y) * (end1.X - start1.X) - (start1.X - start2.X) * (end1.Y - start1.Y);
            double ubPb = ub / denominator;

            // When excludingEndPoints is set, a parameter of exactly 0 or 1 fails, so segments
            // that only touch at an end are not reported.
            if (!excludingEndPoints)
            {
                if (uaPa < 0 || uaPa > 1 || ubPb < 0 || ubPb > 1)
                {
                    return new Point(Double.NaN, Double.NaN);
                }
            }
            else
            {
                if (uaPa <= 0 || uaPa >= 1 || ubPb <= 0 || ubPb >= 1)
                {
                    return new Point(Double.NaN, Double.NaN);
                }
            }

            Point intersectionPoint = new Point(
                start1.X + uaPa * (end1.X - start1.X),
                start1.Y + uaPa * (end1.Y - start1.Y)
                );

            return intersectionPoint;
        }

        /// <summary>
        /// An open ring is closed on a copy. A list that is already closed is passed on and only
        /// read. An empty list returns false.
        /// </summary>
        public static bool RingIsSelfIntersecting(List<Point> points)
        {
            if (points.Count > 0 && points[0] != points[points.Count - 1])
            {
                points = new List<Point>(points);
                points.Add(points[0]);
            }

            return LineIsSelfIntersecting(points);

        }

        /// <summary>
        /// Checks every pair of non-adjacent segments; neighbours share a vertex and are skipped.
        /// Because the segment test excludes endpoints, mere touching is not reported. Collinear
        /// overlaps give a zero denominator and are not reported either.
        /// </summary>
        public static bool LineIsSelfIntersecting(List<Point> points)
        {
            for (int i = 0; i < points.Count - 1; i++)
            {
                for (int j = 0; j < points.Count - 1; j++)
                {
                    if (i != j && i != j + 1 && i != j - 1)
                    {
                        if (i == 0 && j == points.Count - 1)
                        {
                            continue;
                        }

                        if (j == 0 && i == points.Count - 1)
                        {
                            continue;
                        }

                        Point intersect = FindIntersectionOfLineSegmentWithLineSegment(points[i], points[i + 1], points[j], points[j + 1], true);

                        if (!Double.IsNaN(intersect.X))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The path is open: no segment joins the last point back to the first. Touching at an
        /// endpoint does not count.
        /// </summary>
        public static bool LineSegmentIntersectsPath(Point point1, Point point2, List<Point> points)
        {
            for (int i = 0; i < points.Count - 1; i++)
            {
                if (LineSegmentsIntersect(points[i], points[i + 1], point1, point2))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires 0 &lt; t &lt; 1 on both parameters. Shared endpoints, touching segments and
        /// parallel or collinear segments all return false.
        /// </summary>
        public static bool LineSegmentsIntersect(Point start1, Point end1, Point start2, Point end2)
        {
            double denominator = (end1.X - start1.X) * (end2.Y - start2.Y) - (end1.Y - start1.Y) * (end2.X - start2.X);
            if (denominator == 0)
            {
                return false;
            }

            double ua = (start1.Y - start2.Y) * (end2.X - start2.X) - (start1.X - start2.X) * (end2.Y - start2.Y);
            double uaPa = ua / denominator;

            double ub = (start1.Y - start2.Y) * (end1.X - start1.X) - (start1.X - start2.X) * (end1.Y - start1.Y);
            double ubPb = ub / denominator;

            if (uaPa <= 0 || uaPa >= 1 || ubPb <= 0 || ubPb >= 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the vertices of a square lattice with spacing gridWidth, anchored on gridCenter
        /// and turned by gridBearing, that lie inside the polygon. gridWidth must be positive. A
        /// value of 0 leads to an infinite or NaN count, and Convert.ToInt32 throws on that.
        /// </summary>
        public static List<Point> GetListOfGridVerticiesWithinPolygon(Point gridCenter, double gridWidth, double gridBearing, List<Point> polygon)
        {
            // we need to move the polygon to the grid coordinate system

            List<Point> rotatedPolygon = UnitConversions.RotatePointsAroundPoint(polygon, gridCenter, gridBearing, false);

            double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
            foreach (Point currPoint in rotatedPolygon)
            {
                xMin = Math.Min(xMin, currPoint.X);
                xMax = Math.Max(xMax, currPoint.X);

                yMin = Math.Min(yMin, currPoint.Y);
                yMax = Math.Max(yMax, currPoint.Y);
            }

            double diffLowX = gridCenter.X - xMin;
            double diffHighX = xMax - gridCenter.X;

            double diffLowY = gridCenter.Y - yMin;
            double diffHighY = yMax - gridCenter.Y;


            // Snap the extents outward to whole steps from gridCenter so the centre itself is a
            // lattice vertex. Example: centre X 10, width 5, extents 3 and 21 give diffs 7 and 11
            // and ceilings 2 and 3, so X runs from 0 to 25.
            xMin = gridCenter.X - Math.Ceiling(diffLowX / gridWidth) * gridWidth;
            xMax = gridCenter.X + Math.Ceiling(diffHighX / gridWidth) * gridWidth;
            yMin = gridCenter.Y - Math.Ceiling(diffLowY / gridWidth) * gridWidth;
            yMax = gridCenter.Y + Math.Ceiling(diffHighY / gridWidth) * gridWidth;

            // Convert.ToInt32 rounds rather than truncates, so a floating result like 4.9999999
            // still counts as 5 steps. In the example this gives 1 + 25 / 5 = 6 columns.
            int xNum = 1 + Convert.ToInt32((xMax - xMin) / gridWidth);
            int yNum = 1 + Convert.ToInt32((yMax - yMin) / gridWidth);

            List<Point> rotatedGridPoints = new List<Point>(xNum * yNum);

            for (int i = 0; i < xNum; i++)
            {
                for (int j = 0; j < yNum; j++)
                {
                    rotatedGridPoints.Add(new Point(xMin + i * gridWidth, yMin + j * gridWidth));
                }
            }
            // Now that we have the polygon in a grid, we need to see which points lie outside the polygon.  Will 
            // rotate the grid back, then eliminate all the points that are outside the polygon.

            List<Point> rotatedBackGridPoints = UnitConversions.RotatePointsAroundPoint(rotatedGridPoints, gridCenter, -1 * gridBearing, false);


            List<Point> rotatedBackGridPointsToKeep = new List<Point>();
            foreach (Point currPoint in rotatedBackGridPoints)
            {
                // Containment is tested against the original polygon after the grid is rotated
                // back. Points lying on an edge may go either way.
                if (!PointInPolygon(polygon, currPoint))
                {
                    rotatedBackGridPointsToKeep.Add(currPoint);
                }
            }

            foreach (Point currPoint in rotatedBackGridPointsToKeep)
            {
                rotatedBackGridPoints.Remove(currPoint);
            }

            return rotatedBackGridPoints;
        }

        /// <summary>
        /// The containment check comes first because it catches one ring lying wholly inside the
        /// other, which has no crossing edges. Rings that only touch at a vertex or along an edge
        /// may be reported either way.
        /// </summary>
        public static bool RingsIntersect(List<Point> ring1, List<Point> ring2)
        {
            // first check to see if either of the rings contain any of the points of the other ring

            if (RingContainsAnyPoint(ring1, ring2) || RingContainsAnyPoint(ring2, ring1))
            {
                return true;
            }

            // then check to see if any of the segments in the rings intersect

            return RingSegmentsIntersect(ring1, ring2);

        }

        public static bool RingContainsAnyPoint(List<Point> ring, List<Point> listOfPoints)
        {
            foreach (Point currPoint in listOfPoints)
            {
                if (PointInPolygon(ring, currPoint))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Works on copies, closed if needed, so the caller's rings are untouched. Both rings must
        /// be non-empty because index 0 is read. Segments that only touch at an end are not
        /// counted.
        /// </summary>
        public static bool RingSegmentsIntersect(List<Point> ring1, List<Point> ring2)
        {
            List<Point> clonedRing1 = new List<Point>(ring1.ToArray());
            List<Point> clonedRing2 = new List<Point>(ring2.ToArray());

            if (clonedRing1[0] != clonedRing1[clonedRing1.Count - 1])
            {
                clonedRing1.Add(clonedRing1[0]);
            }

            if (clonedRing2[0] != clonedRing2[clonedRing2.Count - 1])
            {
                clonedRing2.Add(clonedRing2[0]);
            }

            int i = 0, j = 0;
            Point start1, end1;

            for (i = 0; i < clonedRing1.Count - 1; i++)
            {
                start1 = clonedRing1[i];
                end1 = clonedRing1[i + 1];

                for (j = 0; j < clonedRing2.Count - 1; j++)
                {
                    Point intersect = FindIntersectionOfLineSegmentWithLineSegment(start1, end1, clonedRing2[j], clonedRing2[j + 1], true);
                    if (!Double.IsNaN(intersect.X) && !Double.IsNaN(intersect.Y))
                    {
                        return true;
                    }
                }

            }

            return false;
        }

    }
}
