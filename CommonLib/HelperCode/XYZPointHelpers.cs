/*
 * Defines two point structs: one with X, Y, one Z and an optional Tag, and one with X, Y and a
 * list of Z values. It also defines an XML-serializable list of double points with a UTM zone and
 * a UtmNS string. XmlSerializer writes that list's points through XYZPointsString, which
 * XYZPointHelpers converts to and from one comma-separated line per point in invariant culture.
 * LoadBrirorenXyzList reads such an XML file back, and RoundXYZPoints rounds the coordinates of a
 * list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Windows;
using System.IO;
using System.Globalization;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// This is a mutable struct, so an element read through a List indexer is a copy. Setting X, or
    /// calling ResetPoint, on that copy leaves the list unchanged.
    /// </summary>
    [Serializable]
    public struct XYZPoint<T>
    {
        #region Private Fields

        private T _xPos;
        private T _yPos;
        private T _zVal;
        private object _tag;
        #endregion


        public XYZPoint(T xPos, T yPos)
        {
            _xPos = xPos;
            _yPos = yPos;
            _zVal = default(T);
            _tag = null;
        }
        public XYZPoint(T xPos, T yPos, T zVal)
        {
            _xPos = xPos;
            _yPos = yPos;
            _zVal = zVal;
            _tag = null;
        }
        public T X
        {
            get { return _xPos; }
            set { _xPos = value; }
        }
        public T Y
        {
            get { return _yPos; }
            set { _yPos = value; }
        }
        public T Z
        {
            get { return _zVal; }
            set { _zVal = value; }
        }
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public override string ToString()
        {
            // The tag is written as a fourth field only when its text is non-empty, so an empty
            // Tag writes the same three fields as no Tag. A tag containing commas still reads back
            // whole, because StringToXYZPoints rejoins every field after the third.
            if ((Tag != null) && (!String.IsNullOrEmpty(Tag.ToString())))
                return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Z, Tag);
            return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
        public void ResetPoint()
        {
            this.X = default(T);
            this.Y = default(T);
            this.Z = default(T);
            // Tag becomes an empty string rather than null; ToString treats the two alike.
            this.Tag = string.Empty;
        }
    }
    public struct MultiXYZPoint<T>
    {
        #region Private Fields

        private T _xPos;
        private T _yPos;
        private List<T> _zVals;
        #endregion

        public MultiXYZPoint(T xPos, T yPos)
        {
            _xPos = xPos;
            _yPos = yPos;
            _zVals = null;
        }
        public MultiXYZPoint(T xPos, T yPos, T zVal)
        {
            _xPos = xPos;
            _yPos = yPos;
            _zVals = new List<T>();
            _zVals.Add(zVal);
        }
        public MultiXYZPoint(T xPos, T yPos, List<T> zVals)
        {
            _xPos = xPos;
            _yPos = yPos;
            // The caller's list reference is stored, so later changes to that list show through Z.
            _zVals = zVals;
        }
        public T X
        {
            get { return _xPos; }
            set { _xPos = value; }
        }
        public T Y
        {
            get { return _yPos; }
            set { _yPos = value; }
        }
        public List<T> Z
        {
            get { return _zVals; }
            set { _zVals = value; }
        }

        public override string ToString()
        {
            // Unlike XYZPoint.ToString, this uses the current culture and brackets. Z [3, 4] gives
            // [1, 2, 3, 4], and a null Z gives [1, 2].
            string pointDisp = string.Format("[{0}, {1}", X, Y);
            for (int i = 0; Z != null && i < Z.Count; i++)
            {
                pointDisp += ", " + Z[i];
            }
            pointDisp += "]";
            return pointDisp;
        }
        public void ResetPoint()
        {
            this.X = default(T);
            this.Y = default(T);
            this.Z = null;
        }
    }

    [Serializable]
    public class BrirorenXyzList
    {
        private int _utmZone = -1;
        private string _utmNS = "S";
        private List<XYZPoint<double>> _xYZPoints = new List<XYZPoint<double>>();

        public BrirorenXyzList()
        {
        }
        public int UtmZone
        {
            get { return _utmZone; }
            set { _utmZone = value; }
        }
        public string UtmNS
        {
            get { return _utmNS; }
            set { _utmNS = value; }
        }
        /// <summary>
        /// XmlSerializer skips the list itself; it is saved and restored as text through
        /// XYZPointsString.
        /// </summary>
        [XmlIgnore]
        public List<XYZPoint<double>> XYZPoints
        {
            get { return _xYZPoints; }
            set { _xYZPoints = value; }
        }
        public string XYZPointsString
        {
            get { return XYZPointHelpers.XYZPointsToString(XYZPoints); }
            set { XYZPoints = XYZPointHelpers.StringToXYZPoints(value); }
        }
    }
    public class XYZPointHelpers
    {
        public static string XYZPointsToString(List<XYZPoint<double>> xYZPoints)
        {
            System.Text.StringBuilder retStr = new StringBuilder();
            if (xYZPoints != null)
            {
                foreach (XYZPoint<double> value in xYZPoints)
                {
                    retStr.AppendLine(value.ToString());
                }
            }
            return retStr.ToString();
        }
        public static List<XYZPoint<double>> StringToXYZPoints(string xYZPointsString)
        {
            // Splitting on both Environment.NewLine and "\n" accepts either line ending.
            // RemoveEmptyEntries drops blank lines, including the one left after the last
            // AppendLine.
            string[] lines = xYZPointsString.Split(new string[] { System.Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
                return new List<XYZPoint<double>>();

            List<XYZPoint<double>> returnPoints = new List<XYZPoint<double>>(lines.Length);
            for (int l = 0; l < lines.Length; l++)
            {
                string[] values = lines[l].Split(new char[] { ',' });
                // Fields after the third are rejoined into Tag, so "1.5,2,3,a,b" gives X 1.5, Y 2,
                // Z 3 and Tag "a,b". Exactly three fields leave Tag null. Fewer than three fields
                // throw IndexOutOfRangeException, and a non-numeric field throws FormatException.
                if (values.Length > 3)
                    returnPoints.Add(new XYZPoint<double>(Convert.ToDouble(values[0], CultureInfo.InvariantCulture), Convert.ToDouble(values[1], CultureInfo.InvariantCulture), Convert.ToDouble(values[2], CultureInfo.InvariantCulture)) { Tag = string.Join(",", values, 3, values.Length - 3) }); 
                else
                    returnPoints.Add(new XYZPoint<double>(Convert.ToDouble(values[0], CultureInfo.InvariantCulture), Convert.ToDouble(values[1], CultureInfo.InvariantCulture), Convert.ToDouble(values[2], CultureInfo.InvariantCulture)));
            }
            return returnPoints;
        }
        public static List<XYZPoint<double>> RoundXYZPoints(List<XYZPoint<double>> xYZPoints, int decimals)
        {
            // Each element is rebuilt because the indexer returns a copy of the struct. The list
            // passed in is changed in place and returned, and Tag is carried over. Math.Round
            // rounds halves to even, so 2.5 at 0 decimals gives 2.
            for (int p = 0; p < xYZPoints.Count; p++)
            {
                xYZPoints[p] = new XYZPoint<double>(Math.Round(xYZPoints[p].X, decimals), Math.Round(xYZPoints[p].Y, decimals), Math.Round(xYZPoints[p].Z, decimals)) { Tag = xYZPoints[p].Tag };     
            }
            return xYZPoints;
        }
        public static BrirorenXyzList LoadBrirorenXyzList(string filename)
        {
            // A missing file gives null. A file that fails to read gives the default instance
            // below, after the error is shown.
            if (!File.Exists(filename))
                return null;

            BrirorenXyzList brirorenXyzList = new BrirorenXyzList();
            System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(BrirorenXyzList));
            try
            {
                if (File.Exists(filename))
                {
                    using (StreamReader sr = new StreamReader(filename))
                    using (System.Xml.XmlReader xr = System.Xml.XmlReader.Create(sr, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        brirorenXyzList = deserializer.Deserialize(xr) as BrirorenXyzList;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown in a message box, and the method then returns the default
                // instance created above.
                MessageBox.Show("Error reading BrirorenXyz file : " + Environment.NewLine + ex.Message);
            }
            return brirorenXyzList;
        }
    }
}
