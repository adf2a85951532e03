/*
 * Describes how a layer's values map to colours, either as continuous 256-slot lookup arrays or as
 * a list of discrete value ranges. TordaraColorTables bundles one table of each kind, and both
 * start null until assigned. The continuous table keeps separate red, green, blue and opacity
 * arrays plus a projection setting. Each discrete entry pairs a minimum/maximum value range with
 * one colour and opacity. All classes are plain serializable holders with no validation.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelroRa.HelperCode.FileComponents
{
    [System.Serializable]
    public class TordaraColorTables
    {
        #region Public Properties

        /// <summary>
        /// Null until assigned; nothing here requires either the continuous or the discrete table
        /// to be set.
        /// </summary>
        public TordaraColorTablesContinuous Continuous
        {
            get { return _continuous; }
            set { _continuous = value; }
        }
        public TordaraColorTablesDiscrete Discrete
        {
            get { return _discrete; }
            set { _discrete = value; }
        }

        #endregion

        #region Private Properties

        TordaraColorTablesContinuous _continuous;
        TordaraColorTablesDiscrete _discrete;

        #endregion
    }

    [System.Serializable]
    public class TordaraColorTablesContinuous
    {
        #region Public Properties

        /// <summary>
        /// Setters accept an array of any length, so the 256-slot size set by the field
        /// initializers is not enforced.
        /// </summary>
        public int[] RedIntensity
        {
            get { return _redIntensity; }
            set { _redIntensity = value; }
        }
        public int[] GreenIntensity
        {
            get { return _greenIntensity; }
            set { _greenIntensity = value; }
        }
        public int[] BlueIntensity
        {
            get { return _blueIntensity; }
            set { _blueIntensity = value; }
        }
        public int[] Opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }
        public TordaraContinuousColorTableProjections Projection
        {
            get { return _projection; }
            set { _projection = value; }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Colour arrays start at 0 in every slot, and opacity starts at 255 in all 256 slots, so a
        /// fresh table has zero colour intensity and opacity 255 everywhere.
        /// </summary>
        int[] _redIntensity = new int[256];
        int[] _greenIntensity = new int[256];
        int[] _blueIntensity = new int[256];
        int[] _opacity = Enumerable.Repeat(255, 256).ToArray();
        TordaraContinuousColorTableProjections _projection;

        #endregion
    }

    [System.Serializable]
    public class TordaraColorTablesDiscrete
    {
        #region Public Properties

        public List<TordaraColorTableEntry> ColorTableEntries
        {
            get { return _colorTableEntries; }
            set { _colorTableEntries = value; }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Null until assigned, so callers must create the list before adding entries.
        /// </summary>
        List<TordaraColorTableEntry> _colorTableEntries;

        #endregion
    }

    [System.Serializable]
    public class TordaraColorTableEntry
    {
        #region Public Properties

        public double MinimumValue
        {
            get { return _minimumValue; }
            set { _minimumValue = value; }
        }
        public double MaximumValue
        {
            get { return _maximumValue; }
            set { _maximumValue = value; }
        }
        public int RedIntensity
        {
            get { return _redIntensity; }
            set { _redIntensity = value; }
        }
        public int GreenIntensity
        {
            get { return _greenIntensity; }
            set { _greenIntensity = value; }
        }
        public int BlueIntensity
        {
            get { return _blueIntensity; }
            set { _blueIntensity = value; }
        }
        public int Opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// The defaults span the whole double range, so a new entry covers every value until its
        /// bounds are narrowed. The backing fields are public, so they can be set directly as well
        /// as through the properties.
        /// </summary>
        public double _minimumValue = double.MinValue;
        public double _maximumValue = double.MaxValue;
        public int _redIntensity;
        public int _greenIntensity;
        public int _blueIntensity;
        public int _opacity;

        #endregion
    }
}
