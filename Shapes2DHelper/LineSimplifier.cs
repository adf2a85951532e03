/*
 * Reduces point paths and rings. DouglasPeuckerRingReduction opens a closed ring and runs
 * DouglasPeuckerReduction, whose recursive overload keeps the farthest point of each span beyond
 * the tolerance, measured by PerpendicularDistance. It then tests whether the last kept point can
 * go across the seam, and closes the ring again. The colinear helpers flag middle points that
 * share a rounded X or Y with their neighbours, and the Remove methods delete those points from
 * the caller's list in place.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Shapes2DHelper
{
    public class LineSimplifier
    {
        /// <summary>
        /// Opening the ring changes the caller's list. If fewer than four points remain, the ring
        /// is only reclosed and the same list is returned: [A,B,C,A] stays [A,B,C,A] and [A]
        /// becomes [A,A].
        /// </summary>
        public static List<Point> DouglasPeuckerRingReduction(List<Point> points, double tolerance)
        {
            if (points == null || points.Count == 0)
            {
                return points;
            }

            while (points.Count > 1 && points[0] == points[points.Count - 1])
            {
                points.RemoveAt(points.Count - 1);
            }

            if (points.Count < 4)
            {
                points.Add(points[0]);
                return points;
            }

            // With at least four points, this returns a new list of the two ends and the split
            // points in path order.
            points = DouglasPeuckerReduction(points, tolerance);

            // The last kept point is an anchor of the reduction, so it is tested here against the
            // seam. If the triple second-last, last, first reduces to two points, the last point
            // lies within tolerance of the chord to the first and is removed. With three or fewer
            // points this step is skipped, which keeps a triangle.
            if (points.Count > 3)
            {
                List<System.Windows.Point> testList = new List<Point> { points[points.Count - 2], points[points.Count - 1], points[0] };
                List<System.Windows.Point> testResult = DouglasPeuckerReduction(testList, tolerance);
                if (testResult.Count < 3)
                {
                    points.RemoveAt(points.Count - 1);
                }

            }

            points.Add(points[0]);

            return points;
        }

        /// <summary>
        /// Fewer than three points return the same list object. Otherwise a new list is built from
        /// the kept indices, and Points is left unchanged.
        /// </summary>
        public static List<Point> DouglasPeuckerReduction(List<Point> Points, double tolerance)
        {
            if (Points == null || Points.Count < 3)
                return Points;

            Int32 firstPoint = 0;
            Int32 lastPoint = Points.Count - 1;
            List<Int32> pointIndexsToKeep = new List<Int32>();

            // Note - if the first and last points of the polygon are one and the same, then the last
            // point should be eliminated.

            while (lastPoint > firstPoint && Points[firstPoint].Equals(Points[lastPoint]))
            {
                lastPoint--;
            }

            //Add the first and last index to the keepers
            pointIndexsToKeep.Add(firstPoint);
            pointIndexsToKeep.Add(lastPoint);

            int depth = 0;

            // Split indices arrive in discovery order, so the sort below restores path order.
            // Example with tolerance 1: (0,0),(1,0.1),(2,5),(3,0) adds index 2 after indices 0 and
            // 3. The point (1,0.1) is 0.89 from the chord to (2,5), so the result is
            // (0,0),(2,5),(3,0).
            DouglasPeuckerReduction(Points, firstPoint, lastPoint, tolerance, ref pointIndexsToKeep, depth);

            List<System.Windows.Point> returnPoints = new List<Point>();
            pointIndexsToKeep.Sort();


            foreach (int index in pointIndexsToKeep)
            {
                returnPoints.Add(Points[index]);
            }

            return returnPoints;
        }


        /// <summary>
        ///See http://www2.dcs.hull.ac.uk/CISRG/projects/Royal-Society/tutorial_html/tutorial8.html for a deailed explanation
        /// </summary>
        private static void DouglasPeuckerReduction(List<Point> points, Int32 firstPoint, Int32 lastPoint, Double tolerance, ref List<Int32> pointIndexsToKeep, int depth)
        {
            depth++;

            Double maxDistance = 0;
            Int32 indexFarthest = 0;

            for (Int32 index = firstPoint; index < lastPoint; index++)
            {
                Double distance = PerpendicularDistance(points[firstPoint], points[lastPoint], points[index]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    indexFarthest = index;
                }
            }

            // Only a distance strictly above the tolerance splits the span, so a point exactly at
            // the tolerance is dropped. Both halves share indexFarthest as an end, so each split
            // index is added only once.
            if (maxDistance > tolerance && indexFarthest != 0)
            {
                pointIndexsToKeep.Add(indexFarthest);

                DouglasPeuckerReduction(points, firstPoint, indexFarthest, tolerance, ref  pointIndexsToKeep, depth);
                DouglasPeuckerReduction(points, indexFarthest, lastPoint, tolerance, ref pointIndexsToKeep, depth);
            }
        }


        /// <summary>
        /// Gives the distance from Point to the line through Point1 and Point2, as twice the
        /// triangle area divided by the base. Example: (0,0), (4,0) and (2,3) give area 6, base 4
        /// and height 3. A point equal to either end returns 0, which gives the span ends zero
        /// distance in the scan.
        /// </summary>
        public static double PerpendicularDistance(System.Windows.Point Point1, System.Windows.Point Point2, System.Windows.Point Point)
        {
            if (Point1 == Point || Point2 == Point)
            {
                return 0;
            }

            //Area = |(1/2)(x1y2 + x2y3 + x3y1 - x2y1 - x3y2 - x1y3)|   *Area of triangle
            //Base = sqrt((x1-x2)²+(y1-y2)²)                            *Base of Triangle*
            //Area = .5*Base*H                                          *Solve for height
            //Height = Area/.5/Base

            Double area = Math.Abs(.5 * (Point1.X * Point2.Y + Point2.X * Point.Y + Point.X * Point1.Y - Point2.X * Point1.Y - Point.X * Point2.Y - Point1.X * Point.Y));
            Double bottom = Math.Sqrt(Math.Pow(Point1.X - Point2.X, 2) + Math.Pow(Point1.Y - Point2.Y, 2));
            Double height = area / bottom * 2;

            return height;
        }

        /// <summary>
        /// Removal is by value, so every entry equal to a flagged point is removed from the
        /// caller's list, wherever it sits.
        /// </summary>
        public static System.Collections.Generic.List<System.Windows.Point> RemoveColinearPointsFromLine(System.Collections.Generic.List<System.Windows.Point> points)
        {
            List<System.Windows.Point> colinearPoints = FindXYColinearPointsInLine(points);

            if (colinearPoints.Count > 0)
            {
                points.RemoveAll(elem => colinearPoints.Contains(elem));
            }

            return points;
        }

        /// <summary>
        /// Opening the ring lets the seam triple be tested. If any closing copy was removed, the
        /// first point is appended once afterwards. A list of one point or none is returned
        /// untouched.
        /// </summary>
        public static System.Collections.Generic.List<System.Windows.Point> RemoveColinearPointsFromRing(System.Collections.Generic.List<System.Windows.Point> points)
        {
            Boolean lastPointDuplicated = false;

            if (points.Count > 1)
            {
                while (points.Count > 1 && points[0] == points[points.Count - 1])
                {
                    points.RemoveAt(points.Count - 1);
                    lastPointDuplicated = true;
                }

                List<System.Windows.Point> colinearPoints = FindXYColinearPointsInRing(points);

                if (colinearPoints.Count > 0)
                {
                    points.RemoveAll(elem => colinearPoints.Contains(elem));
                }

                if (lastPointDuplicated)
                {
                    points.Add(points[0]);
                }
            }

            

            return points;
        }

        /// <summary>
        /// Detects only axis-aligned runs: a middle point is flagged when it and both neighbours
        /// share X, or share Y, at two decimals. i stays on the last unflagged point, so the next
        /// test spans over a flagged one. The last pass wraps the end to index 0, and index 0 is
        /// never tested as a middle. Example: (0,0),(1,0),(2,0),(2,2) flags only (1,0).
        /// </summary>
        public static System.Collections.Generic.List<System.Windows.Point> FindXYColinearPointsInRing(System.Collections.Generic.List<System.Windows.Point> points)
        {
            System.Collections.Generic.List<System.Windows.Point> colinearPoints = new System.Collections.Generic.List<System.Windows.Point>();

            if (points.Count < 3)
            {
                return colinearPoints;
            }

            int i = 0, j = 0;
            System.Windows.Point start, mid, end;

            Boolean atTheEnd = false;
            while (!atTheEnd)
            {
                j = j + 1;
                int k = j + 1;
                if (k > points.Count - 1)
                {
                    k = 0;
                    atTheEnd = true;
                }

                start = points[i];
                mid = points[j];
                end = points[k];

                if ((Math.Round(start.X, 2) == Math.Round(mid.X, 2) && Math.Round(mid.X, 2) == Math.Round(end.X, 2)) ||
                    (Math.Round(start.Y, 2) == Math.Round(mid.Y, 2) && Math.Round(mid.Y, 2) == Math.Round(end.Y, 2)))
                {
                    colinearPoints.Add(mid);
                }
                else
                {
                    i = j;
                }
            }

            return colinearPoints;
        }

        /// <summary>
        /// Runs the ring test without the wrap, so the first and last points are never flagged.
        /// </summary>
        public static System.Collections.Generic.List<System.Windows.Point> FindXYColinearPointsInLine(System.Collections.Generic.List<System.Windows.Point> points)
        {
            System.Collections.Generic.List<System.Windows.Point> colinearPoints = new System.Collections.Generic.List<System.Windows.Point>();

            if (points.Count < 3)
            {
                return colinearPoints;
            }

            int i = 0, j = 0;
            System.Windows.Point start, mid, end;

            while (true)
            {
                j = j + 1;
                int k = j + 1;
                if (k > points.Count - 1)
                {
                    break;
                }

                start = points[i];
                mid = points[j];
                end = points[k];

                if ((Math.Round(start.X, 2) == Math.Round(mid.X, 2) && Math.Round(mid.X, 2) == Math.Round(end.X, 2)) ||
                    (Math.Round(start.Y, 2) == Math.Round(mid.Y, 2) && Math.Round(mid.Y, 2) == Math.Round(end.Y, 2)))
                {
                    colinearPoints.Add(mid);
                }
                else
                {
                    i = j;
                }
            }

            return colinearPoints;
        }
    }
}
