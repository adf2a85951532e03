using System;
using System.Collections.Generic;
using CommonLib.HelperCode;
using System.Windows;
using System.ComponentModel;
using System.Collections;
using Shapes2DHelper;
using System.Linq;

namespace MapLib
{
    /// <summary>
    /// Simplifies a set of polygons and their inner rings so that shared boundaries stay
    /// consistent. Each point is listed in a topology table with every component ring that contains
    /// it, and is removed from all of those rings at once. Pin points, where the set of owning
    /// rings changes, are never removed.
    /// </summary>
    public class PolygonSimplifier : INotifyPropertyChanged
    {
        public delegate void SimplificationUpdatedHandler(object sender, EventArgs e);
        public event SimplificationUpdatedHandler SimplificationUpdatedEvent;
        public delegate void ProgressHandler(object sender, int progress);
        public event ProgressHandler ProgressEvent;

        private int _originalNumberOfPoints;
        private int _currentNumberOfPoints;
        private double _dPTolerance = 10;
        private SimplificationMethods _simplificationMethod;

        /// <summary>
        /// Only stores the input. EstablishTopology must run before SimplifyPolygons, because that
        /// method copies PointTopology and the reductions read PinPoints.
        /// </summary>
        public PolygonSimplifier(List<Polygon> polygons, double dpTolerance = 10)
        {
            OriginalPolygons = polygons;
            _dPTolerance = dpTolerance;
        }

        // This is called before the simplification call and can take a lot of time and memory - it calculates the topology
        public void EstablishTopology()
        {
            // Component keys are "i" for the outer ring of polygon i and "i_j" for its inner ring
            // j. For example, polygon 2 with two holes gives "2", "2_0" and "2_1".
            // SimplifyPolygons and RemakePolygons rely on the same scheme.
            OriginalComponentPolygons = new Hashtable();

            for (int i = 0; i < OriginalPolygons.Count; i++)
            {
                OriginalComponentPolygons.Add(i.ToString(), OriginalPolygons[i]);
                for (int j = 0; j < OriginalPolygons[i].InnerRings.Count; j++)
                {
                    OriginalComponentPolygons.Add(i.ToString() + "_" + j.ToString(), OriginalPolygons[i].InnerRings[j]); 
                }
            }

            // this is the topology of the polys before simplification takes place
            FindTopology();

            // need this to be done before any geometry simplifications (otherwise won't find all of the pinpoints)
            FindPinPoints();
        }

        #region CLASS PROPERTIES

        public Hashtable OriginalComponentPolygons { get; set; }
        public Hashtable CurrentComponentPolygons { get; set; }
        public Hashtable CurrentComponentPolygonIds { get; set; }  // this is used to keep track of the original poly ids so that they are not rearranged at the end
        public Hashtable CurrentComponentPolygonValues { get; set; }  // this is used to keep track of the original poly values so that they are not rearranged at the end

        /// <summary>
        /// Maps a component key to the pin points of that ring, in ring order.
        /// </summary>
        public Hashtable PinPoints { get; set; }
        public List<Polygon> OriginalPolygons { get; set; }
        public List<Polygon> CurrentPolygons { get; set; }
        /// <summary>
        /// Maps a point, compared by exact coordinates, to the list of component keys whose rings
        /// contain it.
        /// </summary>
        public Hashtable PointTopology { get; set; }
        public Hashtable CurrentPointTopology { get; set; }

        public int OriginalNumberOfPoints
        {
            get
            {
                return _originalNumberOfPoints;
            }
            set
            {
                if (_originalNumberOfPoints != value)
                {
                    _originalNumberOfPoints = value;
                    OnPropertyChanged("OriginalNumberOfPoints");
                }
            }
        }

        public int CurrentNumberOfPoints
        {
            get
            {
                return _currentNumberOfPoints;
            }
            set
            {
                if (_currentNumberOfPoints != value)
                {
                    _currentNumberOfPoints = value;
                    OnPropertyChanged("CurrentNumberOfPoints");
                    OnPropertyChanged("PercentPointReduction");
                }
            }
        }

