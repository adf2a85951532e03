/*
 * Builds the hull from the distinct points sorted by X, then Y. One pass over that list makes the
 * lower chain; a second pass over the reversed list makes the upper chain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MapLib
{
    public static class ConvexHull
    {
        /// <summary>
        /// The convex hull of the points, counter-clockwise (monotone chain), without a repeated closing point.
        /// </summary>
        public static List<Point> GenerateConvexHull(List<Point> points)
        {
            // Fewer than three distinct points come back as they are, sorted.
            List<Point> sorted = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3)
            {
                return sorted;
            }
            List<Point> hull = new List<Point>();
            for (int pass = 0; pass < 2; pass++)
            {
                // The start index keeps the second pass from removing points of the first chain.
                int start = hull.Count;
                foreach (Point p in sorted)
                {
                    // A cross product of zero or less means a clockwise turn or a collinear point,
                    // so points lying on an edge are dropped.
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                // Each chain's last point begins the next chain, so it is removed to avoid
                // duplicates.
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            return hull;
        }

        /// <summary>
        /// Positive for a counter-clockwise turn: o(0,0), a(1,0) and b(1,1) give 1.
        /// </summary>
        private static double Cross(Point o, Point a, Point b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
