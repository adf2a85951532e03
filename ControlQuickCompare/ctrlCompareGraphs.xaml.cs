/*
 * Shows a chart with a category X axis and a linear Y axis, and lays an editable segmented
 * horizontal line over its plot area, with one handle per histogram bin of the GraphsModel. The
 * line's shape lives in OptimizedMaximumCurve: each point's X and Y are pixel positions inside the
 * plot area, and Z is the value in Y-axis data units. Setting that property rebuilds the overlay.
 * Drag events from the overlay turn pixel offsets into data units, rewrite Z and copy the curve to
 * the model's OptimalYieldCurve. Three buttons and the GraphsModel setter build new curves from
 * the bins, and plot-area resizes recompute pixel positions from the stored Z values. Template
 * parts such as PlotArea exist only after the chart's template is applied, so most of this code
 * needs the control to be loaded first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommonLib.HelperCode;
using ControlQuickCompare.HelperCode;
using Microsoft.Win32;

namespace ControlQuickCompare
{
    /// <summary>
    /// Interaction logic for ctrlCompareGraphs.xaml
    /// </summary>
    public partial class ctrlCompareGraphs : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Integer dependency property with a default of 0, exposed through the FontSizeOffset
        /// wrapper.
        /// </summary>
        public static readonly DependencyProperty FontSizeOffsetProperty =
           DependencyProperty.Register("FontSizeOffset", typeof(int),
                                      typeof(ctrlCompareGraphs), new UIPropertyMetadata(0));

        /// <summary>
        /// Its default comes from the default font size of Inline. Its change callback copies each
        /// new value into FontSize, which lets the mouse-wheel zoom resize the control's text.
        /// </summary>
        public static readonly DependencyProperty LocalFontSizeProperty =
        DependencyProperty.Register("LocalFontSize", typeof(double),
                               typeof(ctrlCompareGraphs),
                               new FrameworkPropertyMetadata(Inline.FontSizeProperty.DefaultMetadata.DefaultValue,
                                         FrameworkPropertyMetadataOptions.None,
                                         new PropertyChangedCallback(OnLocalFontSizePropertyChanged)));

        /// <summary>
        /// The same object backs the GraphsModel property. Assigning this public field directly
        /// skips the property setter's notification and curve rebuild.
        /// </summary>
        public CompareGraphsModel _graphsModel = new CompareGraphsModel();
        /// <summary>
        /// A new overlay is created every time the curve is set, and the event handlers below are
        /// attached to each new instance.
        /// </summary>
        SegmentedHorizontalWaggleLine _segmentedHorizontalWaggleLine;
        /// <summary>
        /// Backing store for OptimizedMaximumCurve: X is the pixel centre of a bin, Y is the pixel
        /// offset from the top of the plot area, and Z is the data value.
        /// </summary>
        XYZPointList _xyzPointList;
        /// <summary>
        /// Flat level in data units used by CreateDefaultOptimizedMaximumCurve.
        /// </summary>
        double _optimizedMaximum = 0;

        public ctrlCompareGraphs()
        {
            InitializeComponent();
            // DataContext and the PlotArea hook wait for Loaded because PlotArea is found inside
            // the chart template.
            this.Loaded += new RoutedEventHandler(ctrlCompareGraphs_Loaded);

            this.MouseWheel += new System.Windows.Input.MouseWheelEventHandler(ctrlCompareGraphs_MouseWheel);
            chartData.SizeChanged += new SizeChangedEventHandler(chartData_SizeChanged);
        }
        private void ctrlCompareGraphs_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
            // Hooked here rather than in the constructor, because before Loaded ChartRoot can
            // still be null.
            this.PlotArea.SizeChanged += PlotArea_SizeChanged;
        }

        private void PlotArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Until a curve has been built there are no Z values to rescale.
            if (OptimizedMaximumCurve != null)
            {
                // Recomputes every pixel position from the stored Z values, so the line keeps its
                // data level at the new plot size.
                UpdateCurrentOptimizedMaximumCurve();
            }
        }

        private void CrosshairContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Console.WriteLine("ddd");
        }

        private void ChartRoot_MouseMove(object sender, MouseEventArgs e)
        {
            System.Console.WriteLine("ChartRoot_MouseMove");
        }

        private void PlotArea_MouseMove(object sender, MouseEventArgs e)
        {
            System.Console.WriteLine("PlotArea_MouseMove");
        }

        #region DesiredRateModeCurveAdjustment
        private void YieldOptimizationLineGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void YieldOptimizationLineGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the grid becomes visible, rebuilding the overlay at the current plot
            // size.
            if ((bool)e.NewValue)
            {
                if (OptimizedMaximumCurve != null)
                {
                    UpdateCurrentOptimizedMaximumCurve();
                }
            }
        }
        #endregion

        #region Zoom

        /// <summary>
        /// Each wheel event moves the font size by exactly one unit, whatever the size of Delta.
        /// The result is kept at 1 or above, so scrolling down from 1 gives 0, which is set back to
        /// 1.
        /// </summary>
        private void ctrlCompareGraphs_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double fontSize = LocalFontSize;
            if (e.Delta > 0)
                fontSize++;
            else
                fontSize--;

            if (fontSize > 0)
                LocalFontSize = fontSize;
            else
                LocalFontSize = 1;
        }
        #endregion

        #region SegmentedHorizontalLineHandler
        /// <summary>
        /// The value is the pixel drag distance of the whole line. A value of zero is ignored.
        /// Every point's Z shifts by the same number of data units, while the stored pixel X and Y
        /// stay as they were until the next rebuild.
        /// </summary>
        private void segmentedHorizontalWaggleLine_WaggleLineChangedEvent(object sender, double value)
        {
            if (value != 0)
            {
                Dictionary<int, double> argements = new Dictionary<int, double>();
                // Screen Y grows downward, so the sign is flipped. For example, with a plot height
                // of 200 and a drag of -20 pixels, p is 0.1; on a 0..100 axis that adds 10 to
                // every Z.
                double p = -1 * (value / PlotArea.ActualHeight);

                // The span of the Y axis in data units. This assumes YAxis is available, which
                // needs the chart's axes to exist.
                var nd = ((NumericAxis)YAxis).ActualMaximum - ((NumericAxis)YAxis).ActualMinimum;

                var valueOffsetInDataUnits = p * (double)nd;

                for (int i = 0; i < OptimizedMaximumCurve.Points.Count; i++)
                {
                    var oldz = OptimizedMaximumCurve.Points[i].Z;
                    var newz = oldz + valueOffsetInDataUnits;
                    OptimizedMaximumCurve.ReplaceAtIndex(i, new XYZPoint<double>(OptimizedMaximumCurve.Points[i].X, OptimizedMaximumCurve.Points[i].Y, newz));
                    // Keyed by point index so the overlay can match each new value to its handle.
                    argements.Add(i, newz);
                }
                _segmentedHorizontalWaggleLine.UpdatePointValues(argements);
                _segmentedHorizontalWaggleLine.UpdateHandles();
                // The model receives the same list instance, not a copy made here.
                this._graphsModel.OptimalYieldCurve = OptimizedMaximumCurve;
            }
        }

        private void segmentedHorizontalWaggleLine_VerticalWaggleHandleMouseUpEvent(object sender, Tuple<int, double> indexAndValue)
        {
            System.Console.WriteLine("000===> " + OptimizedMaximumCurve.Points[0].Z);
            // On release the whole curve is rebuilt from Z, which replaces the overlay with a new
            // instance whose pixel positions match the data.
            UpdateCurrentOptimizedMaximumCurve();
        }

        private void segmentedHorizontalWaggleLine_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void waggleHandle_VerticalWaggleHandleMouseUpEvent(object sender, Tuple<int, double> indexAndValue)
        {
        }

        /// <summary>
        /// Item1 is the handle index and Item2 is its pixel position from the top. The position is
        /// turned into data units as min + (1 - Item2/height) * span. For example, with height 200,
        /// axis 0..100 and Item2 50, yorig is 75, and yp converts that back to 50 pixels. Only that
        /// one point is replaced.
        /// </summary>
        private void segmentedHorizontalWaggleLine_VerticalWaggleHandleChangedEvent(object sender, Tuple<int, double> indexAndValue)
        {
            double n = indexAndValue.Item2 / PlotArea.ActualHeight;
            var x = 1 - n;
            var nd = ((NumericAxis)YAxis).ActualMaximum - ((NumericAxis)YAxis).ActualMinimum;
            double xd = x * (double)nd;
            var yorig = xd + (double)((NumericAxis)YAxis).ActualMinimum;
            var yp = PlotArea.ActualHeight * (1 - (yorig - (double)((NumericAxis)YAxis).ActualMinimum) / ((double)((NumericAxis)YAxis).ActualMaximum - (double)((NumericAxis)YAxis).ActualMinimum));

            OptimizedMaximumCurve.ReplaceAtIndex(indexAndValue.Item1, new XYZPoint<double>(OptimizedMaximumCurve.Points[indexAndValue.Item1].X, yp, yorig));
            Dictionary<int, string> handleArgs = new Dictionary<int, string>();
            // The handle's label shows the new Z with two decimals.
            handleArgs.Add(indexAndValue.Item1, OptimizedMaximumCurve.Points[indexAndValue.Item1].Z.ToString("F2"));
            _segmentedHorizontalWaggleLine.UpdateHandleNames(handleArgs);
            this._graphsModel.OptimalYieldCurve = OptimizedMaximumCurve;
        }
        #endregion

        #region Sensitive Area Event Handlers
        private void CrosshairContainer_MouseMove(object sender, MouseEventArgs e)
        {
            // No crosshair tracking until the mean series has data bound to it.
            if (meanYieldSeries.ItemsSource == null)
                return;

            // Get the current position in UI coordinates
            Point screenPoint = e.GetPosition(this.Crosshair);

            // Convert to plot area coordinate
            GetPlotAreaCoordinates(screenPoint);

            // Update crosshair position
            this.Crosshair.DataContext = screenPoint;
        }

        private void CrosshairContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            SetCrossHairVisibility(true);
        }

        private void CrosshairContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            SetCrossHairVisibility(false);
        }
        #endregion
        /// <summary>
        /// The system cursor is hidden while the crosshair is shown, and the arrow is restored when
        /// it is hidden.
        /// </summary>
        private void SetCrossHairVisibility(bool visible)
        {
            this.Crosshair.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            this.ChartRoot.Cursor = visible ? Cursors.None : Cursors.Arrow;
        }

        private Point GetPlotAreaCoordinates(Point position)
        {
            // Y axis
            IComparable yValue = ((IRangeAxis)this.YAxis).GetValueAtPosition(new UnitValue(this.PlotArea.ActualHeight - position.Y, Unit.Pixels));


            // X axis, the GetValueAtPosition extension method doesn't work for CategoryAxis, so do it manually
            CategoryAxis xAxis = this.XAxis;
            object xValue = xAxis.GetCategoryAtPosition(new UnitValue(position.X, Unit.Pixels));

            Point vector = new Point(Convert.ToDouble(xValue), Convert.ToDouble(yValue));
            return vector;
        }

        #region Properties
        /// <summary>
        /// Every assignment, including the same list again, clears and rebuilds the overlay through
        /// SetYieldOptimizationLine.
        /// </summary>
        public XYZPointList OptimizedMaximumCurve
        {
            get
            {
                return _xyzPointList;
            }

            set
            {
                _xyzPointList = value;
                SetYieldOptimizationLine(_xyzPointList);
            }
        }

        public int FontSizeOffset
        {
            get { return (int)GetValue(FontSizeOffsetProperty); }
            set { SetValue(FontSizeOffsetProperty, value); }
        }

        public double LocalFontSize
        {
            get { return (double)GetValue(LocalFontSizeProperty); }
            set { SetValue(LocalFontSizeProperty, value); }
        }

        private static void OnLocalFontSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                (d as ctrlCompareGraphs).FontSize = (double)e.NewValue;
            }
        }

        /// <summary>
        /// The first visual child of the chart is the root grid of its template. This returns null
        /// before the template has been applied.
        /// </summary>
        protected Grid ChartRoot
        {
            get
            {
                if (VisualTreeHelper.GetChildrenCount(chartData) > 0)
                    return VisualTreeHelper.GetChild(chartData, 0) as Grid;
                return null;
            }
        }

        protected Grid PlotArea
        {
            get
            {
                // FindName searches the namescope of the template root. Unlike YAxis, this does
                // not check ChartRoot for null.
                return this.ChartRoot.FindName("PlotArea") as Grid;
            }
        }

        protected Grid Crosshair
        {
            get
            {
                return this.ChartRoot.FindName("Crosshair") as Grid;
            }
        }

        /// <summary>
        /// Takes the second entry of ActualAxes as the value axis and the first as the category
        /// axis, so the chart must declare its axes in that order.
        /// </summary>
        protected LinearAxis YAxis
        {
            get
            {
                if (chartData.ActualAxes != null && chartData.ActualAxes.Count > 0)
                {
                    return (LinearAxis)chartData.ActualAxes[1];
                }
                return null;
            }
        }

        protected CategoryAxis XAxis
        {
            get
            {
                if (chartData.ActualAxes != null)
                {
                    return (CategoryAxis)chartData.ActualAxes[0];
                }
                return null;
            }
        }

        /// <summary>
        /// The setter runs in a fixed order: it raises a change notification, optionally computes
        /// cost and revenue data, then forces layout, then sets OptimizedMaximum to the highest bin
        /// mean, which builds a flat default curve. If there are no bins, the existing curve is
        /// left as it is.
        /// </summary>
        public CompareGraphsModel GraphsModel
        {
            get
            {
                return _graphsModel;
            }

            set
            {
                _graphsModel = value;
                OnPropertyChanged("GraphsModel");
                if (_graphsModel.ShowCostRevenueData)
                {
                    _graphsModel.SetRevenuesPanelSize();
                    _graphsModel.CalculateCostRevenueData();
                }
                // Forces measure and arrange, so the plot area's ActualWidth and ActualHeight are
                // up to date before the curve's pixel positions are computed.
                this.UpdateLayout();
                if (_graphsModel.HistogramBins.Count > 0)
                {
                    // For example, bin means of 12, 40 and 25 set the flat level to 40.
                    double max = _graphsModel.HistogramBins.Select(hb => hb.Stats.Mean).Max();
                    OptimizedMaximum = max;
                }
            }
        }

        public double OptimizedMaximum
        {
            get
            {
                return _optimizedMaximum;
            }

            set
            {
                _optimizedMaximum = value;
                // Every assignment replaces the current curve with a flat one at this level.
                CreateDefaultOptimizedMaximumCurve();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Helper_Functions
        /// <summary>
        /// Builds a flat curve with one point at the centre of each bin, all at _optimizedMaximum.
        /// With a width of 300 and 3 bins, the X values are 50, 150 and 250. With height 200, axis
        /// 0..100 and a level of 80, each Y is 40. If the model is null or has no bins, nothing
        /// changes.
        /// </summary>
        private void CreateDefaultOptimizedMaximumCurve()
        {
            XYZPointList xyzPointList = new XYZPointList();
            if (GraphsModel != null)
            {
                if (GraphsModel.HistogramBins != null)
                {
                    if (GraphsModel.HistogramBins.Count > 0)
                    {
                        int binCount = GraphsModel.HistogramBins.Count;
                        double binWidth = this.PlotArea.ActualWidth / binCount;
                        for (int i = 0; i < binCount; i++)
                        {
                            // Maps data to pixels: height * (1 - (value - min) / (max - min)). The
                            // same mapping is repeated in the other curve builders.
                            double yVal = this.PlotArea.ActualHeight * (1 - (this._optimizedMaximum - (double)(((NumericAxis)YAxis).ActualMinimum)) / ((double)(((NumericAxis)YAxis).ActualMaximum) - (double)(((NumericAxis)YAxis).ActualMinimum)));
                            xyzPointList.AddPoint(new XYZPoint<double>((binWidth / 2) + (i * binWidth), yVal, this._optimizedMaximum));
                        }
                        OptimizedMaximumCurve = xyzPointList;
                    }
                }
            }
        }

        /// <summary>
        /// One point per bin at that bin's mean plus one standard deviation. Unlike the default
        /// builder, it does not check for a null model or missing bins.
        /// </summary>
        private void CreateZonePotentialOptimizedMaximumCurve()
        {
            XYZPointList xyzPointList = new XYZPointList();
            int binCount = GraphsModel.HistogramBins.Count;
            double binWidth = this.PlotArea.ActualWidth / binCount;
            for (int i = 0; i < binCount; i++)
            {
                MeanValueHistogramBin bin = GraphsModel.HistogramBins[i];
                double yVal = this.PlotArea.ActualHeight * (1 - (bin.MeanPlus1Sd - (double)(((NumericAxis)YAxis).ActualMinimum)) / ((double)(((NumericAxis)YAxis).ActualMaximum) - 
                    (double)(((NumericAxis)YAxis).ActualMinimum)));
                xyzPointList.AddPoint(new XYZPoint<double>((binWidth / 2) + (i * binWidth), yVal, bin.MeanPlus1Sd));
            }
            OptimizedMaximumCurve = xyzPointList;
        }

        /// <summary>
        /// Matches bins by rank: the bin with the k-th largest TrueArea gets the k-th largest mean.
        /// For example, areas [5, 9, 1] and means [10, 30, 20] give new values [20, 30, 10].
        /// </summary>
        private void CreateAreaOptimizedMaximumCurve()
        {
            XYZPointList xyzPointList = new XYZPointList();
            int binCount = GraphsModel.HistogramBins.Count;
            double binWidth = this.PlotArea.ActualWidth / binCount;
            List<Tuple<int, double>> asd = new List<Tuple<int, double>>();
            for (int i = 0; i < binCount; i++)
            {
                MeanValueHistogramBin bin = GraphsModel.HistogramBins[i];
                asd.Add(new Tuple<int, double>(i, bin.TrueArea));
            }
            asd = asd.OrderByDescending(x => x.Item2).ToList();

            List<Tuple<int, double>> zxc = new List<Tuple<int, double>>();
            for (int i = 0; i < binCount; i++)
            {
                MeanValueHistogramBin bin = GraphsModel.HistogramBins[i];
                zxc.Add(new Tuple<int, double>(i, bin.Stats.Mean));
            }
            zxc = zxc.OrderByDescending(x => x.Item2).ToList();

            List<double> newyVal = new List<double>();
            {
                for (int i = 0; i < binCount; i++)
                {
                    MeanValueHistogramBin bin = GraphsModel.HistogramBins[i];
                    // Finds the bin by its TrueArea value. When several bins share an area, they
                    // all resolve to the first matching entry in the sorted list and so get the
                    // same rank and value.
                    int itemInd = asd.Where(x => x.Item2 == bin.TrueArea).First().Item1;
                    int b = 0;
                    // The position of the bin in the area-sorted list is its rank, which then
                    // indexes the mean-sorted list.
                    for (int a = 0; a < asd.Count; a++)
                    {
                        if (itemInd == asd[a].Item1)
                        {
                            b = a;
                            break;
                        }
                    }
                    newyVal.Add(zxc[b].Item2);
                }
            }

            for (int i = 0; i < binCount; i++)
            {
                double yVal = this.PlotArea.ActualHeight * (1 - (newyVal[i] - (double)(((NumericAxis)YAxis).ActualMinimum)) / ((double)(((NumericAxis)YAxis).ActualMaximum) - 
                    (double)(((NumericAxis)YAxis).ActualMinimum)));
                xyzPointList.AddPoint(new XYZPoint<double>((binWidth / 2) + (i * binWidth), yVal, newyVal[i]));
            }
            OptimizedMaximumCurve = xyzPointList;
        }
    
        /// <summary>
        /// Keeps each point's Z and recomputes X and Y for the current plot size. The point count
        /// becomes the bin count. Assigning the result rebuilds the overlay.
        /// </summary>
        private void UpdateCurrentOptimizedMaximumCurve()
        {
            XYZPointList newxyzPointList = new XYZPointList();
            int binCount = OptimizedMaximumCurve.Points.Count;
            double binWidth = this.PlotArea.ActualWidth / binCount;
            for (int i = 0; i < binCount; i++)
            {
                double yVal = this.PlotArea.ActualHeight * (1 - (OptimizedMaximumCurve.Points[i].Z - (double)(((NumericAxis)YAxis).ActualMinimum)) / ((double)(((NumericAxis)YAxis).ActualMaximum) - 
                    (double)(((NumericAxis)YAxis).ActualMinimum)));
                newxyzPointList.AddPoint(new XYZPoint<double>((binWidth / 2) + (i * binWidth), yVal, OptimizedMaximumCurve.Points[i].Z));
            }
            OptimizedMaximumCurve = newxyzPointList;
        }

        /// <summary>
        /// Clears the template's YieldOptimizationLineGrid first, so at most one overlay exists. A
        /// null list leaves the grid empty. Nothing happens before the template and axes exist.
        /// </summary>
        private void SetYieldOptimizationLine(XYZPointList xyzPointList)
        {
            if (this.ChartRoot != null && YAxis != null)
            {
                Grid yieldOptimizationLineGrid = this.ChartRoot.FindName("YieldOptimizationLineGrid") as Grid;
                yieldOptimizationLineGrid.Children.Clear();

                if (xyzPointList != null)
                {
                    _segmentedHorizontalWaggleLine = new SegmentedHorizontalWaggleLine(xyzPointList);
                    _segmentedHorizontalWaggleLine.SizeChanged += new SizeChangedEventHandler(segmentedHorizontalWaggleLine_SizeChanged);
                    _segmentedHorizontalWaggleLine.VerticalWaggleHandleChangedEvent += new SegmentedHorizontalWaggleLine.VerticalWaggleHandleChangedHandler(segmentedHorizontalWaggleLine_VerticalWaggleHandleChangedEvent);
                    _segmentedHorizontalWaggleLine.VerticalWaggleHandleMouseUpEvent += new SegmentedHorizontalWaggleLine.VerticalWaggleHandleChangedHandler(segmentedHorizontalWaggleLine_VerticalWaggleHandleMouseUpEvent);
                    _segmentedHorizontalWaggleLine.WaggleLineChangedEvent += new SegmentedHorizontalWaggleLine.WaggleLineChangedHandler(segmentedHorizontalWaggleLine_WaggleLineChangedEvent);
                    yieldOptimizationLineGrid.Children.Add(_segmentedHorizontalWaggleLine);
                    // The line is sized to the grid, and layout is forced before drawing, so that
                    // DrawSegmentedLine and UpdateHandles work with real dimensions.
                    _segmentedHorizontalWaggleLine.Width = yieldOptimizationLineGrid.ActualWidth;
                    _segmentedHorizontalWaggleLine.Height = yieldOptimizationLineGrid.ActualHeight;
                    _segmentedHorizontalWaggleLine.UpdateLayout();
                    _segmentedHorizontalWaggleLine.DrawSegmentedLine();
                    _segmentedHorizontalWaggleLine.UpdateHandles();
                }
            }
        }

        /// <summary>
        /// Removes the overlay from the grid without changing OptimizedMaximumCurve.
        /// </summary>
        private void DeleteYieldOptimizationLine()
        {
            if (this.ChartRoot != null)
            {
                Grid yieldOptimizationLineGrid = this.ChartRoot.FindName("YieldOptimizationLineGrid") as Grid;
                yieldOptimizationLineGrid.Children.Clear();
            }
        }


        /// <summary>
        /// Each target button builds a curve in its own way and then hands that curve to the model
        /// as OptimalYieldCurve.
        /// </summary>
        private void buttonTargetYieldAreaOptimize_Click(object sender, RoutedEventArgs e)
        {
            CreateAreaOptimizedMaximumCurve();
            this._graphsModel.OptimalYieldCurve = OptimizedMaximumCurve;
        }

        private void buttonTargetYieldMaxZone_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the flat curve at the current OptimizedMaximum level.
            CreateDefaultOptimizedMaximumCurve();
            this._graphsModel.OptimalYieldCurve = OptimizedMaximumCurve;
        }

        private void buttonTargetYieldZonePotential_Click(object sender, RoutedEventArgs e)
        {
            // Uses each bin's mean plus one standard deviation.
            CreateZonePotentialOptimizedMaximumCurve();
            this._graphsModel.OptimalYieldCurve = OptimizedMaximumCurve;
        }

        #region Dependency Property Change Event handlers
        private void chartData_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }


        /// <summary>
        /// Called by the GraphsModel setter before it does any other work.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
        #endregion
    }
}