        public int PercentPointReduction 
        {  
            get
            {
                if (OriginalNumberOfPoints == 0) return 0;
                // Integer arithmetic truncates. For example, 1000 original points and 333 current
                // points give 100 - 33 = 67.
                return 100 - 100 * CurrentNumberOfPoints / OriginalNumberOfPoints;
            }
        }

        public SimplificationMethods SimplificationMethod
        {
            get
            {
                return _simplificationMethod;
            }
            set
            {
                if (_simplificationMethod != value)
                {
                    _simplificationMethod = value;
                    // Re-runs the whole simplification before notifying, so EstablishTopology must
                    // already have been called.
                    SimplifyPolygons();
                    OnPropertyChanged("SimplificationMethod");
                }
            }
        }

        public double DPTolerance
        {
            get
            {
                return _dPTolerance;
            }
            set
            {
                if (_dPTolerance != value)
                {
                    _dPTolerance = value;
                    SimplifyPolygons();
                    OnPropertyChanged("DPTolerance");
                }
            }
        }

        #endregion

        #region FIND TOPOLOGY

        // The topology is the set of polygons that a certain point is associated with (using the original polygons, not the optimized ones)
        private void FindTopology()
        {
            // Each point gets one entry, made by the first ring that reaches it; later rings skip
            // it. Hashtable enumeration order decides which ring that is.
            PointTopology = new Hashtable();

            // Assume that all of the rings in a poly are touching that poly, so create a list of rings in each poly
            int count = OriginalComponentPolygons.Count;
            int counter = 0;

            int currentProgress;
            int lastReportedProgress = 0;

            IDictionaryEnumerator origEnumerator = OriginalComponentPolygons.GetEnumerator();
            while (origEnumerator.MoveNext())
            {
                Polygon poly = (Polygon)origEnumerator.Value;

                // The candidates never include poly itself, so adding its own key below cannot
                // duplicate it.
                List<Polygon> possibleConnectedRings = GetPossiblyConnectedPolygons(poly);

                for (int j = 0; j < poly.PolyCoords.Count; j++)
                {
                    if (!PointTopology.ContainsKey(poly.PolyCoords[j]))
                    {
                        List<string> connectedPolys = GetListOfPolysContainingThisPoint(poly.PolyCoords[j], possibleConnectedRings);
                        connectedPolys.Add((string)origEnumerator.Key);
                        PointTopology.Add(poly.PolyCoords[j], connectedPolys);
                    }
                }

                counter += 1;
                // Integer percent: with 40 components, the 10th gives 25. A value is reported only
                // when it rises, so each percentage is sent at most once.
                currentProgress = Convert.ToInt32((100 * counter) / count);
                if ((currentProgress > lastReportedProgress) && ProgressEvent != null)
                {
                    ProgressEvent(this, currentProgress);
                    lastReportedProgress = currentProgress;
                }
            }
        }

        private List<string> GetListOfPolysContainingThisPoint(Point point, List<Polygon> candidatePolys)
        {
            List<string> containingPolys = new List<string>();

            for (int i = 0; i < candidatePolys.Count; i++)
            {
                // Matching is by exact coordinates, so neighbouring rings are only linked where
                // their shared vertices are identical.
                if (candidatePolys[i].PolyCoords.Contains(point))
                {
                    containingPolys.Add(GetKeyOfComponentPolygon(candidatePolys[i], OriginalComponentPolygons));
                }
            }

            return containingPolys;
        }

        private string GetKeyOfComponentPolygon(Polygon poly, Hashtable componentPolygons)
        {
            IDictionaryEnumerator origEnumerator = componentPolygons.GetEnumerator();
            while (origEnumerator.MoveNext())
            {
                Polygon compPoly = (Polygon)origEnumerator.Value;
                if (compPoly == poly) return origEnumerator.Key.ToString();
            }

            return "something screwed up in GetKeyOfComponentPolygon()";
        }

