/*
 * Holds one polygon ring with its bounding box, optional inner rings, an id, name, value,
 * attribute pairs and UTM zone fields. The array and list constructors feed each point through
 * AddPoint, which grows the bounding box. CleanPolygon then drops repeated edges and a closing
 * duplicate, and the outer ring is forced clockwise, while AddInnerRing forces each inner ring
 * counterclockwise. The signed shoelace area is cached in a nullable field, which AddPoint, the
 * PolyCoords setter, AddInnerRing and a winding reversal clear.
 */
using System.Collections.Generic;
using System.Windows;
using CommonLib.HelperCode;
using System;

namespace Shapes2DHelper
{
    public class Polygon
    {
        private double xMin;
        private double yMin;
        private double xMax;
        private double yMax;

        private int _utmZone = -1;
        private string utmNs = string.Empty;

        private int _id = -1;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private double _value = double.NaN;
        public double Value
        {
            get { return _value;  }
            set { _value = value; }
        }

        public Polygon()
        {
        }

        public Polygon(List<Point> polyPoints)
        {
            PolygonExt(polyPoints.ToArray()); 
        }

        public Polygon(Point[] polyPoints)
        {
            PolygonExt(polyPoints);
        }

        public void PolygonExt(Point[] polyPoints)
        {
            foreach (Point p in polyPoints)
            {
                AddPoint(p);
            }

            CleanPolygon();
            WindingDirCW = true;  // this will be the standard used for polygons that do not have any inner rings
        }

        /// <summary>
        /// Needs at least one point, because an empty list throws at PolyCoords[0]. A point not yet
        /// kept is added. A repeat is dropped only when the point before its first kept copy equals
        /// the input point before it, that is, when that edge is already present; a repeat of the
        /// first point is kept. Example: A,B,C,A,B keeps A,B,C,A and skips the last B because edge
        /// A-B exists. The trailing A is then removed, giving A,B,C.
        /// </summary>
        private void CleanPolygon()
        {
            // remove any duplicate pointd that follow each other

            List<Point> prunedPoints = new List<Point>();
            prunedPoints.Add(PolyCoords[0]);

            for (int i = 1; i < PolyCoords.Count; i++)
            {
                if (!prunedPoints.Contains(PolyCoords[i]))
                {
                    prunedPoints.Add(PolyCoords[i]);
                }
                else
                {
                    // find the previous occurance of the point and if it has a previous point which matches, don't add it

                    if (prunedPoints.IndexOf(PolyCoords[i]) > 0)
                    {
                        if (prunedPoints[prunedPoints.IndexOf(PolyCoords[i]) - 1] != PolyCoords[i-1])
                        {
                            prunedPoints.Add(PolyCoords[i]);
                        }
                    }
                    else
                    {
                        prunedPoints.Add(PolyCoords[i]);
                    }
 
                }
            }

            // remove the last element of the polygon if it is the same as the first element

            if (prunedPoints[prunedPoints.Count - 1] == prunedPoints[0])
            {
                prunedPoints.RemoveAt(prunedPoints.Count - 1);
            }

            PolyCoords = prunedPoints;

        }


        /// <summary>
        /// Later points only widen the box. An else branch skips the maximum test only when the
        /// point set a new minimum, which cannot also be a new maximum. Clearing signedArea makes
        /// the next SignedArea read recompute it.
        /// </summary>
        public void AddPoint(System.Windows.Point point)
        {
            // if it is the first point added, set the bounding box dimensions equal to the point

            if (polyCoords == null || polyCoords.Count == 0)
            {
                xMin = point.X;
                xMax = point.X;
                yMin = point.Y;
                yMax = point.Y;
            }
            else
            {
                if (point.X < xMin)
                {
                    xMin = point.X;
                }
                else
                {
                    if (point.X > xMax)
                    {
                        xMax = point.X;
                    }
                }

                if (point.Y < yMin)
                {
                    yMin = point.Y;
                }
                else
                {
                    if (point.Y > yMax)
                    {
                        yMax = point.Y;
                    }
                }
            }

            PolyCoords.Add(point);

            signedArea = null;
        }

        /// <summary>
        /// Reverses the inner ring's points if needed to make it counterclockwise before storing
        /// it. NetArea subtracts the ring's gross area, so its sign does not matter there.
        /// </summary>
        public void AddInnerRing(Polygon innerRingPoly)
        {
            innerRingPoly.WindingDirCW = false;
            InnerRings.Add(innerRingPoly);
            signedArea = null;
        }

        public List<Polygon> InnerRings
        {
            get { return _innerRings;  }
            set { _innerRings = value; }
        }

        public double XMin
        {
            get { return xMin; }
            set { xMin = value; }
        }

        public double YMin
        {
            get { return yMin; }
            set { yMin = value; }
        }

        public double XMax
        {
            get { return xMax; }

            set { xMax = value; }

        }

