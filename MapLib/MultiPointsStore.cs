using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib.HelperCode;
using System.Windows;
using TwoDTree.Double;
using System.Runtime.Serialization;
using CommonLib.HelperCode.Extensions;

namespace MapLib
{
    /// <summary>
    /// Only the points, the UTM settings, the Z names and the data indexes are serialized. The
    /// statistics and the search tree are rebuilt lazily from Points after loading.
    /// </summary>
    [DataContract]
    public class MultiPointsStore
    {
        private List<MultiXYZPoint<double>> _points = new List<MultiXYZPoint<double>>();
        /// <summary>
        /// Get the list of x,y,z points. Setting a new list will clear the current list and the 2d tree, and call AddPoint for each new point in the set.
        /// </summary>
        [DataMember]
        public List<MultiXYZPoint<double>> Points
        {
            get
            {
                return _points;
            }
            set
            {
                // Deserialization skips field initializers, so the backing list can be null here.
                if (_points == null)
                {
                    _points = new List<MultiXYZPoint<double>>();
                }
                else
                {
                    _points.Clear();
                }
                PointsTwoDTree = null; // Set null so it gets recreated when new points are added
                // These stay as empty statistics only if the new set adds no point. Each accepted
                // point sets them to null again so they are recomputed on demand.
                XStats = new DataStatistics();
                YStats = new DataStatistics();
                ZStats = new List<DataStatistics>();

                foreach (var point in value)
                {
                    // Points with any NaN Z value are dropped here, so NumberOfPoints can end up
                    // smaller than the size of the assigned set.
                    AddPointMultiXYZPoint(point);
                }
            }
        }

        /// <summary>
        /// Get the number of points in the cloud. Read only.
        /// </summary>
        public int NumberOfPoints
        {
            get
            {
                return Points.Count;
            }
        }


        private int _uTMZone = -1;
        /// <summary>
        /// Get or set the UTM zone that this point data is in. Zero means not UTM.
        /// </summary>
        [DataMember]
        public int UTMZone
        {
            get
            {
                return _uTMZone;
            }
            set
            {
                _uTMZone = value;
            }
        }

        private string _uTMNS = "N";
        /// <summary>
        /// Specify if the UTM zone is in the northern ("N") or southern ("S") hemisphere.
        /// </summary>
        [DataMember]
        public string UTMNS
        {
            get
            {
                return _uTMNS;
            }
            set
            {
                _uTMNS = value;
            }
        }

        private DataStatistics _xStats;
        [IgnoreDataMember]
        public DataStatistics XStats
        {
            get
            {
                // Null means stale, so the statistics are recomputed from every point in Points.
                // The first point seeds both bounds, and an empty store leaves Count at zero.
                if (_xStats == null)
                {
                    _xStats = new DataStatistics();
                    foreach (var item in Points)
                    {
                        if (_xStats.Count == 0)
                        {
                            _xStats.Maximum = item.X;
                            _xStats.Minimum = item.X;
                        }
                        else
                        {
                            _xStats.Maximum = Math.Max(item.X, _xStats.Maximum);
                            _xStats.Minimum = Math.Min(item.X, _xStats.Minimum);
                        }

                        _xStats.Count++;
                        _xStats.Sum += item.X;
                        _xStats.SumOfSquares += Math.Pow(item.X, 2);
                    }
                }
                return _xStats;
            }
            set
            {
                _xStats = value;
            }
        }

        private DataStatistics _yStats;
        [IgnoreDataMember]
        public DataStatistics YStats
        {
            get
            {
                // This uses the same lazy recomputation as XStats, over the Y values.
                if (_yStats == null)
                {
                    _yStats = new DataStatistics();
                    foreach (var item in Points)
                    {
                        if (_yStats.Count == 0)
                        {
                            _yStats.Maximum = item.Y;
                            _yStats.Minimum = item.Y;
                        }
                        else
                        {
                            _yStats.Maximum = Math.Max(item.Y, _yStats.Maximum);
                            _yStats.Minimum = Math.Min(item.Y, _yStats.Minimum);
                        }

                        _yStats.Count++;
                        _yStats.Sum += item.Y;
                        _yStats.SumOfSquares += Math.Pow(item.Y, 2);
                    }
                }
                return _yStats;
            }
            set
            {
                _yStats = value;
            }
        }