        /// <summary>
        /// Gets a subset of the polygons to search for associations with points in the main polygon - 
        /// this is to cut down on the execution time that comes from comparing against all of the polygons in the dataset
        /// </summary>
        /// <param name="poly"></param>
        /// <returns></returns>
        private List<Polygon> GetPossiblyConnectedPolygons(Polygon poly)
        {
            List<Polygon> polysSubset = new List<Polygon>();

            IDictionaryEnumerator origEnumerator = OriginalComponentPolygons.GetEnumerator();
            while (origEnumerator.MoveNext())
            {
                Polygon poly2 = (Polygon)origEnumerator.Value;

                if (poly2 != poly)
                {
                    // Does the bounding box of the test poly intersect the bounding box of the original poly?
                    if (!Rect.Intersect(poly2.BoundingBox, poly.BoundingBox).IsEmpty) polysSubset.Add(poly2);
                }
            }

            return polysSubset;
        }
        #endregion

        #region PIN POINTS

        /// <summary>
        /// A pin point is where the set of owning rings changes along a ring. With more owners than
        /// the previous point, the current point starts a shared stretch. With fewer, the previous
        /// point ended one. With equal counts but different sets, both are pinned.
        /// </summary>
        private void FindPinPoints()
        {
            HashSet<Point> pinPointsSet = new HashSet<Point>();
            PinPoints = new Hashtable();

            List<string> current;
            List<string> next;

            IDictionaryEnumerator compEnumerator = OriginalComponentPolygons.GetEnumerator();
            while (compEnumerator.MoveNext())
            {
                Polygon poly = (Polygon)compEnumerator.Value;

                // Despite its name, next holds the owners of the previous point. It starts at the
                // last point because that point comes before index 0 in the closed ring. The ring
                // needs at least one point.
                next = (List<string>)PointTopology[poly.PolyCoords[poly.PolyCoords.Count - 1]];

                for (int i = 0; i < poly.PolyCoords.Count; i++)
                {
                    current = (List<string>)PointTopology[poly.PolyCoords[i]];

                    if (!AreSame(current, next))
                    {
                        if (current.Count > next.Count)
                        {
                            if (!pinPointsSet.Contains(poly.PolyCoords[i])) pinPointsSet.Add(poly.PolyCoords[i]);
                        }
                        else if (current.Count < next.Count)
                        {
                            if (i == 0) // point at index 0 needs to be treated differently since it is actually the last point in the array
                            {
                                if (!pinPointsSet.Contains(poly.PolyCoords[poly.PolyCoords.Count - 1])) pinPointsSet.Add(poly.PolyCoords[poly.PolyCoords.Count - 1]);
                            }
                            else
                            {
                                if (!pinPointsSet.Contains(poly.PolyCoords[i - 1])) pinPointsSet.Add(poly.PolyCoords[i - 1]);
                            }

                        }
                        else
                        {
                            if (!pinPointsSet.Contains(poly.PolyCoords[i])) pinPointsSet.Add(poly.PolyCoords[i]);
                            if (i == 0)
                            {
                                if (!pinPointsSet.Contains(poly.PolyCoords[poly.PolyCoords.Count - 1])) pinPointsSet.Add(poly.PolyCoords[poly.PolyCoords.Count - 1]);
                            }
                            else
                            {
                                if (!pinPointsSet.Contains(poly.PolyCoords[i - 1])) pinPointsSet.Add(poly.PolyCoords[i - 1]);
                            }
                        }
                    }

                    next = current;
                }
            }

            // A point pinned through any ring becomes a pin in every ring that contains it, so
            // rings sharing a boundary keep the same fixed ends.
            compEnumerator = OriginalComponentPolygons.GetEnumerator();
            while (compEnumerator.MoveNext())
            {
                List<Point> pins = new List<Point>();
                Polygon poly = (Polygon)compEnumerator.Value;

                for (int i = 0; i < poly.PolyCoords.Count; i++)
                {
                    if (pinPointsSet.Contains(poly.PolyCoords[i])) pins.Add(poly.PolyCoords[i]);
                }

                PinPoints.Add((string)compEnumerator.Key, pins);
            }
        }

