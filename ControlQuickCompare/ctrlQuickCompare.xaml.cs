/*
 * Compares two map morpher controls. The first supplies zones (its morphed raster, else its
 * processed raster, else its raw one), and the second supplies values (processed, else raw). Every
 * subscribed layer or selection event reruns the whole comparison. It refreshes both names, looks
 * up each kept zone cell in the value raster by map location, and groups the pairs into bins by
 * zone value. The resulting bins replace those in the comparison graphs' model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using CommonLib.HelperCode;
using ControlMapMorpher;
using ControlQuickCompare.HelperCode;
using ControlRegionSelector;
using MapLib;

namespace ControlQuickCompare
{
    /// <summary>
    /// Compares two layers of a field: the zones of the first map (its morph, else its raster) against the values
    /// of the second map, as the mean, spread and area of the second layer's values in each zone.
    /// </summary>
    public partial class ctrlQuickCompare : UserControl
    {
        /// <summary>
        /// Shown instead of a layer name while a map has no raw raster; it is also the default of
        /// both comparison names.
        /// </summary>
        public const string EmptyLayerName = "Empty Layer";

        public static readonly DependencyProperty ComparisonName1stLayerProperty = DependencyProperty.Register("ComparisonName1stLayer",
                                                                                   typeof(string), typeof(ctrlQuickCompare), new UIPropertyMetadata(EmptyLayerName));

        public static readonly DependencyProperty ComparisonName2ndLayerProperty = DependencyProperty.Register("ComparisonName2ndLayer",
                                                                                   typeof(string), typeof(ctrlQuickCompare), new UIPropertyMetadata(EmptyLayerName));

        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings",
                                                                     typeof(GlobalProperties), typeof(ctrlQuickCompare), new UIPropertyMetadata(null));

        public static readonly DependencyProperty BaseLayer1NameProperty = DependencyProperty.Register("BaseLayer1Name",
                                                                           typeof(string), typeof(ctrlQuickCompare), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty BaseLayer2NameProperty = DependencyProperty.Register("BaseLayer2Name",
                                                                           typeof(string), typeof(ctrlQuickCompare), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty BaseLayer1FilterRegexProperty = DependencyProperty.Register("BaseLayer1FilterRegex",
                                                                                  typeof(string), typeof(ctrlQuickCompare), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty BaseLayer2FilterRegexProperty = DependencyProperty.Register("BaseLayer2FilterRegex",
                                                                                  typeof(string), typeof(ctrlQuickCompare), new UIPropertyMetadata(string.Empty));

        public ctrlQuickCompare()
        {
            InitializeComponent();

            // All events share one handler that recomputes everything. The second map has no morph
            // or selection subscription because only its processed or raw raster is read.
            baseMap1.BaseLayerChangedEvent += BaseMap_LayerChangedEvent;
            baseMap1.ProcessedLayerChangedEvent += BaseMap_LayerChangedEvent;
            baseMap1.MorphLayerChangedEvent += BaseMap_LayerChangedEvent;
            baseMap1.SelectionChangedEvent += BaseMap_LayerChangedEvent;
            baseMap2.BaseLayerChangedEvent += BaseMap_LayerChangedEvent;
            baseMap2.ProcessedLayerChangedEvent += BaseMap_LayerChangedEvent;
        }

        #region Properties
        public string ComparisonName1stLayer
        {
            get { return (string)GetValue(ComparisonName1stLayerProperty); }
            set { SetValue(ComparisonName1stLayerProperty, value); }
        }

        public string ComparisonName2ndLayer
        {
            get { return (string)GetValue(ComparisonName2ndLayerProperty); }
            set { SetValue(ComparisonName2ndLayerProperty, value); }
        }

        public GlobalProperties Settings
        {
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public string BaseLayer1Name
        {
            get { return (string)GetValue(BaseLayer1NameProperty); }
            set { SetValue(BaseLayer1NameProperty, value); }
        }

        public string BaseLayer2Name
        {
            get { return (string)GetValue(BaseLayer2NameProperty); }
            set { SetValue(BaseLayer2NameProperty, value); }
        }

        public string BaseLayer1FilterRegex
        {
            get { return (string)GetValue(BaseLayer1FilterRegexProperty); }
            set { SetValue(BaseLayer1FilterRegexProperty, value); }
        }

        public string BaseLayer2FilterRegex
        {
            get { return (string)GetValue(BaseLayer2FilterRegexProperty); }
            set { SetValue(BaseLayer2FilterRegexProperty, value); }
        }

        /// <summary>
        /// These pass straight through to the morpher controls, so the settings live on the maps
        /// and not on this control.
        /// </summary>
        public bool BaseLayer1AllowRegionSelection
        {
            get { return baseMap1.AllowRegionSelection; }
            set { baseMap1.AllowRegionSelection = value; }
        }

        public bool BaseLayer2AllowRegionSelection
        {
            get { return baseMap2.AllowRegionSelection; }
            set { baseMap2.AllowRegionSelection = value; }
        }

        public bool BaseLayer1AllowManualClassification
        {
            get { return baseMap1.AllowManualClassification; }
            set { baseMap1.AllowManualClassification = value; }
        }

        public ctrlMapMorpher BaseMap1
        {
            get { return baseMap1; }
        }

        public ctrlMapMorpher BaseMap2
        {
            get { return baseMap2; }
        }

        /// <summary>
        /// The region selector of the zone map; its selection limits the cells compared.
        /// </summary>
        public ctrlRegionSelector RegionSelectorTool
        {
            get { return baseMap1.RegionSelectorTool; }
        }

        public CompareGraphsModel VisibleGraphsModel
        {
            get { return compareGraphs.GraphsModel; }
        }
        #endregion

        private void BaseMap_LayerChangedEvent(object sender, EventArgs e)
        {
            // A map counts as empty when it has no raw raster, whatever its other rasters hold.
            ComparisonName1stLayer = baseMap1.RawRasterStore == null ? EmptyLayerName : baseMap1.LayerName;
            ComparisonName2ndLayer = baseMap2.RawRasterStore == null ? EmptyLayerName : baseMap2.LayerName;

            // Zones come from the most derived raster of the first map. The value side never reads
            // a morph of the second map.
            RasterStore zones = baseMap1.MorphedRasterStore ?? baseMap1.ProcessedRasterStore ?? baseMap1.RawRasterStore;
            RasterStore values = baseMap2.ProcessedRasterStore ?? baseMap2.RawRasterStore;
            // With either raster missing, the graphs get an empty collection instead of keeping
            // the bins of the last comparison.
            ObservableCollection<MeanValueHistogramBin> bins = zones == null || values == null
                ? new ObservableCollection<MeanValueHistogramBin>()
                : GetZoneBins(zones, values, baseMap1.SelectedBitArray);

            // The existing model object gets the new bins and is then assigned back through the
            // GraphsModel property.
            CompareGraphsModel graphsModel = compareGraphs.GraphsModel;
            graphsModel.HistogramBins = bins;
            compareGraphs.GraphsModel = graphsModel;
        }

        /// <summary>
        /// One bin per zone value of the zone raster (selected cells only, when there is a selection): the statistics of the
        /// value raster under the zone's cells, and the zone's area in square metres.
        /// </summary>
        private static ObservableCollection<MeanValueHistogramBin> GetZoneBins(RasterStore zones, RasterStore values, BitArray selection)
        {
            // Both grids are indexed [column, row]. The loop sizes come from the zone grid only,
            // and the value grid is read by map location, not by index, so the two rasters may
            // differ in size, cell size and extent.
            double[,] zoneGrid = zones.GetGrid();
            double[,] valueGrid = values.GetGrid();
            int columnCount = zoneGrid.GetLength(0);
            int rowCount = zoneGrid.GetLength(1);

            // X holds a zone value and Y the value found at the same place.
            List<Point> points = new List<Point>();
            for (int row = 0; row < rowCount; row++)
            {
                for (int col = 0; col < columnCount; col++)
                {
                    // Skips null zone cells and unselected cells. The selection is laid out row by
                    // row, so column 3 of row 2 in a 10-column grid is bit 23. A null selection
                    // keeps every cell.
                    if (zoneGrid[col, row] == zones.NullValue || (selection != null && !selection[row * columnCount + col]))
                        continue;
                    // The zone cell's map location links the two rasters; the value raster is
                    // sampled at that same point.
                    Point location = RasterMorphs.GetRasterLocation(zoneGrid, zones.Envelope, col, row);
                    double value = RasterMorphs.GetRasterValue(valueGrid, values.Envelope, values.NullValue, location.X, location.Y);
                    // Cells whose lookup returns the value raster's null value are dropped, so
                    // only cells with data on both sides are counted.
                    if (value != values.NullValue)
                        points.Add(new Point(zoneGrid[col, row], value));
                }
            }
            // When no cell survives the filters, the result is an empty collection rather than a
            // call to MakeBins.
            if (points.Count == 0)
                return new ObservableCollection<MeanValueHistogramBin>();

            ObservableCollection<MeanValueHistogramBin> bins = MakeHistogramBins.MakeBins(points);
            // Area is counted in zone cells. Example: a bin with Stats.Count 40 and 10 × 10 cells
            // gets 4000.
            double cellArea = zones.CellWidth * zones.CellHeight;
            foreach (MeanValueHistogramBin bin in bins)
            {
                // The zone value is truncated, so 2.7 gets index 2; fractional zone values with
                // the same integer part share an index.
                bin.Index = (int)bin.BinValue;
                bin.TrueArea = bin.Stats.Count * cellArea;
            }
            return bins;
        }
    }
}
