using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TwoDTree.Double;
using CommonLib.HelperCode;
using System.Xml.Serialization;
using Microsoft.Win32;
using TwoDTree;
using CommonLib.HelperCode.Extensions;

namespace MapLib
{
    /// <summary>
    /// Unlike MultiPointsStore, the statistics here are accumulated as points are added rather than
    /// recomputed, and building the tree takes no lock.
    /// </summary>
    public class PointsStore
    {
        private List<XYZPoint<double>> _points = new List<XYZPoint<double>>();
        /// <summary>
        /// Get the list of x,y,z points. Setting a new list will clear the current list and the 2d tree, and call AddPoint for each new point in the set.
        /// </summary>
        public List<XYZPoint<double>> Points
        {
            get
            {
                return _points;
            }
            set
            {
                Points.Clear();
                PointsTwoDTree = null; // Set null so it gets recreated when new points are added
                // The statistics are replaced with empty ones before re-adding because UpdateStats
                // only accumulates. Otherwise the old points would still be counted.
                XStats = new DataStatistics();
                YStats = new DataStatistics();
                ZStats = new DataStatistics();

                foreach (var point in value)
                {
                    AddPointXYZPoint(point);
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

        /// <summary>
        /// The statistics are kept current only through AddPointXYZPoint and the Points setter.
        /// Points added to or removed from the list directly are not reflected.
        /// </summary>
        private DataStatistics _xStats = new DataStatistics();
        public DataStatistics XStats
        {
            get
            {
                return _xStats;
            }
            set
            {
                _xStats = value;
            }
        }

        private DataStatistics _yStats = new DataStatistics();
        public DataStatistics YStats
        {
            get
            {
                return _yStats;
            }
            set
            {
                _yStats = value;
            }
        }

        private DataStatistics _zStats = new DataStatistics();
        public DataStatistics ZStats
        {
            get
            {
                return _zStats;
            }
            set
            {
                _zStats = value;
            }
        }

        public List<string> ZNames { get; set; }

        private Dictionary<string, double> _dataIndex = new Dictionary<string, double>();
        public Dictionary<string, double> DataIndex
        {
            get
            {
           
                return _dataIndex;
            }
            set
            {
                _dataIndex = value;
            }
        }

        private TwoDTree<double> _pointsTwoDTree;
        /// <summary>
        /// Provides access to the TwoDTree derived from the XYZ points.
        /// </summary>
        public TwoDTree<double> PointsTwoDTree
        {
            get
            {
                // The tree is rebuilt lazily after any add. No lock is taken, so concurrent first
                // reads may each build a tree.
                if (_pointsTwoDTree == null)
                {
                    // Create the search tree with randomized points to allow for safe insertion, irregardless of original point ascending/descending order.
                    _pointsTwoDTree = new TwoDTree<double>();
                    List<XYZPoint<double>> tempList = new List<XYZPoint<double>>(Points.Count);
                    Points.ForEach(item => tempList.Add(new XYZPoint<double>(item.X, item.Y, item.Z))); // have to copy them one at a time because the Items can be accessed programatically as the list is being copied.
                    tempList.Shuffle();

                    foreach (XYZPoint<double> p in tempList)
                    {
                        double x = p.X;
                        double y = p.Y;
                        double outZ;
                        // Only Z is stored, keyed by XY. Duplicate keys move 0.0001 in X until
                        // free, so two Z values at (3, 4) sit at keys 3 and 3.0001.
                        while (_pointsTwoDTree.Search(x, y, out outZ))
                        {
                            // Nudge the xy slightly so as to not cause duplicate key insertion exceptions.
                            x = x + 0.0001;
                        }
                        _pointsTwoDTree.Insert(x, y, p.Z);
                    }
                }
                return _pointsTwoDTree;
            }
            set
            {
                _pointsTwoDTree = value;
            }
        }

        public void AddPointXYZPoint(XYZPoint<double> point)
        {
            Points.Add(point);
            // The tree is only invalidated here. It is rebuilt over all points on the next
            // PointsTwoDTree read.
            _pointsTwoDTree = null; // Set null so it gets recreated with the new point

            // Update stats
            UpdateStats(point);
        }

        private void UpdateStats(XYZPoint<double> point)
        {
            //XStatDouble
            if (XStats.Count == 0)
            {
                XStats.Maximum = point.X;
                XStats.Minimum = point.X;
            }
            else
            {
                XStats.Maximum = Math.Max(point.X, XStats.Maximum);
                XStats.Minimum = Math.Min(point.X, XStats.Minimum);
            }

            //YStatDouble
            if (YStats.Count == 0)
            {
                YStats.Maximum = point.Y;
                YStats.Minimum = point.Y;
            }
            else
            {
                YStats.Maximum = Math.Max(point.Y, YStats.Maximum);
                YStats.Minimum = Math.Min(point.Y, YStats.Minimum);
            }

            //ZStatDouble
            if (ZStats.Count == 0)
            {
                ZStats.Maximum = point.Z;
                ZStats.Minimum = point.Z;
            }
            else
            {
                ZStats.Maximum = Math.Max(point.Z, ZStats.Maximum);
                ZStats.Minimum = Math.Min(point.Z, ZStats.Minimum);
            }


            // Counts are raised only after the bound checks, because those checks rely on Count
            // being zero for the first point.
            XStats.Count++;
            YStats.Count++;
            ZStats.Count++;

            XStats.Sum += point.X;
            YStats.Sum += point.Y;
            ZStats.Sum += point.Z;

            // Together with Count and Sum, the sum of squares gives the variance without
            // revisiting points. For values 1, 2 and 3 it is 14/3 − 2² = 2/3.
            XStats.SumOfSquares += Math.Pow(point.X, 2);
            YStats.SumOfSquares += Math.Pow(point.Y, 2);
            ZStats.SumOfSquares += Math.Pow(point.Z, 2);
        }

        public double GetNearestZValue(Point point, double radius)
        {
            // Returns the first Z the radial search yields within the radius, so the result
            // depends on the order in which the tree returns matches.
            double[] zArray = PointsTwoDTree.RadialSearch(point.X, point.Y, radius);
            if (zArray.Length > 0)
            {
                return zArray[0];
            }
            else
            {
                // Double.MaxValue signals that no point lies within the radius. Callers must test
                // for it rather than use it as a Z value.
                return Double.MaxValue;
            }
        }

    }
}