        /// <summary>
        /// Compares equal-length key lists regardless of order.
        /// </summary>
        private bool AreSame(List<string> List1, List<string> List2)
        {
            if (List1.Count != List2.Count) return false;
            for (int i = 0; i < List1.Count; i++)
            {
                if (!List2.Contains(List1[i]) | !List1.Contains(List2[i])) return false;
            }
            return true;
        }

        #endregion

        #region MAIN SIMPLIFICATION METHODS

        /// <summary>
        /// Each pass replaces every interior point, except pins, with the 1/4, 1/2, 1/4 weighted
        /// mean of itself and its neighbours. Updates happen in place, so each point sees its
        /// already-smoothed predecessor. For example, (0,0), (4,4), (8,0) moves the middle point to
        /// (4,2). The first and last points are never moved.
        /// </summary>
        private void SmoothRings(int smoothStrength = 5)
        {
            IDictionaryEnumerator currentEnumerator = CurrentComponentPolygons.GetEnumerator();
            Hashtable newComponentPolygons = new Hashtable();
            while (currentEnumerator.MoveNext())
            {
                List<Point> pins = (List<Point>)PinPoints[(string)currentEnumerator.Key];
                Polygon poly = (Polygon)currentEnumerator.Value;
                string key = (string)currentEnumerator.Key;

                Point[] ptArray = poly.PolyCoords.ToArray();

                for (int i = 0; i < smoothStrength; i++)
                {
                    for (int j = 1; j < ptArray.Length - 1; j++)
                    {
                        if (!pins.Contains(ptArray[j])) ptArray[j] = new Point(ptArray[j - 1].X * 0.25 + ptArray[j].X * 0.5 + ptArray[j + 1].X * 0.25, ptArray[j - 1].Y * 0.25 + ptArray[j].Y * 0.5 + ptArray[j + 1].Y * 0.25);
                    }
                }

                // The topology is keyed by coordinates, so moved points must be re-keyed or later
                // removals will not find them.
                for (int i = 0; i < poly.PolyCoords.Count; i++)
                {
                    List<string> temp = (List<string>)CurrentPointTopology[poly.PolyCoords[i]];
                    CurrentPointTopology.Remove(poly.PolyCoords[i]);
                    CurrentPointTopology.Add(ptArray[i], temp);
                }

                poly.PolyCoords = ptArray.ToList<Point>();
                newComponentPolygons.Add(key, poly);
            }

            CurrentComponentPolygons = newComponentPolygons;
        }

        /// <summary>
        /// Removal goes through RemovePointFromAll, so a shared point leaves every ring listed for
        /// it and neighbours stay in step.
        /// </summary>
        private void RemoveXYColinearPoints()
        {
            // Remove points that are compltely devoid of enough information to help their original poly
            IDictionaryEnumerator currentEnumerator = CurrentComponentPolygons.GetEnumerator();
            // RemovePointFromAll edits the rings' point lists but not this hashtable, so the
            // enumeration stays valid.
            while (currentEnumerator.MoveNext())
            {
                List<Point> pins = (List<Point>)PinPoints[(string)currentEnumerator.Key];
                Polygon poly = (Polygon)currentEnumerator.Value;
                string key = (string)currentEnumerator.Key;
  
                List<Point> redundantPoints = LineSimplifier.FindXYColinearPointsInRing(poly.PolyCoords);
                for (int i = 0; i < redundantPoints.Count; i++)
                {
                    if (!pins.Contains(redundantPoints[i])) RemovePointFromAll(redundantPoints[i]);   
                }
            }
        }

