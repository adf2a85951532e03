/*
 * Draws a histogram as coloured rectangles on a canvas. It redraws when the bin collection is
 * replaced or edited, when the scale changes, or when the canvas is resized. Replacing or editing
 * the bins recomputes MaxYRange as the largest bin area, and setting MaxYRange is what triggers
 * the redraw. A scale a caller sets from outside therefore holds only until the bins next change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CommonLib.HelperCode;

namespace ControlCommon
{
    /// <summary>
    /// Histogram of a layer: one bar per bin, the bar's height is the bin's area, its colour the bin's colour.
    /// </summary>
    public partial class ctrlHistogramChart : UserControl
    {
        /// <summary>
        /// The change callback moves the CollectionChanged subscription from the old collection to
        /// the new one, so edits inside the collection also redraw.
        /// </summary>
        public static readonly DependencyProperty DataLegendBinsProperty = DependencyProperty.Register("DataLegendBins", typeof(ObservableCollection<HistogramBin>), typeof(ctrlHistogramChart),
                                                            new FrameworkPropertyMetadata(null, OnDataLegendBinsChanged));

        /// <summary>
        /// With the default of 0, no bars are drawn until the bins or a caller give a positive
        /// scale.
        /// </summary>
        public static readonly DependencyProperty MaxYRangeProperty = DependencyProperty.Register("MaxYRange", typeof(double), typeof(ctrlHistogramChart),
                                                            new FrameworkPropertyMetadata(0.0, OnMaxYRangeChanged));

        public static readonly DependencyProperty XAxisTitleProperty = DependencyProperty.Register("XAxisTitle", typeof(string), typeof(ctrlHistogramChart),
                                                            new UIPropertyMetadata(string.Empty));

        public ctrlHistogramChart()
        {
            InitializeComponent();
        }

        public ObservableCollection<HistogramBin> DataLegendBins
        {
            get { return (ObservableCollection<HistogramBin>)GetValue(DataLegendBinsProperty); }
            set { SetValue(DataLegendBinsProperty, value); }
        }

        /// <summary>
        /// The area a full-height bar stands for. Set from the bins; copy it to another chart to draw both on one scale.
        /// </summary>
        public double MaxYRange
        {
            get { return (double)GetValue(MaxYRangeProperty); }
            set { SetValue(MaxYRangeProperty, value); }
        }

        public string XAxisTitle
        {
            get { return (string)GetValue(XAxisTitleProperty); }
            set { SetValue(XAxisTitleProperty, value); }
        }

        private static void OnDataLegendBinsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ctrlHistogramChart chart = (ctrlHistogramChart)d;
            // Unhooking the old collection stops its later edits from redrawing this chart, and
            // stops it from keeping a reference to the chart.
            if (e.OldValue != null)
                ((ObservableCollection<HistogramBin>)e.OldValue).CollectionChanged -= chart.DataLegendBins_CollectionChanged;
            if (e.NewValue != null)
                ((ObservableCollection<HistogramBin>)e.NewValue).CollectionChanged += chart.DataLegendBins_CollectionChanged;
            // Recomputes the scale for the new bins; this path always ends in a redraw.
            chart.SetMaxYRangeFromBins();
        }

        /// <summary>
        /// Every scale change redraws, whether the value came from the bins or from a caller.
        /// </summary>
        private static void OnMaxYRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ctrlHistogramChart)d).DrawBars();
        }

        private void DataLegendBins_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetMaxYRangeFromBins();
        }

        private void SetMaxYRangeFromBins()
        {
            ObservableCollection<HistogramBin> bins = DataLegendBins;
            // Missing or empty bins give 0. Example: bin areas 2, 5 and 3 give 5.
            double maxYRange = (bins == null || bins.Count == 0) ? 0 : bins.Max(b => b.BinArea);
            // A dependency property fires its change callback only for a different value. An equal
            // scale, as when a bin is replaced but the largest area stays 5, therefore needs an
            // explicit redraw.
            if (maxYRange == MaxYRange)
                DrawBars();
            else
                MaxYRange = maxYRange;
        }

        /// <summary>
        /// Bars are sized from the canvas's actual size, which is 0 before layout, so a resize
        /// redraws them at the new size.
        /// </summary>
        private void canvasBars_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawBars();
        }

        private void DrawBars()
        {
            // Clears first so that an early return leaves no bars or labels from earlier bins.
            canvasBars.Children.Clear();
            textBlockFirstBin.Text = string.Empty;
            textBlockLastBin.Text = string.Empty;

            ObservableCollection<HistogramBin> bins = DataLegendBins;
            if (bins == null || bins.Count == 0)
                return;

            // The labels are set before the size check, so the end bins are named even when no
            // bars can be drawn yet.
            textBlockFirstBin.Text = BinLabel(bins[0]);
            textBlockLastBin.Text = BinLabel(bins[bins.Count - 1]);

            // A zero scale would divide by zero below, and a canvas with no size has nothing to
            // draw on.
            if (MaxYRange <= 0 || canvasBars.ActualWidth <= 0 || canvasBars.ActualHeight <= 0)
                return;

            // Each bin gets an equal slot. Example: a width of 300 with 10 bins gives slots of 30
            // and bars 29 wide, leaving a 1-unit gap; slots narrower than 2 still get bars 1 wide.
            double barWidth = canvasBars.ActualWidth / bins.Count;
            for (int i = 0; i < bins.Count; i++)
            {
                HistogramBin bin = bins[i];
                // Example: a height of 200, area 2.5 and scale 5 give a bar 100 high. An area
                // above a smaller, caller-set scale is capped at full height by Math.Min.
                Rectangle bar = new Rectangle
                {
                    Width = Math.Max(1, barWidth - 1),
                    Height = canvasBars.ActualHeight * Math.Min(1, bin.BinArea / MaxYRange),
                    Fill = bin.BinColor ?? Brushes.Gray,
                    ToolTip = BinLabel(bin) + ": " + bin.BinAreaPercent.ToString("F1") + "%"
                };
                // Bars are anchored at the bottom, so they rise from the baseline in bin order
                // from left to right.
                Canvas.SetLeft(bar, i * barWidth);
                Canvas.SetBottom(bar, 0);
                canvasBars.Children.Add(bar);
            }
        }

        /// <summary>
        /// Bins without a title fall back to the default string of their value.
        /// </summary>
        private static string BinLabel(HistogramBin bin)
        {
            return string.IsNullOrEmpty(bin.BinTitle) ? bin.BinValue.ToString() : bin.BinTitle;
        }
    }
}
