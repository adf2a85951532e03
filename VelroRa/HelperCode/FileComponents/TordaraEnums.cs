using System;
using System.Linq;

namespace VelroRa.HelperCode.FileComponents
{
    /// <summary>
    /// Indicates how far this layer has gone through a process to present a useful interpretation of the data rather than the raw value.
    /// Useful for determining how a layer should be presented.
    /// </summary>
    public enum DataDerivativeTypes
    {
        /// <summary>
        /// This is raw data with no interpretation at all.
        /// </summary>
        Raw,
        /// <summary>
        /// This is data which has been surfaced so that the blank areas are filled from
        /// the nearest usable values.
        /// </summary>
        Surfaced,
        /// <summary>
        /// Similar to Surfaced, except that the zones of the usable values are taken into account.
        /// </summary>
        SurfacedAndZoned,
        /// <summary>
        /// This data is imagery.
        /// </summary>
        Imagery,
        /// <summary>
        /// This data is area based.
        /// </summary>
        Area,
        /// <summary>
        /// This data is derived from other layers, e.g. layers of several fields joined into one.
        /// </summary>
        Derived
    }

    /// <summary>
    /// default(LayerCombinations) is None. SingleLayer shares that value, so the two can't be told
    /// apart at run time and ToString may give either name.
    /// </summary>
    public enum LayerCombinations
    {
        None,
        RGB,
        ARGB,
        Subdivide,
        SingleLayer = None
    }

    /// <summary>
    /// Projections which may be applied to a continuous color table.
    /// </summary>
    public enum TordaraContinuousColorTableProjections
    {
        /// <summary>
        /// No color projection is to be done.
        /// </summary>
        None,
        /// <summary>
        /// Shows 1 standard deviation above or below the mean.
        /// </summary>
        PlusMinus1StandardDeviations,
        /// <summary>
        /// Shows 2 standard deviations above or below the mean.
        /// </summary>
        PlusMinus2StandardDeviations,
        /// <summary>
        /// Shows 3 standard deviations above or below the mean.
        /// </summary>
        PlusMinus3StandardDeviations,
        /// <summary>
        /// Shows 1% and 99% percentile in addition to mean.
        /// </summary>
        PlusMinus1to99Percentile,
        /// <summary>
        /// Shows 5% and 95% percentile in addition to the mean.
        /// </summary>
        PlusMinus5to95Percentile,
        /// <summary>
        /// Shows 10% and 90% percentile in addition to the mean.
        /// </summary>
        PlusMinus10to90Percentile,
        /// <summary>
        /// Applies a natural log of the data to be displayed.
        /// </summary>
        LogNormal,
        /// <summary>
        /// Applies a square root of the data to be displayed.
        /// </summary>
        SquareRoot
    }

    /// <summary>
    /// Data types which may be represented in the grid file.
    /// </summary>
    public enum TordaraDataTypes
    {
        /// <summary>
        /// Values run from 0 to 13 in declaration order, and inserting a member shifts every later
        /// value. TordaraDataTypesByteSizes is looked up by these values.
        /// </summary>
        String = 0,
        Bit,
        Sbyte,
        Byte,
        Int16,
        Uint16,
        Int32,
        Uint32,
        Int64,
        Uint64,
        Float,
        Double,
        RGB24bit,
        ARGB32bit,
        /// <summary>
        /// BINARY equals Bit (1). GetTordaraDataSectionFromMifLayers throws for layers of this
        /// type.
        /// </summary>
        BINARY = Bit
    }

    public enum IndexTypes
    {
        None,
        Single,
        Multiple,
        /// <summary>
        /// NoIndex equals None (0). Mif2Tordara sets layers to the NoIndex name.
        /// </summary>
        NoIndex = None
    }
}