        public double YMax
        {
            get { return yMax; }
            set { yMax = value; }
        }

        public Rect BoundingBox
        {

            get { return new Rect(new Point(XMin, YMin), new Point(XMax, YMax)); }
        }

        public List<Point> PolyCoords
        {
            get { return polyCoords;  }
            set
            {
                signedArea = null;
                polyCoords = value;
            }
        }

        public double GrossArea
        {
            get { return (PolyCoords.Count < 3 ? 0 : Math.Abs(SignedArea)); }
        }

        /// <summary>
        /// Returns the outer absolute area minus each inner ring's absolute area. Example: a 10 by
        /// 10 outer ring with one 2 by 2 inner ring gives 100 - 4 = 96.
        /// </summary>
        public double NetArea
        {
            get
            {
                if (PolyCoords.Count < 3)
                {
                    return 0;
                }

                if (InnerRings.Count == 0)
                {
                    return Math.Abs(SignedArea);
                }

                double innerRingsArea = 0;
                foreach (Polygon poly in InnerRings)
                {
                    innerRingsArea += poly.GrossArea;
                }

                return Math.Abs(SignedArea) - innerRingsArea;
            }
        }

        /// <summary>
        /// Computes SignedPolygonArea on first read and reuses it until a mutation clears
        /// signedArea.
        /// </summary>
        private double SignedArea
        {
            get
            {
                if (!signedArea.HasValue)
                {
                    signedArea = SignedPolygonArea();
                }

                return signedArea.Value;
            }
        }

        /// <summary>
        /// Counts stored points, so it reflects what CleanPolygon kept, and returns the count as a
        /// double.
        /// </summary>
        public double TotalNodes
        {
            get
            {
                int nodeCount = PolyCoords.Count;
                if (InnerRings.Count > 0)
                {
                    foreach (Polygon innerPoly in InnerRings)
                    {
                        nodeCount += innerPoly.PolyCoords.Count;
                    }
                }

                return nodeCount;
            }
        }

        /// <summary>
        /// Each ring is copied and closed only if its last point differs from its first. This
        /// passes the closing edge to UnitConversions.Distance without changing PolyCoords. An
        /// empty ring throws at index 0.
        /// </summary>
        public double TotalPerimeter
        {
            get
            {
                List<Point> clonedPoints = new List<Point>(PolyCoords);
                if (clonedPoints[0] != clonedPoints[clonedPoints.Count - 1])
                {
                    clonedPoints.Add(clonedPoints[0]);
                }
                double perimeterLength = UnitConversions.Distance(clonedPoints);

                if (InnerRings.Count > 0)
                {
                    foreach (Polygon innerPoly in InnerRings)
                    {
                        clonedPoints = new List<Point>(innerPoly.PolyCoords);
                        if (clonedPoints[0] != clonedPoints[clonedPoints.Count - 1])
                        {
                            clonedPoints.Add(clonedPoints[0]);
                        }
                        perimeterLength += UnitConversions.Distance(clonedPoints);
                    }
                }

                return perimeterLength;
            }
        }

        /// <summary>
        /// A negative signed area reads as clockwise, and zero or positive as counterclockwise.
        /// Setting a different direction reverses PolyCoords in place. A zero-area ring stays
        /// counterclockwise, so setting true reverses it on every set.
        /// </summary>
        public bool WindingDirCW
        {
            get {
                if (SignedArea < 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            set
            {
                if (WindingDirCW != value)
                {
                    PolyCoords.Reverse();
                    signedArea = null;
                }
            }
        }

        public double PolygonArea()
        {
            return Math.Abs(SignedPolygonArea());
        }

        /// <summary>
        /// Sums the shoelace terms over consecutive pairs, wrapping the last point to the first,
        /// then halves the total. Example: (0,0),(1,0),(1,1),(0,1) sums 0+1+1+0 = 2, giving 1, so
        /// that ring reads as counterclockwise. The result is not cached here; SignedArea caches
        /// it.
        /// </summary>
        public double SignedPolygonArea()
        {
            double area = 0;

            int j = 0;

            for (int i = 0; i < PolyCoords.Count; i++)
            {
                if (i == PolyCoords.Count - 1)
                {
                    j = 0;
                }
                else
                {
                    j = i + 1;
                }

                area += PolyCoords[i].X * PolyCoords[j].Y - PolyCoords[j].X * PolyCoords[i].Y;
            }

            return area / 2;
        }

        public List<Tuple<string, string>> Attributes { get; set; }

        public int UtmZone { 
            get { return _utmZone; }
            set { _utmZone = value; }
        }

        public string UtmNs
        {
            get { return utmNs; }
            set { utmNs = value; }
        }

        private List<Polygon> _innerRings = new List<Polygon>();
        private List<Point> polyCoords = new List<Point>();
        /// <summary>
        /// Null means the area must be recomputed on the next SignedArea read.
        /// </summary>
        private double? signedArea = null;
    }
}