        /// <summary>
        /// The list starts empty rather than null, so nothing is computed until the first accepted
        /// point resets it.
        /// </summary>
        private List<DataStatistics> _zStats = new List<DataStatistics>();
        [IgnoreDataMember]
        public List<DataStatistics> ZStats
        {
            get
            {
                if (_zStats == null)
                {
                    _zStats = new List<DataStatistics>();
                    foreach (var rec in Points)
                    {
                        // The first record creates one statistics entry per Z value and seeds its
                        // bounds. Later records must not carry more Z values than the first, or
                        // the index goes out of range.
                        if (_zStats.Count == 0)
                        {
                            _zStats = new List<DataStatistics>(rec.Z.Count);
                            for (int i = 0; i < rec.Z.Count; i++)
                            {
                                if (!Double.IsNaN(rec.Z[i]))
                                {
                                    _zStats.Add(new DataStatistics());
                                    _zStats[i].Maximum = rec.Z[i];
                                    _zStats[i].Minimum = rec.Z[i];
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < rec.Z.Count; i++)
                            {
                                if (!Double.IsNaN(rec.Z[i]))
                                {
                                    _zStats[i].Maximum = Math.Max(rec.Z[i], _zStats[i].Maximum);
                                    _zStats[i].Minimum = Math.Min(rec.Z[i], _zStats[i].Minimum);
                                }
                            }
                        }

                        for (int i = 0; i < rec.Z.Count; i++)
                        {
                            if (!Double.IsNaN(rec.Z[i]))
                            {
                                _zStats[i].Count++;
                                _zStats[i].Sum += rec.Z[i];
                                _zStats[i].SumOfSquares += Math.Pow(rec.Z[i], 2);
                            }
                        }
                    }
                }
                return _zStats;
            }
            set
            {
                _zStats = value;
            }
        }

        [DataMember]
        public List<string> ZNames { get; set; }

        private Dictionary<string, Dictionary<string, double>> _dataIndexes = new Dictionary<string, Dictionary<string, double>>();
        [DataMember]
        public Dictionary<string, Dictionary<string, double>> DataIndexes
        {
            get
            {
                return _dataIndexes;
            }
            set
            {
                _dataIndexes = value;
            }
        }

        /// <summary>
        /// The field is volatile so that a thread seeing a non-null tree also sees it fully built,
        /// which the double-checked lock below relies on.
        /// </summary>
        private volatile TwoDTree<MultiXYZPoint<double>> _pointsTwoDTree;
        private object _syncObj = new object();
        /// <summary>
        /// Provides access to the TwoDTree derived from the XYZ points.
        /// </summary>
        [IgnoreDataMember]
        public TwoDTree<MultiXYZPoint<double>> PointsTwoDTree
        {
            get
            {
                if (_pointsTwoDTree == null)
                {
                    // Field initializers are not run when deserialized, so make sure the lock object exists.
                    if (_syncObj == null)
                    {
                        _syncObj = new object();
                    }
                    // In the event that an initial creating of the quadtree is still being created by another call, wait until complete.
                    lock (_syncObj)
                    {
                        // This is checked again inside the lock so that threads which waited do
                        // not build the tree a second time.
                        if (_pointsTwoDTree == null)
                        {
                            _pointsTwoDTree = CreateTwoDTree(Points);
                        }
                    }
                }
                return _pointsTwoDTree;
            }
            set
            {
                _pointsTwoDTree = value;
            }
        }

        /// <summary>
        /// The tree is built from new point objects. Each keeps its original X even when its key is
        /// nudged below.
        /// </summary>
        private static TwoDTree<MultiXYZPoint<double>> CreateTwoDTree(List<MultiXYZPoint<double>> points)
        {
            // Create the search tree with randomized points to allow for safe insertion, irregardless of original point ascending/descending order.
            TwoDTree<MultiXYZPoint<double>> tree = new TwoDTree<MultiXYZPoint<double>>();
            List<MultiXYZPoint<double>> tempList = new List<MultiXYZPoint<double>>(points.Count);
            points.ForEach(item => tempList.Add(new MultiXYZPoint<double>(item.X, item.Y, item.Z))); // we have to do this one at a time because the Items could be accessed programatically as the list is being defined.
            // Shuffling avoids a degenerate, list-like tree when the input arrives sorted by X or
            // Y.
            tempList.Shuffle();

            foreach (var point in tempList)
            {
                var x = point.X;
                var y = point.Y;
                MultiXYZPoint<double> outMultiXYZPoint;
                // Duplicate XY keys are shifted in X by 0.0001 until a free key is found, so three
                // points at (10, 5) are keyed at 10, 10.0001 and 10.0002. A different point
                // already at the nudged key pushes the key further.
                while (tree.Search(x, y, out outMultiXYZPoint))
                {
                    // Nudge the xy slightly so as to not cause duplicate key insertion exceptions.
                    x = x + 0.0001;
                }
                tree.Insert(x, y, point);
            }
            return tree;
        }


        /// <summary>
        /// Adds one point and marks the tree and all statistics stale. They are rebuilt on the next
        /// access, so a run of adds costs one rebuild rather than one per point.
        /// </summary>
        public void AddPointMultiXYZPoint(MultiXYZPoint<double> point)
        {
            // v8 This is a quick hack for the issue where there are dates that are NaN for one Z, or NaN for all Z values
            foreach (var val in point.Z)
            {
                // A single NaN in any Z value rejects the whole point silently, with no exception
                // and no partial add.
                if (Double.IsNaN((double)val))
                {
                    return;
                }
            }

            Points.Add(point);
            // Setting the tree to null instead of rebuilding keeps adds cheap. The next
            // PointsTwoDTree read builds the tree over all points.
            PointsTwoDTree = null; // Set null so it gets recreated with the new point

            // Reset on stats for all fields
            XStats = null;
            YStats = null;
            ZStats = null;
        }

        /// <summary>
        /// Each source point goes through the same NaN filter, so fewer points may be added than
        /// the source holds.
        /// </summary>
        public void AddPoints(MultiPointsStore sourceStore)
        {
            foreach (var point in sourceStore.Points)
            {
                AddPointMultiXYZPoint(point);
            }
        }
    }
}
