/*
 * Draws a small density scatter plot. Setting XyzPoints computes X and Y statistics, bins every
 * point into a grid of counts, and turns those counts into square-root-scaled opacities of blue
 * pixels, which are stored in PlotImage. Setting LinearBestFit removes the previous red segments
 * from rootCanvas and draws the chosen fitted curve in the same pixel space. It uses the StatsX
 * and StatsY left by the last DisplayPlot, so points must be set before the fit. Hovering changes
 * the border brush, and clicking the image opens a modal window with the same data and settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using CommonLib.HelperCode;
using ControlMinPlots;

namespace ControlMiniPlots
{
    public partial class ctrlXyScatter : UserControl
    {
        /// <summary>
        /// Grid size in pixels, exposed read-only through PlotWidth and PlotHeight. Both the
        /// density bitmap and the best-fit mapping scale by (size - 1), so 101 gives pixel indices
        /// 0 to 100.
        /// </summary>
        private int _plotWidth = 101;
        private int _plotHeight = 101;

        /// <summary>
        /// The normal border brush has alpha 0, so the border keeps its space but shows only while
        /// the mouse is over it.
        /// </summary>
        private SolidColorBrush _borderBrushNormal;
        private SolidColorBrush _borderBrushHighlight;

        /// <summary>
        /// Red segments currently on rootCanvas, kept so the next fit change can remove exactly
        /// these and nothing else.
        /// </summary>
        private List<Line> _bestFitLines = new List<Line>();

        public ctrlXyScatter()
        {
            InitializeComponent();

            // Bindings in the control's markup resolve against its own dependency properties, such
            // as PlotImage.
            DataContext = this;

            _borderBrushNormal = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            _borderBrushHighlight = new SolidColorBrush(Colors.LightGray);

            // Frozen brushes are immutable and can be assigned repeatedly without being copied or
            // tracked for changes.
            _borderBrushNormal.Freeze();
            _borderBrushHighlight.Freeze();
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            borderPlot.BorderBrush = _borderBrushHighlight;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            borderPlot.BorderBrush = _borderBrushNormal;
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowLargePlot();
        }

        public WriteableBitmap PlotImage
        {
            get { return (WriteableBitmap)GetValue(PlotImageProperty); }
            set { SetValue(PlotImageProperty, value); }
        }

        /// <summary>
        /// DisplayPlot assigns a new frozen bitmap on each rebuild.
        /// </summary>
        public static readonly DependencyProperty PlotImageProperty =
           DependencyProperty.Register("PlotImage", typeof(WriteableBitmap), typeof(ctrlXyScatter), new UIPropertyMetadata(null));

        public List<XYZPoint<double>> XyzPoints
        {
            get { return (List<XYZPoint<double>>)GetValue(XyPointsProperty); }
            set { SetValue(XyPointsProperty, value); }
        }

        /// <summary>
        /// Assigning a different list rebuilds the image. Adding to or editing the same list in
        /// place does not raise the change callback, so no redraw happens.
        /// </summary>
        public static readonly DependencyProperty XyPointsProperty =
            DependencyProperty.Register("XyzPoints", typeof(List<XYZPoint<double>>), typeof(ctrlXyScatter), new FrameworkPropertyMetadata(null, OnSelectedRasterStoresPropertyChanged));

        public static void OnSelectedRasterStoresPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ctrlXyScatter c = (ctrlXyScatter)d;
            c.DisplayPlot();
        }

        public DataTable Annotations
        {
            get { return (DataTable)GetValue(AnnotationsProperty); }
            set { SetValue(AnnotationsProperty, value); }
        }

        public static readonly DependencyProperty AnnotationsProperty =
            DependencyProperty.Register("Annotations", typeof(DataTable), typeof(ctrlXyScatter), new UIPropertyMetadata(null));

        public ILinearBestFitParams LinearBestFit
        {
            get { return (ILinearBestFitParams)GetValue(LinearBestFitProperty); }
            set { SetValue(LinearBestFitProperty, value); }
        }

        /// <summary>
        /// The change callback redraws the curve. This needs StatsX and StatsY to have been set by
        /// an earlier DisplayPlot.
        /// </summary>
        public static readonly DependencyProperty LinearBestFitProperty =
            DependencyProperty.Register("LinearBestFit", typeof(ILinearBestFitParams), typeof(ctrlXyScatter), new FrameworkPropertyMetadata(null, OnLinearBestFitPropertyChanged));

        public static void OnLinearBestFitPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ctrlXyScatter c = (ctrlXyScatter)d;
            c.DisplayLinearBestFit();
        }

        public int MaxPointsToDisplayInExpandedPlot
        {
            get { return (int)GetValue(MaxPointsToDisplayInExpandedPlotProperty); }
            set { SetValue(MaxPointsToDisplayInExpandedPlotProperty, value); }
        }

        /// <summary>
        /// The default of -1 is passed unchanged to WindowFullPlot, which decides what it means.
        /// </summary>
        public static readonly DependencyProperty MaxPointsToDisplayInExpandedPlotProperty =
            DependencyProperty.Register("MaxPointsToDisplayInExpandedPlot", typeof(int), typeof(ctrlXyScatter), new UIPropertyMetadata(-1));

        public string IndependentVariable
        {
            get { return (string)GetValue(IndependentVariableProperty); }
            set { SetValue(IndependentVariableProperty, value); }
        }

        public static readonly DependencyProperty IndependentVariableProperty =
            DependencyProperty.Register("IndependentVariable", typeof(string), typeof(ctrlXyScatter), new UIPropertyMetadata(string.Empty));

        public string DependentVariable
        {
            get { return (string)GetValue(DependentVariableProperty); }
            set { SetValue(DependentVariableProperty, value); }
        }

        public static readonly DependencyProperty DependentVariableProperty =
            DependencyProperty.Register("DependentVariable", typeof(string), typeof(ctrlXyScatter), new UIPropertyMetadata(string.Empty));

        public int PlotWidth
        {
            get { return _plotWidth; }
        }

        public int PlotHeight
        {
            get { return _plotHeight; }
        }

        /// <summary>
        /// CalcStats overwrites these on every plot, and DisplayLinearBestFit reuses them so the
        /// curve and the points share one mapping.
        /// </summary>
        public DataStatistics StatsX { get; set; }

        public DataStatistics StatsY { get; set; }

        private void DisplayPlot()
        {
            // With no points the previous image and statistics are left in place.
            if (XyzPoints == null) { return; }

            CalcStats();

            int x;
            int y;

            // Both arrays are indexed [column, row].
            int[,] counts = new int[PlotWidth, PlotHeight];
            byte[,] opacity = new byte[PlotWidth, PlotHeight];

            double minX = StatsX.Minimum;
            double maxX = StatsX.Maximum;
            double rangeX = maxX - minX;

            double minY = StatsY.Minimum;
            double maxY = StatsY.Maximum;
            double rangeY = maxY - minY;

            int maxCount = 0;

            foreach (XYZPoint<double> p in XyzPoints)
            {
                // Example with minX 0, maxX 10, and p.X 2.5: 100 * 2.5 / 10 = 25. Convert.ToInt32
                // rounds to the nearest integer, and exact halves go to the even one. Y is
                // inverted, so maxY lands on row 0 (top) and minY on row 100. If every X is equal,
                // rangeX is 0 and all points go to column 50.
                x = rangeX == 0 ? Convert.ToInt32((PlotWidth - 1) / 2) : Convert.ToInt32((PlotWidth - 1) * (p.X - minX) / rangeX);
                y = rangeY == 0 ? Convert.ToInt32((PlotHeight - 1) / 2) : Convert.ToInt32((PlotHeight - 1) * (1 - (p.Y - minY) / rangeY));

                counts[x, y] += 1;

                if (counts[x, y] > maxCount) { maxCount = counts[x, y]; }
            }

            // Square-root scaling keeps sparse cells visible. For example, if maxCount is 16, a
            // cell with 4 gets 255 * 2 / 4 = 127.5, which rounds to 128. Empty cells stay 0, and
            // the densest cell gets 255.
            double maxSqrt = Math.Sqrt(maxCount);

            for (int i = 0; i < PlotWidth; i++)
            {
                for (int j = 0; j < PlotHeight; j++)
                {
                    // When no cell was counted, maxSqrt is 0 and every opacity is 0 instead of a
                    // division by zero.
                    opacity[i, j] = maxSqrt == 0 ? (byte)0 : Convert.ToByte(255 * Math.Sqrt(counts[i, j]) / maxSqrt);
                }
            }

            PlotImage = CreateBitmap(opacity, Colors.Blue);
        }

        private void CalcStats()
        {
            StatsX = StatsHelpers.GetStatisticsFromList(XyzPoints.Select(p => p.X).ToList());
            StatsY = StatsHelpers.GetStatisticsFromList(XyzPoints.Select(p => p.Y).ToList());
        }

        private void DisplayLinearBestFit()
        {
            // Old segments are removed before the null check, so setting the fit to null just
            // clears the curve.
            foreach (Line oldLine in _bestFitLines) { rootCanvas.Children.Remove(oldLine); }
            _bestFitLines.Clear();

            if (LinearBestFit == null) { return; }

            double minX = StatsX.Minimum;
            double maxX = StatsX.Maximum;
            double rangeX = maxX - minX;

            double minY = StatsY.Minimum;
            double maxY = StatsY.Maximum;
            double rangeY = maxY - minY;

            List<Point> points = new List<Point>();

            // Dispatch is by exact runtime type name. Any other implementation, including a
            // subclass, leaves points empty and draws nothing.
            switch (LinearBestFit.GetType().ToString())
            {
                case "CommonLib.HelperCode.LinearBestFitParams":
                    points = LineOfBestFit.GetLineOfBestFitPoints(XyzPoints.Select(p => new Point(p.X, p.Y)).ToList(), LinearBestFit as LinearBestFitParams, 10);
                    break;
                case "CommonLib.HelperCode.ExponentialBestFitParams":
                    points = LineOfBestFit.GetExponentialBestFitPoints(XyzPoints.Select(p => new Point(p.X, p.Y)).ToList(), LinearBestFit as ExponentialBestFitParams, 10);
                    break;
                case "CommonLib.HelperCode.LogarithmicBestFitParams":
                    points = LineOfBestFit.GetLogarithmicBestFitPoints(XyzPoints.Select(p => new Point(p.X, p.Y)).ToList(), LinearBestFit as LogarithmicBestFitParams, 10);
                    break;
                case "CommonLib.HelperCode.PowerBestFitParams":
                    points = LineOfBestFit.GetPowerBestFitPoints(XyzPoints.Select(p => new Point(p.X, p.Y)).ToList(), LinearBestFit as PowerBestFitParams, 10);
                    break;
                case "CommonLib.HelperCode.PolynomialBestFitParams":
                    points = LineOfBestFit.GetPolynomialFitPoints(XyzPoints.Select(p => new Point(p.X, p.Y)).ToList(), LinearBestFit as PolynomialBestFitParams, 10);
                    break;
            }

            for (int i = 0; i < points.Count - 1; i++)
            {
                Point p1 = points[i];
                Point p2 = points[i + 1];

                // This is the same mapping as DisplayPlot, but without rounding, so the curve
                // lines up with the density pixels. A zero range makes the division produce
                // infinity or NaN.
                Point P1 = new Point((PlotWidth - 1) * (p1.X - minX) / rangeX, (PlotHeight - 1) * (1 - (p1.Y - minY) / rangeY));
                Point P2 = new Point((PlotWidth - 1) * (p2.X - minX) / rangeX, (PlotHeight - 1) * (1 - (p2.Y - minY) / rangeY));

                // Segments with any infinite or NaN end are skipped. This covers a zero data range
                // and fit points that map outside real numbers.
                if (!double.IsInfinity(P1.X) && !double.IsInfinity(P1.Y) && !double.IsInfinity(P2.X) && !double.IsInfinity(P2.Y) && !double.IsNaN(P1.X) && !double.IsNaN(P1.Y) && !double.IsNaN(P2.X) && !double.IsNaN(P2.Y))
                {
                    Line line = new Line();

                    line.X1 = P1.X;
                    line.Y1 = P1.Y;
                    line.X2 = P2.X;
                    line.Y2 = P2.Y;
                    // A new unfrozen brush is created for each segment.
                    line.Stroke = new SolidColorBrush(Colors.Red);

                    rootCanvas.Children.Add(line);
                    _bestFitLines.Add(line);
                }
            }
        }

        private WriteableBitmap CreateBitmap(byte[,] opacityArray, Color color)
        {
            int width = opacityArray.GetLength(0);
            int height = opacityArray.GetLength(1);

            // Pbgra32 stores four bytes per pixel in the order blue, green, red, alpha, which the
            // writes below follow.
            WriteableBitmap bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);

            // For the 101 by 101 grid this gives 4 bytes per pixel, a stride of 404, and 40804
            // bytes in total.
            int bytesPerPixel = (bitmap.Format.BitsPerPixel + 7) / 8;
            int stride = bitmap.PixelWidth * bytesPerPixel;
            int arraySize = stride * bitmap.PixelHeight;

            byte[] pixels = new byte[arraySize];
            Int32Rect rect = new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);

            int index = 0;

            // Rows form the outer loop, so index advances in memory order: row by row, left to
            // right within each row.
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    // Cells with zero opacity are written as fully transparent black, whatever the
                    // colour argument is.
                    if (opacityArray[i, j] == 0)
                    {
                        pixels[index++] = 0; //blue
                        pixels[index++] = 0; //green
                        pixels[index++] = 0; //red
                        pixels[index++] = 0; //opacity
                    }
                    else
                    {
                        pixels[index++] = color.B;
                        pixels[index++] = color.G;
                        pixels[index++] = color.R;
                        pixels[index++] = opacityArray[i, j];
                    }
                }
            }

            bitmap.WritePixels(rect, pixels, stride, 0);

            // Freezing makes the bitmap read-only after its single write, before it is assigned to
            // PlotImage.
            bitmap.Freeze();

            return bitmap;
        }

        public void ShowLargePlot()
        {
            // The dialog gets the full data, the labels, the current fit, the annotations and the
            // point limit, not the downsampled bitmap.
            WindowFullPlot w = new WindowFullPlot(XyzPoints, IndependentVariable, DependentVariable, LinearBestFit, Annotations, MaxPointsToDisplayInExpandedPlot);
            // The owner is the nearest ancestor Window, so CenterOwner can centre the dialog over
            // it. ShowDialog blocks until the dialog closes.
            w.Owner = UIHelper.TryFindParent<Window>(this);
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.ShowDialog();
        }
    }
}
