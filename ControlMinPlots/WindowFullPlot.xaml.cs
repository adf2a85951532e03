/*
 * Shows a list of X/Y points as a scatter chart, with an optional fitted curve, per-point labels
 * and linear or logarithmic axes, and exports the chart or the points. Every setting that changes
 * the picture (curve fit method, polynomial order, either log axis, labels) runs a static callback
 * that rebuilds a complete PlotModel through SetupPlotModel and assigns it to FitPlotModel,
 * instead of editing the existing model. The constructor only stores inputs; the first model is
 * built in the Loaded handler, which then may pick a fit method from the default fit's runtime
 * type, causing a second rebuild. Each fit helper also stores its fitted parameters in
 * CurrentLinearBestFit, which the equation-to-clipboard menu items read.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot;
using OxyPlot.Series;
using Microsoft.Win32; //for save file dialog

using CommonLib.HelperCode;
using CommonWindows;
using Brushes = System.Windows.Media.Brushes;
using Pen = System.Windows.Media.Pen;

using Annotation = OxyPlot.Annotations.Annotation;
using LogarithmicAxis = OxyPlot.Axes.LogarithmicAxis;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using IDataPoint = OxyPlot.DataPoint;
using ScatterPoint = OxyPlot.Series.ScatterPoint;
using TextAnnotation = OxyPlot.Annotations.TextAnnotation;
using TextualAnnotation = OxyPlot.Annotations.TextualAnnotation;
using LegendOrientation = OxyPlot.LegendOrientation;
using LegendPlacement = OxyPlot.LegendPlacement;
using LegendPosition = OxyPlot.LegendPosition;
using MarkerType = OxyPlot.MarkerType;

namespace ControlMinPlots
{
	/// <summary>
	/// Interaction logic for WindowFullPlot.xaml
	/// </summary>
	public partial class WindowFullPlot : Window
	{
		/// <summary>
		/// Used as the X axis title, the first half of the plot title and the first column name
		/// when points are copied to the clipboard; it has no change callback, so setting it alone
		/// does not redraw the plot.
		/// </summary>
		public static readonly DependencyProperty NameXProperty = DependencyProperty.Register(
			"NameX", typeof(string), typeof(WindowFullPlot), new UIPropertyMetadata(string.Empty));

		public string NameX
		{
			get { return (string)GetValue(NameXProperty); }
			set { SetValue(NameXProperty, value); }
		}

		public static readonly DependencyProperty NameYProperty = DependencyProperty.Register(
			"NameY", typeof(string), typeof(WindowFullPlot), new UIPropertyMetadata(string.Empty));

		public string NameY
		{
			get { return (string)GetValue(NameYProperty); }
			set { SetValue(NameYProperty, value); }
		}

		/// <summary>
		/// Each point's Z is not plotted; it is cast to int and used as a row index into
		/// Annotations when labels are shown.
		/// </summary>
		public static readonly DependencyProperty DataPointsProperty = DependencyProperty.Register(
			"DataPoints", typeof(List<XYZPoint<double>>), typeof(WindowFullPlot), new UIPropertyMetadata(null));

		public List<XYZPoint<double>> DataPoints
		{
			get { return (List<XYZPoint<double>>)GetValue(DataPointsProperty); }
			set { SetValue(DataPointsProperty, value); }
		}

		/// <summary>
		/// Only the runtime type of this value is read, by SetDefaultLinearFit, to choose the
		/// starting curve fit method.
		/// </summary>
		public static readonly DependencyProperty DefaultLinearBestFitProperty = DependencyProperty.Register(
		"DefaultLinearBestFit", typeof(ILinearBestFitParams), typeof(WindowFullPlot), new UIPropertyMetadata(null));

		public ILinearBestFitParams DefaultLinearBestFit
		{
			get { return (ILinearBestFitParams)GetValue(DefaultLinearBestFitProperty); }
			set { SetValue(DefaultLinearBestFitProperty, value); }
		}

		/// <summary>
		/// Written by the fit helpers each time a fitted curve is built, and read by the
		/// equation-to-clipboard menu items; nothing here clears it, so it keeps the last fit's
		/// parameters after the method returns to None.
		/// </summary>
		public static readonly DependencyProperty CurrentLinearBestFitProperty = DependencyProperty.Register(
			"CurrentLinearBestFit", typeof(ILinearBestFitParams), typeof(WindowFullPlot), new UIPropertyMetadata(null));

		public ILinearBestFitParams CurrentLinearBestFit
		{
			get { return (ILinearBestFitParams)GetValue(CurrentLinearBestFitProperty); }
			set { SetValue(CurrentLinearBestFitProperty, value); }
		}

		/// <summary>
		/// Replaced with a new model on every rebuild, never modified in place.
		/// </summary>
		public static readonly DependencyProperty FitPlotModelProperty = DependencyProperty.Register(
			"FitPlotModel", typeof(PlotModel), typeof(WindowFullPlot), new UIPropertyMetadata(null));

		public PlotModel FitPlotModel
		{
			get { return (PlotModel)GetValue(FitPlotModelProperty); }
			set { SetValue(FitPlotModelProperty, value); }
		}

		/// <summary>
		/// Defaults to None, so no fitted line is drawn until a method is chosen or
		/// SetDefaultLinearFit picks one; the callback fires only when the value actually changes.
		/// </summary>
		public static readonly DependencyProperty CurveFitMethodProperty = DependencyProperty.Register(
				"CurveFitMethod", typeof(CurveFitMethods), typeof(WindowFullPlot),
				new FrameworkPropertyMetadata(CurveFitMethods.None, OnCurveFitMethodPropertyChanged));

		public CurveFitMethods CurveFitMethod
		{
			get { return (CurveFitMethods)GetValue(CurveFitMethodProperty); }
			set { SetValue(CurveFitMethodProperty, value); }
		}

		public static void OnCurveFitMethodPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WindowFullPlot c = ((WindowFullPlot)d);
			c.FitPlotModel = c.SetupPlotModel();
		}

		/// <summary>
		/// Fixed choices of polynomial order, 1 to 4, filled in the constructor.
		/// </summary>
		public List<int> PolynomialOrderList { get; set; }

		/// <summary>
		/// Defaults to 2; it only affects the plot while CurveFitMethod is Polynomial, but any
		/// change still rebuilds the model.
		/// </summary>
		public static readonly DependencyProperty PolynomialOrderProperty = DependencyProperty.Register(
			"PolynomialOrder", typeof(int), typeof(WindowFullPlot),
				new FrameworkPropertyMetadata(2, OnPolynomialOrderPropertyChanged));

		public int PolynomialOrder
		{
			get { return (int)GetValue(PolynomialOrderProperty); }
			set { SetValue(PolynomialOrderProperty, value); }
		}

		public static void OnPolynomialOrderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WindowFullPlot c = ((WindowFullPlot)d);
			c.FitPlotModel = c.SetupPlotModel();
		}

		public static readonly DependencyProperty YAxisLogProperty = DependencyProperty.Register(
					"YAxisLog", typeof(bool), typeof(WindowFullPlot),
						new FrameworkPropertyMetadata(false, OnYAxisLogChanged));

		public bool YAxisLog
		{
			get { return (bool)GetValue(YAxisLogProperty); }
			set { SetValue(YAxisLogProperty, value); }
		}

		public static void OnYAxisLogChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WindowFullPlot c = ((WindowFullPlot)d);
			c.FitPlotModel = c.SetupPlotModel();
		}

		public static readonly DependencyProperty XAxisLogProperty = DependencyProperty.Register(
			"XAxisLog", typeof(bool), typeof(WindowFullPlot),
				new FrameworkPropertyMetadata(false, OnXAxisLogChanged));

		public bool XAxisLog
		{
			get { return (bool)GetValue(XAxisLogProperty); }
			set { SetValue(XAxisLogProperty, value); }
		}

		public static void OnXAxisLogChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WindowFullPlot c = ((WindowFullPlot)d);
			c.FitPlotModel = c.SetupPlotModel();
		}

		public static readonly DependencyProperty ShowLabelsProperty = DependencyProperty.Register(
			"ShowLabels", typeof(bool), typeof(WindowFullPlot),
				new FrameworkPropertyMetadata(false, OnShowLabelsPropertyChanged));

		public bool ShowLabels
		{
			get { return (bool)GetValue(ShowLabelsProperty); }
			set { SetValue(ShowLabelsProperty, value); }
		}

		public static void OnShowLabelsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WindowFullPlot c = ((WindowFullPlot)d);
			c.FitPlotModel = c.SetupPlotModel();
		}

		/// <summary>
		/// Any value of zero or below, including the default -1, turns thinning off and shows every
		/// point, because SetupPlotModel thins only when the value is greater than zero.
		/// </summary>
		public static readonly DependencyProperty MaxPointsToDisplayProperty = DependencyProperty.Register(
			"MaxPointsToDisplay", typeof(int), typeof(WindowFullPlot), new UIPropertyMetadata(-1));


		public int MaxPointsToDisplay
		{
			get { return (int)GetValue(MaxPointsToDisplayProperty); }
			set { SetValue(MaxPointsToDisplayProperty, value); }
		}

		/// <summary>
		/// Row source for point labels; each column name is offered as a label choice. The setter
		/// is private, so the table can only be supplied through the constructor.
		/// </summary>
		public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register(
			"Annotations", typeof(DataTable), typeof(WindowFullPlot), new UIPropertyMetadata(null));

		public DataTable Annotations
		{
			get { return (DataTable)GetValue(AnnotationsProperty); }
			private set { SetValue(AnnotationsProperty, value); }
		}

		/// <summary>
		/// Has no change callback; it is read only when a rebuild runs, so menuItemShowLabels_Click
		/// sets it before changing ShowLabels.
		/// </summary>
		public static readonly DependencyProperty AnnotationNameProperty = DependencyProperty.Register(
			"AnnotationName", typeof(string), typeof(WindowFullPlot), new UIPropertyMetadata(string.Empty));

		public string AnnotationName
		{
			get { return (string)GetValue(AnnotationNameProperty); }
			set { SetValue(AnnotationNameProperty, value); }
		}



		#region constructors

		public WindowFullPlot(List<XYZPoint<double>> points, string nameX, string nameY,
			ILinearBestFitParams linearBestFitParams,
			DataTable annotations, int maxPointsToDisplay = -1)
		{
			// InitializeComponent runs first so that named XAML elements exist before the window
			// is used. None of the properties set below have change callbacks, so no plot is built
			// until Loaded.
			InitializeComponent();

			DataPoints = points;
			NameX = nameX;
			NameY = nameY;
			DefaultLinearBestFit = linearBestFitParams;
			Annotations = annotations;
			MaxPointsToDisplay = maxPointsToDisplay;

			PolynomialOrderList = new List<int>() { 1,2,3,4 };

			// The plot is built on Loaded rather than here because it reads the size-dependent
			// plot control and sets the window's DataContext.
			Loaded += WindowFullPlot_Loaded;
		}

		#endregion

		private void WindowFullPlot_Loaded(object sender, RoutedEventArgs e)
		{
			// Built before DataContext is set, so bindings see a ready model when they first
			// resolve.
			FitPlotModel = SetupPlotModel();

			// Attached to both the tunnelling and the bubbling mouse-down event, so one click can
			// reach the handler twice.
			oxyPlotMain.PreviewMouseLeftButtonDown += oxyPlotMain_MouseDown;
			oxyPlotMain.MouseDown += oxyPlotMain_MouseDown;

			DataContext = this;

			// Runs last; if it changes CurveFitMethod, the property callback builds the plot a
			// second time with the chosen fit.
			SetDefaultLinearFit();
		}

		/// <summary>
		/// Only writes the title of the series under the cursor, or "null" and the position, to the
		/// console; nothing on the plot changes.
		/// </summary>
		private void oxyPlotMain_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var p = e.GetPosition(oxyPlotMain);
			// Looks for a series within 5 screen units of the click position.
			Series s = oxyPlotMain.GetSeriesFromPoint(new OxyPlot.ScreenPoint( p.X, p.Y),5);
			if (s == null)
			{
				Console.WriteLine("null " + p.ToString());
				return;
			}
			Console.WriteLine(s.Title + " " + p.ToString());

		}

		#region menuItemHandlers

		private void menuItemSavePlotToSVG_Click(object sender, RoutedEventArgs e)
		{
			SavePlotToSVG();
		}

		private void menuItemSavePlotToFile_Click(object sender, RoutedEventArgs e)
		{
			SavePlotToFile();
		}

		private void menuItemCopyPlotToClipboard_Click(object sender, RoutedEventArgs e)
		{
			SavePlotToClipboard();
		}

		private void menuItemCopyPointsToClipboard_Click(object sender, RoutedEventArgs e)
		{
			CopyPointsToClipboard();
		}

		/// <summary>
		/// Menu state is derived from the property by inverting ShowLabels, not from the item's
		/// previous check mark.
		/// </summary>
		private void menuItemShowLabels_Click(object sender, RoutedEventArgs e)
		{
			menuItemShowLabels.IsChecked = !ShowLabels;
			// Cleared first so that with no table, or a cancelled selection dialog, labels fall
			// back to each point's row index.
			AnnotationName = string.Empty;

			if (menuItemShowLabels.IsChecked && Annotations != null)
			{
				var colList = new List<string>();

				foreach (DataColumn column in Annotations.Columns)
					colList.Add(column.ColumnName);

				// Offers the annotation table's column names; the chosen name becomes the label
				// source column.
				var win = new WindowSelectSingleItemFromList(colList);
				win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				win.ShowDialog();
				if (!win.IsCancelled)
					AnnotationName = win.ListSelection;
			}

			// ShowLabels always flips here, so its callback always rebuilds the plot and picks up
			// the AnnotationName set above.
			ShowLabels = menuItemShowLabels.IsChecked;
		}

		#endregion

		/// <summary>
		/// Writes the hit-test index, item and nearest hit point to the console, bracketed by
		/// marker lines; it changes nothing on the plot.
		/// </summary>
		private void scatterSeries1_MouseDown(object sender, OxyMouseDownEventArgs e)
		{
			Console.WriteLine("<<-----SS--------");

			if (e.HitTestResult != null)
			{
				Console.WriteLine("index = " + e.HitTestResult.Index);
				if (e.HitTestResult.Item != null)
					Console.WriteLine("item = " + e.HitTestResult.Item);

				Console.WriteLine("NearestHitPoint = " + e.HitTestResult.NearestHitPoint.X + "," + e.HitTestResult.NearestHitPoint.Y);
			}

			Console.WriteLine("-------SS------->>");
		}

		private void plotModel_MouseDown(object sender, OxyMouseDownEventArgs e)
		{
			Console.WriteLine("<<------------------");
			if (e.HitTestResult != null)
			{
				Console.WriteLine("index = " + e.HitTestResult.Index);
				if (e.HitTestResult.Item != null)
					Console.WriteLine("item = " + e.HitTestResult.Item);

				Console.WriteLine("NearestHitPoint = " + e.HitTestResult.NearestHitPoint.X + "," + e.HitTestResult.NearestHitPoint.Y);
			}

			Console.WriteLine("------------------>>");
		}

		#region helpers

		/// <summary>
		/// Gathers the window's current property values and passes them to the full builder, so
		/// every callback rebuilds from the same state.
		/// </summary>
		private PlotModel SetupPlotModel()
		{
			return SetupPlotModel(DataPoints, NameX, NameY, CurveFitMethod, PolynomialOrder, ShowLabels, AnnotationName,
				Annotations, MaxPointsToDisplay);
		}

		/// <summary>
		/// Builds a fresh model in a fixed order: legend and title, X and Y axes, thinned scatter
		/// points, optional labels, and last the optional fitted line. Points must be non-null and,
		/// because Max is taken below, non-empty.
		/// </summary>
		private PlotModel SetupPlotModel(
			List<XYZPoint<double>> points, string nameX, string nameY,
			CurveFitMethods curveFitMethod,
			int polynomialOrder,
			bool showLabels, string annotationName = "",
			DataTable annotations = null, int maxDisplayCount = -1)
		{
			// Thinning step: with 2500 points and a cap of 1000, integer division gives 2, so
			// every second point is drawn and 1250 points appear; at or below the cap the step
			// stays 1.
			int displayEvery = 1;
			if (maxDisplayCount > 0)
			{
				int ptCnt = points.Count;

				if (ptCnt > maxDisplayCount)
					displayEvery = Convert.ToInt32(ptCnt / maxDisplayCount);
			}

			var pts = points.Select(v => new KeyValuePair<double, double>(v.X, v.Y)).ToList();

			// Enumerable.Max throws on an empty sequence, so an empty point list fails here.
			var maxY = pts.Select(s => s.Value).Max();
			var minY = pts.Select(s => s.Value).Min();


			#region configure plot model and axes

			var plotModel = new PlotModel();
			plotModel.LegendBorderThickness = 0;
			plotModel.LegendOrientation = LegendOrientation.Horizontal;
			plotModel.LegendPlacement = LegendPlacement.Outside;
			plotModel.LegendPosition = LegendPosition.BottomCenter;

			plotModel.Title = nameX + " vs " + nameY;

			// The axis type is chosen per axis from XAxisLog and YAxisLog; both kinds share the
			// same 10% padding and faint gridline colours (alpha 40 for major, 20 for minor).
			if (XAxisLog)
			{
				var xLogAxis = new LogarithmicAxis
				{
					Position = OxyPlot.Axes.AxisPosition.Bottom,
					Title = nameX,
					MaximumPadding = 0.1,
					MinimumPadding = 0.1,
					MajorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139),
					MajorGridlineStyle = LineStyle.Solid,
					MinorGridlineColor = OxyColor.FromArgb(20, 0, 0, 139),
					MinorGridlineStyle = LineStyle.Solid,
				};
				plotModel.Axes.Add(xLogAxis);
			}
			else
			{
				var xLinAxis = new LinearAxis
				{
					Position = OxyPlot.Axes.AxisPosition.Bottom,
					Title = nameX,
					MaximumPadding = 0.1,
					MinimumPadding = 0.1,
					MajorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139),
					MajorGridlineStyle = LineStyle.Solid,
					MinorGridlineColor = OxyColor.FromArgb(20, 0, 0, 139),
					MinorGridlineStyle = LineStyle.Solid,
				};
				plotModel.Axes.Add(xLinAxis);
			}

			if (YAxisLog)
			{
				var yLogAxis = new LogarithmicAxis
				{
					Position = OxyPlot.Axes.AxisPosition.Left,
					Title = nameY,
					MaximumPadding = 0.1,
					MinimumPadding = 0.1,
					MajorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139),
					MajorGridlineStyle = LineStyle.Solid,
					MinorGridlineColor = OxyColor.FromArgb(20, 0, 0, 139),
					MinorGridlineStyle = LineStyle.Solid,
				};
				plotModel.Axes.Add(yLogAxis);
			}
			else
			{
				var yLinAxis = new LinearAxis
				{
					Position = OxyPlot.Axes.AxisPosition.Left,
					Title = nameY,
					MaximumPadding = 0.1,
					MinimumPadding = 0.1,
					MajorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139),
					MajorGridlineStyle = LineStyle.Solid,
					MinorGridlineColor = OxyColor.FromArgb(20, 0, 0, 139),
					MinorGridlineStyle = LineStyle.Solid,
				};
				plotModel.Axes.Add(yLinAxis);
			}


			#endregion

			#region add data points

			var scatterSeries1 = new ScatterSeries
			{
				MarkerFill = OxyColor.FromArgb(255, 255, 255, 255),
				MarkerStroke = OxyColors.Black,
				MarkerType = MarkerType.Circle,
			};

			// A point is added each time the counter reaches the step, then the counter resets;
			// with a step of 3, the 3rd, 6th, 9th points are kept and the first two are skipped.
			int cnt = 0;
			foreach (var point in points)
			{
				cnt++;
				if (cnt == displayEvery)
				{
					// NaN size and value leave the marker size and colour to the series settings.
					scatterSeries1.Points.Add(new ScatterPoint(point.X, point.Y, double.NaN, double.NaN, null));
					cnt = 0;
				}
			}

			plotModel.Series.Add(scatterSeries1);

			// Labels are added for every point, not just the thinned ones drawn above.
			if (showLabels)
			{
				foreach (var point in points)
				{
					var anno = new TextAnnotation();
					anno.Stroke = OxyColor.FromAColor(100, OxyColors.Gray);
					anno.Background = OxyColor.FromAColor(50, OxyColors.Gray);

					anno.TextPosition = new DataPoint(point.X, point.Y);
					// The label text comes from the point's Z truncated to an int, used as a row
					// index.
					anno.Text = GetAnnotation((int)point.Z, annotationName, annotations);
					// Shifts each label five screen units from its point, upward since screen Y
					// grows downward.
					anno.Offset = new OxyPlot.ScreenVector(0, -5);

					plotModel.Annotations.Add(anno);
				}
			}
			#endregion

			#region add annotated lines

			// The fit uses all points, not the thinned set, so thinning never changes the fitted
			// curve.
			if (curveFitMethod != CurveFitMethods.None)
			{
				var fit = GetFitSeries(points.Select(p => new Point(p.X, p.Y)).ToList(),
					nameX, nameY, curveFitMethod, polynomialOrder);
				plotModel.Series.Add(fit);
			}

			#endregion

			return plotModel;
		}

		/// <summary>
		/// Maps the full type name of the default fit parameters to a fit method; a null value or a
		/// type not listed leaves CurveFitMethod unchanged, and ExponentialWeighted is never chosen
		/// here.
		/// </summary>
		private void SetDefaultLinearFit()
		{
			if (DefaultLinearBestFit == null)
				return;

			switch (DefaultLinearBestFit.GetType().ToString())
			{
				case "CommonLib.HelperCode.LinearBestFitParams":
					CurveFitMethod = CurveFitMethods.StraightLine;
					break;
				case "CommonLib.HelperCode.ExponentialBestFitParams":
					CurveFitMethod = CurveFitMethods.Exponential;
					break;
				case "CommonLib.HelperCode.LogarithmicBestFitParams":
					CurveFitMethod = CurveFitMethods.Logarithmic;
					break;
				case "CommonLib.HelperCode.PowerBestFitParams":
					CurveFitMethod = CurveFitMethods.Power;
					break;
				case "CommonLib.HelperCode.PolynomialBestFitParams":
					CurveFitMethod = CurveFitMethods.Polynomial;
					break;
			}
		}

		/// <summary>
		/// Without a column name or table, the label is the row index itself, so Z = 3.0 gives "3";
		/// otherwise the index must be a valid row in the table and the name a column in it.
		/// </summary>
		private string GetAnnotation(int rowIndex, string annotationName = "", DataTable annotations = null)
		{
			var txt = rowIndex.ToString();

			if (annotationName.Length > 0 && annotations != null)
				txt = annotations.Rows[rowIndex][annotationName].ToString();

			return txt;
		}

		/// <summary>
		/// Dispatches to one fit helper per method; None and any unlisted value give null. Each
		/// helper except the weighted exponential one gets its parameters from LineOfBestFit and
		/// casts them to the concrete type.
		/// </summary>
		private LineSeries GetFitSeries(List<Point> points, string nameX, string nameY,
			CurveFitMethods curveFitMethod, int polynomialOrder)
		{
			var series = new LineSeries();

			switch (curveFitMethod)
			{
				case CurveFitMethods.StraightLine:
					series = GetStraightLineFit(points);
					break;
				case CurveFitMethods.Polynomial:
					series = GetPolynomialFit(points, polynomialOrder);
					break;
				case CurveFitMethods.Exponential:
					series = GetExponentialFit(points);
					break;
				case CurveFitMethods.ExponentialWeighted:
					series = GetWeightedExponentialFit(points);
					break;
				case CurveFitMethods.Logarithmic:
					series = GetLogarithmicFit(points);
					break;
				case CurveFitMethods.Power:
					series = GetPowerFit(points);
					break;
				case CurveFitMethods.None:
				default:
					series = null;
					break;

			}
			return series;
		}

		/// <summary>
		/// Fits first so CurrentLinearBestFit holds the parameters, then samples the line from
		/// them; the legend title is the parameters' own text.
		/// </summary>
		private LineSeries GetStraightLineFit(List<Point> points)
		{
			CurrentLinearBestFit = LineOfBestFit.GetLineOfBestFit(points);

			var series = GetStraightLineFit(points, (LinearBestFitParams)CurrentLinearBestFit);
			series.Title = CurrentLinearBestFit.ToString();
			series.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;

			return series;
		}

		private LineSeries GetStraightLineFit(List<Point> points, LinearBestFitParams linearBestFitParams)
		{
			var lineSeries = new LineSeries();

			// Asks LineOfBestFit for 20 points along the fitted line to draw.
			var bestFitPoints = LineOfBestFit.GetLineOfBestFitPoints(points, linearBestFitParams, 20);

			foreach (var p in bestFitPoints)
				lineSeries.Points.Add(new DataPoint(p.X, p.Y));

			return lineSeries;
		}

		/// <summary>
		/// Same pattern as the straight-line fit, with the order passed through from the
		/// PolynomialOrder property.
		/// </summary>
		private LineSeries GetPolynomialFit(List<Point> points, int polynomialOrder)
		{
			CurrentLinearBestFit = LineOfBestFit.GetPolynomialBestFit(points, polynomialOrder);

			var series = GetPolynomialFit(points, (PolynomialBestFitParams)CurrentLinearBestFit);
			series.Title = CurrentLinearBestFit.ToString();
			series.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;

			return series;
		}

		private LineSeries GetPolynomialFit(List<Point> points, PolynomialBestFitParams polynomialBestFitParams)
		{
			var bestFitpoints = LineOfBestFit.GetPolynomialFitPoints(points, polynomialBestFitParams, 20);

			//Plot best fit
			var lineSeries = new LineSeries();
			foreach (var p in bestFitpoints)
				lineSeries.Points.Add(new DataPoint(p.X, p.Y));

			return lineSeries;
		}

		/// <summary>
		/// Same pattern as the straight-line fit; the cast requires GetExponentialBestFit to return
		/// ExponentialBestFitParams.
		/// </summary>
		private LineSeries GetExponentialFit(List<Point> points)
		{
			CurrentLinearBestFit = LineOfBestFit.GetExponentialBestFit(points);
			var series = GetExponentialFit(points, (ExponentialBestFitParams)CurrentLinearBestFit);
			series.Title = CurrentLinearBestFit.ToString();
			series.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;
			return series;
		}

		private LineSeries GetExponentialFit(List<Point> points,
			ExponentialBestFitParams exponentialBestFitParams)
		{
			var bestFitpoints = LineOfBestFit.GetExponentialBestFitPoints(
				points, exponentialBestFitParams, 20);

			var lineSeries = new LineSeries();
			foreach (var p in bestFitpoints)
				lineSeries.Points.Add(new DataPoint(p.X, p.Y));

			return lineSeries;
		}

		/// <summary>
		/// Fits ln(y) = a + b·x by weighted linear regression with each point weighted by its own
		/// Y, then turns it back into y = A·e^(b·x). Y values must be positive: Math.Log returns
		/// NaN for negatives and negative infinity for zero.
		/// </summary>
		private LineSeries GetWeightedExponentialFit(List<Point> points)
		{
			var maxX = points.Select(s => s.X).Max();
			var minX = points.Select(s => s.X).Min();

			var constantsWeight = LineOfBestFit.WeightedLinearRegression(
			  points.Select(s => s.X).ToArray(),
			  points.Select(s => Math.Log(s.Y)).ToArray(),
			  points.Select(s => s.Y).ToArray()
			);

			var lineSeries = new LineSeries();
			int pointCount = 20;
			// Undoes the log on the intercept: a constant of 0.693 gives A ≈ 2, so the curve is y
			// = 2·e^(b·x); element 1 is used directly as the exponent slope b.
			double yIntercept = Math.Pow(Math.E, constantsWeight[0]);
			double slope = constantsWeight[1];
			// Builds the parameter object here, since no LineOfBestFit call returns one for the
			// weighted fit.
			CurrentLinearBestFit = new ExponentialBestFitParams() { YIntercept = yIntercept, Slope = slope, R2 = LineOfBestFit.ExponentialFitR2(yIntercept, slope, points) };
			// The loop runs from 0 to 20 inclusive, so it draws 21 evenly spaced points across the
			// data's X range; for X from 0 to 10 the step is 0.5.
			for (int i = 0; i <= pointCount; i++)
			{
				double xx = minX + i * (maxX - minX) / pointCount;
				double yy = yIntercept * Math.Pow(Math.E, slope * xx);
				lineSeries.Points.Add(new DataPoint(xx, yy));
			}

			var str = new StringBuilder();
			// This title is assembled here rather than from the parameters' ToString, and shows
			// the intercept's absolute value rounded to two places.
			str.Append("y = " + (Math.Abs(Math.Round(yIntercept, 2))) + " * e ^ (" + Math.Round(slope, 2) + " * x)");
			str.Append(" [r2 = " + Math.Round(LineOfBestFit.ExponentialFitR2(yIntercept, slope, points), 2) + "]");

			lineSeries.Title = str.ToString();
			lineSeries.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;

			return lineSeries;
		}

		/// <summary>
		/// Same pattern as the straight-line fit; the cast requires GetLogarithmicBestFit to return
		/// LogarithmicBestFitParams.
		/// </summary>
		private LineSeries GetLogarithmicFit(List<Point> points)
		{
			CurrentLinearBestFit = LineOfBestFit.GetLogarithmicBestFit(points);
			var series = GetLogarithmicFit(points, (LogarithmicBestFitParams)CurrentLinearBestFit);
			series.Title = CurrentLinearBestFit.ToString();
			series.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;
			return series;
		}

		private LineSeries GetLogarithmicFit(List<Point> points,
			LogarithmicBestFitParams logarithmicBestFitParams)
		{
			var bestFitpoints = LineOfBestFit.GetLogarithmicBestFitPoints(
				points, logarithmicBestFitParams, 20);

			var lineSeries = new LineSeries();
			foreach (var p in bestFitpoints)
				lineSeries.Points.Add(new DataPoint(p.X, p.Y));

			return lineSeries;
		}

		/// <summary>
		/// Same pattern as the straight-line fit; the cast requires GetPowerBestFit to return
		/// PowerBestFitParams.
		/// </summary>
		private LineSeries GetPowerFit(List<Point> points)
		{
			CurrentLinearBestFit = LineOfBestFit.GetPowerBestFit(points);
			var series = GetPowerFit(points, (PowerBestFitParams)CurrentLinearBestFit);
			series.Title = CurrentLinearBestFit.ToString();
			series.InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline;
			return series;
		}

		private LineSeries GetPowerFit(List<Point> points,
			PowerBestFitParams powerBestFitParams)
		{
			var bestFitpoints = LineOfBestFit.GetPowerBestFitPoints(points, powerBestFitParams, 20);

			var lineSeries = new LineSeries();
			foreach (var p in bestFitpoints)
				lineSeries.Points.Add(new DataPoint(p.X, p.Y));
			return lineSeries;
		}

		/// <summary>
		/// Exports the current model, not a screenshot, at the plot grid's present size; returns
		/// true also when the dialog is cancelled, and false only when an exception is caught.
		/// </summary>
		private bool SavePlotToSVG()
		{
			try
			{
				var dialog = new SaveFileDialog();
				dialog.Filter = "SVG files (*.svg)|*.svg";
				dialog.FilterIndex = 1;
				dialog.RestoreDirectory = true;

				// ShowDialog returns a nullable bool; treating null as false counts it as a
				// cancel.
				if (dialog.ShowDialog() ?? false)
				{
					using (var stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
					{
						var rc = new OxyPlot.Wpf.ShapesRenderContext(null);
						OxyPlot.SvgExporter.Export(
							FitPlotModel, stream, plotGrid.ActualWidth, plotGrid.ActualHeight,
							true, rc);
					}
				}

				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show("There was an error copying the plot." +
					Environment.NewLine + e.Message);
				return false;
			}
		}

		/// <summary>
		/// GetSnapShot returns null for a zero-sized grid, and Clipboard.SetImage throws on null,
		/// so that case ends in the error message and a false result.
		/// </summary>
		private bool SavePlotToClipboard()
		{
			try
			{
				var bmp = GetSnapShot(plotGrid);
				Clipboard.SetImage(bmp);
				Console.Beep();
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show("There was an error copying the plot." +
					Environment.NewLine + e.Message);
				return false;
			}
		}

		/// <summary>
		/// The snapshot is taken before the dialog opens. The result reflects only exceptions
		/// caught here; a cancelled dialog or a false from SaveSnapshotImage still returns true.
		/// </summary>
		private bool SavePlotToFile()
		{
			try
			{
				var bmp = GetSnapShot(plotGrid);

				var dialog = new SaveFileDialog();
				dialog.Filter = "png files (*.png)|*.png|tif files (*.tif)|*.tif|" +
					"gif files (*.gif)|*.gif|jpg files (*.jpg)|*.jpg|bmp files (*.bmp)|*.bmp|All files (*.*)|*.*";
				dialog.FilterIndex = 1;
				dialog.RestoreDirectory = true;

				if (dialog.ShowDialog() ?? false)
				{
					var fileName = dialog.FileName;
					SaveSnapshotImage(fileName, bmp);
				}

				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show("There was an error writing the image file." +
					Environment.NewLine + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Chooses the encoder from the lower-cased extension, so ".PNG" matches but ".jpeg" and
		/// ".tiff" do not and reach the unsupported-type message; JPEG is written at full quality
		/// and TIFF uncompressed.
		/// </summary>
		private bool SaveSnapshotImage(string filename, BitmapSource bmp)
		{
			try
			{
				using (var outStream = System.IO.File.Open(
					filename, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					// Pick the encoder from the file extension
					var ext = System.IO.Path.GetExtension(filename).ToLowerInvariant();
					BitmapEncoder encoder;
					switch (ext)
					{
						case ".gif":
							encoder = new GifBitmapEncoder();
							break;
						case ".png":
							encoder = new PngBitmapEncoder();
							break;
						case ".jpg":
							encoder = new JpegBitmapEncoder() { QualityLevel = 100 };
							break;
						case ".bmp":
							encoder = new BmpBitmapEncoder();
							break;
						case ".tif":
							encoder = new TiffBitmapEncoder() { Compression = TiffCompressOption.None };
							break;
						default:
							MessageBox.Show("Sorry, that file type is not supported!");
							return false;
					}

					// Converts the premultiplied Pbgra32 snapshot to straight Bgra32 before it is
					// handed to the encoder.
					var converted = new FormatConvertedBitmap();
					converted.BeginInit();
					converted.Source = bmp;
					converted.DestinationFormat = PixelFormats.Bgra32;
					converted.EndInit();

					// Push the bitmap to the encoder
					encoder.Frames.Add(BitmapFrame.Create(converted));

					// Save the new image to the stream
					encoder.Save(outStream);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("There was an error writing the image file." +
					Environment.NewLine + e.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Copies X and Y only, not Z, into a two-column table named after the axes; equal axis
		/// names would make the second column add throw a duplicate-name exception. The beep sounds
		/// only when the helper reports success.
		/// </summary>
		private void CopyPointsToClipboard()
		{
			var dt = new DataTable();

			dt.Columns.Add(new DataColumn(NameX));
			dt.Columns.Add(new DataColumn(NameY));

			foreach (var point in DataPoints)
			{
				var row = dt.NewRow();
				row[NameX] = point.X;
				row[NameY] = point.Y;
				dt.Rows.Add(row);
			}

			if (DataTableHelpers.CopyDataTableToExcelCompatibleFormatOnClipboard(dt))
				Console.Beep();
		}

		/// <summary>
		/// Sizes are truncated to whole pixels, and a zero width or height returns null. At 96 DPI
		/// one pixel equals one device-independent unit.
		/// </summary>
		private BitmapSource GetSnapShot(FrameworkElement frameworkElement)
		{
			int height = (int)frameworkElement.ActualHeight;
			int width = (int)frameworkElement.ActualWidth;
			if (height * width > 0)
			{
				var renderTarget = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
				// Painting the element through a VisualBrush into a rectangle at the origin
				// renders it at 0,0 in the bitmap, whatever its offset within its parent.
				var sourceBrush = new VisualBrush(frameworkElement);

				var drawingVisual = new DrawingVisual();
				var drawingContext = drawingVisual.RenderOpen();

				using (drawingContext)
				{
					drawingContext.DrawRectangle(sourceBrush, null,
						new Rect(new Point(0, 0), new Point(width, height)));
				}
				renderTarget.Render(drawingVisual);
				return renderTarget;
			}
			return null;
		}

		#endregion


		#region other menu items

		/// <summary>
		/// Does nothing until a fit has been built; otherwise copies the parameters' text, which is
		/// also the fitted line's legend title for every method except the weighted exponential
		/// one.
		/// </summary>
		private void menuItemEquationToClipboard_Click(object sender, RoutedEventArgs e)
		{
			if (CurrentLinearBestFit == null)
				return;
			Clipboard.SetText(CurrentLinearBestFit.ToString());
			Console.Beep();
		}

		/// <summary>
		/// Same guard as above, but copies the parameters' ToMapMathString text instead.
		/// </summary>
		private void menuItemEquationToClipboardInMapMathFormat_Click(object sender, RoutedEventArgs e)
		{
			if (CurrentLinearBestFit == null)
				return;
			Clipboard.SetText(CurrentLinearBestFit.ToMapMathString());
			Console.Beep();
		}

		#endregion
	}
}