        private void DouglasPeuckerReduce()
        {
            // Remove points that are compltely devoid of enough information to help their original poly
            IDictionaryEnumerator currentEnumerator = CurrentComponentPolygons.GetEnumerator();
            List<Point> redundantPoints;

            while (currentEnumerator.MoveNext())
            {
                List<Point> pins = (List<Point>)PinPoints[(string)currentEnumerator.Key];
                Polygon poly = (Polygon)currentEnumerator.Value;
                string key = (string)currentEnumerator.Key;

                redundantPoints = NonRequiredPoints(poly.PolyCoords, pins);
                for (int i = 0; i < redundantPoints.Count; i++)
                {
                    if (!pins.Contains(redundantPoints[i])) RemovePointFromAll(redundantPoints[i]);
                }
            }
        }

        /// <summary>
        /// Cuts the ring at its pins into stretches running from one pin to the next, inclusive of
        /// both pins. Douglas-Peucker runs on each stretch with DPTolerance, and the method returns
        /// every point dropped from any stretch. Two pins are ensured so that each stretch is an
        /// open line.
        /// </summary>
        private List<Point> NonRequiredPoints(List<Point> polyPoints, List<Point> pinPoints)
        {
            int startingIndex;
            int nextIndex;

            // check to see if the ring has a pin point or does not have a center point
            if (pinPoints.Count == 0)
            {
                // add in the point at the 0 index, plus another in the opposite direction to cut the ring into two parts
                pinPoints.Add(polyPoints[0]);
                // For a 10-point ring this pins indices 0 and 5. The list is the one held in
                // PinPoints, so added points remain pins in later runs.
                pinPoints.Add(polyPoints[polyPoints.Count / 2]);

            }

            // if there is only one pin point, add another because it will not affect the topology but will keep 2 junctions in the ring
            else if (pinPoints.Count == 1)
            {
                startingIndex = polyPoints.IndexOf(pinPoints[0]);
                // The added pin sits halfway round the ring. For example, with 10 points and a pin
                // at 7: 7 + 5 = 12, which wraps to 2.
                nextIndex = startingIndex + (polyPoints.Count / 2);

                if (nextIndex > (polyPoints.Count - 1))
                {
                    nextIndex = nextIndex - polyPoints.Count;
                }

                pinPoints.Add(polyPoints[nextIndex]);
            }

            List<List<Point>> subSetsOfNonPinPoints = new List<List<Point>>();

            // store the index of a pinpoint found in the polygon - use this as the first point considered for deletion
            int initialStartIndex = polyPoints.IndexOf(pinPoints[0]);
            startingIndex = initialStartIndex;
            nextIndex = initialStartIndex;

            // keep track when we are back to the first pinpoint
            List<Point> tempList = new List<Point>();
            bool bRunning = true;

            // Visits each index once around the ring. A stretch is closed whenever the next point
            // is a pin, and the loop stops on returning to the first pin. With pins at 0 and 5 in
            // 10 points, the stretches are 0..5 and 5..9,0.
            while (bRunning)
            {
                tempList.Add(polyPoints[startingIndex]);

                nextIndex = startingIndex + 1;
                if (nextIndex > (polyPoints.Count - 1))
                {
                    nextIndex = 0;
                }

                // take lists of points between pinpoints into account and run the doubglas peucker methods on these points
                if (pinPoints.Contains(polyPoints[nextIndex]))
                {
                    tempList.Add(polyPoints[nextIndex]);
                    subSetsOfNonPinPoints.Add(tempList);
                    tempList = new List<Point>();
                }

                if (nextIndex == initialStartIndex) bRunning = false;
                startingIndex = nextIndex;
            }

            List<Point> nonPinsToRemove = new List<Point>();

            for (int i = 0; i < subSetsOfNonPinPoints.Count; i++)
            {
                List<Point> RDPReducedList = LineSimplifier.DouglasPeuckerReduction(subSetsOfNonPinPoints[i], DPTolerance);
                foreach (Point point in subSetsOfNonPinPoints[i])
                {
                    if (!RDPReducedList.Contains(point))
                    {
                        if (!nonPinsToRemove.Contains(point)) nonPinsToRemove.Add(point);
                    }
                }
            }
            return nonPinsToRemove;
        }

