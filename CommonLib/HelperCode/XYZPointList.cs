using System.Collections.Generic;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// An ordered list of XYZ points (e.g. the points of a curve).
    /// </summary>
    public class XYZPointList
    {
        /// <summary>
        /// Points hands out this live list, so callers can change it directly.
        /// </summary>
        private readonly List<XYZPoint<double>> _points = new List<XYZPoint<double>>();

        public List<XYZPoint<double>> Points
        {
            get { return _points; }
        }

        public void AddPoint(XYZPoint<double> point)
        {
            _points.Add(point);
        }

        /// <summary>
        /// Needed because points are structs: setting a member on Points[index] would only change a
        /// copy. An index outside the list throws.
        /// </summary>
        public void ReplaceAtIndex(int index, XYZPoint<double> point)
        {
            _points[index] = point;
        }
    }
}