        #endregion

        /// <summary>
        /// Dissolve the points at the connection of two polygons
        /// </summary>
        /// <param name="point"></param>
        private void RemovePointFromAll(Point point)
        {
            // The point must still have an entry in CurrentPointTopology. It is removed from every
            // ring owning it, including repeated occurrences, and its topology entry is then
            // dropped.
            List<string> keys = (List<string>)CurrentPointTopology[point];

            for (int j=0; j<keys.Count; j++)
            {
                Polygon poly = (Polygon)CurrentComponentPolygons[keys[j]];
                List<Point> ptList = poly.PolyCoords;
                ptList.RemoveAll(delegate(Point x) { return x == point; });
            }

            CurrentPointTopology.Remove(point);
        }

        #region UTILITY FUNCTIONS

        // creates a copy of a point topology hashtable, duplicating the list of polygon keys held for each point
        private void CopyHash(Hashtable src, out Hashtable dst)
        {
            // The key lists are duplicated so that removals during one run never alter
            // PointTopology, which every run starts from.
            dst = new Hashtable();

            IDictionaryEnumerator srcEnumerator = src.GetEnumerator();
            while (srcEnumerator.MoveNext())
            {
                List<string> keys = srcEnumerator.Value as List<string>;
                dst.Add(srcEnumerator.Key, keys != null ? new List<string>(keys) : srcEnumerator.Value);
            }
        }

        // This is needed for rendering, DrawingContexts cannot be passed to another thread and this function provides a workaround that duplicates useful information
        public List<Polygon> SimplifyPolygonsImmediate(double tolerance)
        {
            _simplificationMethod = SimplificationMethods.Combinatorial_Reduction2_DPR; // set to this to avoid an unecessary extra call to SimplifyPolygons()...
            if (DPTolerance != tolerance)
            {      
                DPTolerance = tolerance; // will also execute a call to SimplifyPolygons(); // immediately simplify the polygon shapes
            }
            else
            {
                SimplifyPolygons();
            }

            // Rebuilds the polygon list from the simplified component rings.
            return RemakePolygons();
        }

        // Main simplification method
        public void SimplifyPolygons()
        {
            // Every run starts from fresh copies of the original polygons and topology, so
            // successive tolerance changes do not compound.
            CurrentPolygons = CopyPolygonList(OriginalPolygons);

            CurrentComponentPolygonIds = new Hashtable();
            CurrentComponentPolygonValues = new Hashtable();

            Hashtable newHash = new Hashtable();
            CopyHash(PointTopology, out newHash);
            CurrentPointTopology = newHash;

            // These keys must match the ones made in EstablishTopology, because the topology lists
            // and PinPoints refer to them.
            CurrentComponentPolygons = new Hashtable();
            for (int i = 0; i < CurrentPolygons.Count; i++)
            {
                CurrentComponentPolygons.Add(i.ToString(), CurrentPolygons[i]);
                CurrentComponentPolygonIds.Add(i.ToString(), CurrentPolygons[i].Id);
                CurrentComponentPolygonValues.Add(i.ToString(), CurrentPolygons[i].Value);

                for (int j = 0; j < CurrentPolygons[i].InnerRings.Count; j++)
                {
                    CurrentComponentPolygons.Add(i.ToString() + "_" + j.ToString(), CurrentPolygons[i].InnerRings[j]);
                }
            }

            switch (SimplificationMethod)
            {
                case SimplificationMethods.No_Reduction:
                    CurrentComponentPolygons = new Hashtable();
                    break;
                case SimplificationMethods.Combinatorial_Reduction1_XYC:
                    RemoveXYColinearPoints();
                    break;
                case SimplificationMethods.Combinatorial_Reduction2_DPR:
                    // A zero tolerance leaves the copies untouched; even colinear points are kept.
                    if (DPTolerance == 0) break;
                    // The colinear pass runs first, so Douglas-Peucker works on fewer points.
                    RemoveXYColinearPoints();
                    DouglasPeuckerReduce();
                    break;
                default:
                    break;
            }

            if (SimplificationUpdatedEvent != null) SimplificationUpdatedEvent(this, new EventArgs());
        }    

        // This is slow and should not need to be used - its existence represents a methodological shortcoming  
        public List<Polygon> RemakePolygons()
        {
            List<Polygon> polys = new List<Polygon>();

            // Relies on each outer key sorting ahead of its own "i_j" keys, so that an inner ring
            // attaches to the last outer ring kept.
            SortedList<string, Polygon> sortPolys = new SortedList<string, Polygon>();

            IDictionaryEnumerator newPolysEnumerator = CurrentComponentPolygons.GetEnumerator();
            while (newPolysEnumerator.MoveNext())
            {
                sortPolys.Add((string)newPolysEnumerator.Key, (Polygon)newPolysEnumerator.Value);
            }

            int currentOuterRingIndex = -1;

            for (int i = 0; i < sortPolys.Count; i++)
            {
                if (sortPolys.Keys[i].Contains("_"))
                {
                    // Inner rings with no positive area are dropped. So are inner rings whose
                    // outer ring was dropped, since the index is then -1.
                    if (sortPolys[sortPolys.Keys[i]].GrossArea > 0 && currentOuterRingIndex >= 0)
                    {
                        polys[currentOuterRingIndex].AddInnerRing(sortPolys[sortPolys.Keys[i]]);
                    }
                }
                else
                {
                    currentOuterRingIndex = -1;
                    if (sortPolys.Values[i].GrossArea > 0)
                    {
                        polys.Add(new Polygon(sortPolys.Values[i].PolyCoords));
                        // Id and Value come from the tables filled in SimplifyPolygons. The key
                        // must be an outer key present there.
                        polys[polys.Count - 1].Id = (int)CurrentComponentPolygonIds[sortPolys.Keys[i]];
                        polys[polys.Count - 1].Value = (double)CurrentComponentPolygonValues[sortPolys.Keys[i]];
                        currentOuterRingIndex = polys.Count - 1;
                    }
                }
            }

            CurrentPolygons = polys;

            return polys;
        }

        /// <summary>
        /// The point lists are copied, so removals during simplification never touch
        /// OriginalPolygons.
        /// </summary>
        private List<Polygon> CopyPolygonList(List<Polygon> polys)
        {
            List<Polygon> newPolys = new List<Polygon>();
            for (int i = 0; i < polys.Count; i++)
            {
                Polygon newPoly = new Polygon(new List<Point>(polys[i].PolyCoords));
                newPoly.Id = polys[i].Id;
                newPoly.Value = polys[i].Value;

                for (int j = 0; j < polys[i].InnerRings.Count; j++)
                {
                    Polygon newInnerRing = new Polygon(new List<Point>(polys[i].InnerRings[j].PolyCoords));
                    newPoly.AddInnerRing(newInnerRing);
                }
                newPolys.Add(newPoly);
            }

            return newPolys;
        }

        #endregion

        #region DEBUG

        // Prints out all of the points in each polygon in the component polygon list (Used to check the order of points in the simplified polygon list)
        private void DebugListComponentPolygons()
        {
            Console.WriteLine("DebugListComponentPolygons");

            IDictionaryEnumerator origEnumerator = CurrentComponentPolygons.GetEnumerator();
            while (origEnumerator.MoveNext())
            {
                Polygon poly = (Polygon)origEnumerator.Value;
                foreach(Point point in poly.PolyCoords)
                {
                    Console.WriteLine(point.X + "," + point.Y);
                }
                Console.WriteLine("");
            }
        }
        #endregion

        #region PROPERTY CHANGED
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
