// Stands in for System.Windows.Controls.DataVisualization.Charting.Chart of the WPF Toolkit (not served):
// holds the series (its content), works out the axes (one category axis, a value axis per series), places them
// around the plot area of its template and draws the columns and lines into it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.DataVisualization.Charting.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace System.Windows.Controls.DataVisualization.Charting
{
    [ContentProperty("Series")]
    public class Chart : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Chart), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleStyleProperty = DependencyProperty.Register("TitleStyle", typeof(Style), typeof(Chart), new PropertyMetadata(null));
        public static readonly DependencyProperty LegendTitleProperty = DependencyProperty.Register("LegendTitle", typeof(object), typeof(Chart), new PropertyMetadata(null));
        public static readonly DependencyProperty LegendStyleProperty = DependencyProperty.Register("LegendStyle", typeof(Style), typeof(Chart), new PropertyMetadata(null));
        public static readonly DependencyProperty ChartAreaStyleProperty = DependencyProperty.Register("ChartAreaStyle", typeof(Style), typeof(Chart), new PropertyMetadata(null));
        public static readonly DependencyProperty PlotAreaStyleProperty = DependencyProperty.Register("PlotAreaStyle", typeof(Style), typeof(Chart), new PropertyMetadata(null));

        /// <summary>
        /// This stub cycles through six fixed brushes by series index, while the toolkit Chart has
        /// a settable Palette property of resource dictionaries.
        /// </summary>
        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.ForestGreen, Brushes.Goldenrod, Brushes.MediumPurple, Brushes.Gray };

        private readonly ObservableCollection<Series> _series = new ObservableCollection<Series>();
        private readonly ObservableCollection<Axis> _axes = new ObservableCollection<Axis>();
        private readonly List<Axis> _actualAxes = new List<Axis>();
        private readonly CategoryAxis _defaultCategoryAxis = new CategoryAxis { Orientation = AxisOrientation.X };
        private readonly Canvas _seriesCanvas = new Canvas { ClipToBounds = true };
        private EdgePanel _chartArea;
        private Grid _plotArea;
        private Legend _legend;

        static Chart()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));
        }

        public Chart()
        {
            _series.CollectionChanged += Series_CollectionChanged;
        }

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Style TitleStyle
        {
            get { return (Style)GetValue(TitleStyleProperty); }
            set { SetValue(TitleStyleProperty, value); }
        }

        public object LegendTitle
        {
            get { return GetValue(LegendTitleProperty); }
            set { SetValue(LegendTitleProperty, value); }
        }

        public Style LegendStyle
        {
            get { return (Style)GetValue(LegendStyleProperty); }
            set { SetValue(LegendStyleProperty, value); }
        }

        public Style ChartAreaStyle
        {
            get { return (Style)GetValue(ChartAreaStyleProperty); }
            set { SetValue(ChartAreaStyleProperty, value); }
        }

        public Style PlotAreaStyle
        {
            get { return (Style)GetValue(PlotAreaStyleProperty); }
            set { SetValue(PlotAreaStyleProperty, value); }
        }

        public Collection<Series> Series
        {
            get { return _series; }
        }

        /// <summary>
        /// Axes added here are never read, because Refresh builds its axes from the series alone;
        /// the toolkit Chart lets series use the axes in this collection.
        /// </summary>
        public Collection<Axis> Axes
        {
            get { return _axes; }
        }

        /// <summary>
        /// The axes in use: the category axis first, then the value axes in the order of their series.
        /// </summary>
        public ReadOnlyCollection<Axis> ActualAxes
        {
            get { return _actualAxes.AsReadOnly(); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return _series.GetEnumerator(); }
        }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Series series in e.OldItems)
                {
                    series.Owner = null;
                    RemoveLogicalChild(series);
                }
            if (e.NewItems != null)
                foreach (Series series in e.NewItems)
                {
                    series.Owner = this;
                    AddLogicalChild(series);
                }
            Refresh();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_plotArea != null)
            {
                _plotArea.SizeChanged -= PlotArea_SizeChanged;
                _plotArea.Children.Remove(_seriesCanvas);
            }
            if (_chartArea != null)
                foreach (Axis axis in _actualAxes)
                    _chartArea.Children.Remove(axis);

            _chartArea = GetTemplateChild("ChartArea") as EdgePanel;
            _plotArea = GetTemplateChild("PlotArea") as Grid;
            _legend = GetTemplateChild("Legend") as Legend;
            if (_plotArea != null)
            {
                _plotArea.Children.Insert(0, _seriesCanvas);
                _plotArea.SizeChanged += PlotArea_SizeChanged;
            }
            _actualAxes.Clear();
            Refresh();
        }

        private void PlotArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawSeries();
        }

        private List<DataPointSeries> VisibleSeries
        {
            get { return _series.OfType<DataPointSeries>().Where(s => s.Visibility == Visibility.Visible).ToList(); }
        }

        private static NumericAxis DependentAxisOf(DataPointSeries series)
        {
            NumericAxis axis = series.DependentRangeAxis as NumericAxis;
            if (axis != null)
                return axis;
            if (series.DefaultDependentAxis == null)
                series.DefaultDependentAxis = new LinearAxis { Orientation = AxisOrientation.Y };
            return series.DefaultDependentAxis;
        }

        /// <summary>
        /// Work out categories and ranges from the visible series, place the axes and draw.
        /// </summary>
        internal void Refresh()
        {
            List<DataPointSeries> visibleSeries = VisibleSeries;
            Dictionary<DataPointSeries, List<KeyValuePair<object, double>>> data = visibleSeries.ToDictionary(s => s, s => s.GetDataPoints());

            // Only a CategoryAxis can serve as the independent axis here and any other
            // IndependentAxis is ignored, while the toolkit also plots against numeric and date
            // axes.
            CategoryAxis categoryAxis = _series.OfType<DataPointSeries>().Select(s => s.IndependentAxis).OfType<CategoryAxis>().FirstOrDefault() ?? _defaultCategoryAxis;
            categoryAxis.Categories = data.Values.SelectMany(points => points.Select(p => p.Key)).Distinct().ToList();

            List<Axis> axes = new List<Axis> { categoryAxis };
            foreach (DataPointSeries series in visibleSeries)
            {
                NumericAxis valueAxis = DependentAxisOf(series);
                if (axes.Contains(valueAxis))
                    continue;
                List<DataPointSeries> seriesOnAxis = visibleSeries.Where(s => DependentAxisOf(s) == valueAxis).ToList();
                List<double> values = seriesOnAxis.SelectMany(s => data[s].Select(p => p.Value)).ToList();
                if (seriesOnAxis.Any(s => s is ColumnSeries))
                    values.Add(0);
                if (values.Count == 0)
                    values.Add(0);
                valueAxis.SetDataRange(values.Min(), values.Max());
                axes.Add(valueAxis);
            }

            if (_chartArea != null)
            {
                foreach (Axis axis in _actualAxes.Except(axes))
                    _chartArea.Children.Remove(axis);
                foreach (Axis axis in axes.Except(_actualAxes))
                {
                    EdgePanel.SetEdge(axis, axis == categoryAxis ? Edge.Bottom : axis.Location == AxisLocation.Right ? Edge.Right : Edge.Left);
                    _chartArea.Children.Add(axis);
                }
            }
            _actualAxes.Clear();
            _actualAxes.AddRange(axes);

            if (_legend != null)
            {
                _legend.Items.Clear();
                for (int i = 0; i < visibleSeries.Count; i++)
                {
                    StackPanel item = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
                    item.Children.Add(new Rectangle { Width = 10, Height = 10, Fill = BrushOf(visibleSeries[i]), Margin = new Thickness(0, 0, 4, 0) });
                    item.Children.Add(new TextBlock { Text = visibleSeries[i].Title == null ? string.Empty : visibleSeries[i].Title.ToString() });
                    _legend.Items.Add(item);
                }
            }

            DrawSeries();
        }

        private Brush BrushOf(Series series)
        {
            return Palette[Math.Max(0, _series.IndexOf(series)) % Palette.Length];
        }

        /// <summary>
        /// In this stub the chart itself draws every series, as columns or as a polyline; in the
        /// toolkit each series renders its own data points.
        /// </summary>
        private void DrawSeries()
        {
            _seriesCanvas.Children.Clear();
            if (_plotArea == null || _actualAxes.Count == 0)
                return;

            double width = _plotArea.ActualWidth, height = _plotArea.ActualHeight;
            _seriesCanvas.Width = width;
            _seriesCanvas.Height = height;
            CategoryAxis categoryAxis = (CategoryAxis)_actualAxes[0];
            int categoryCount = categoryAxis.Categories.Count;
            if (width <= 0 || height <= 0 || categoryCount == 0)
                return;
            double categoryWidth = width / categoryCount;

            foreach (NumericAxis axis in _actualAxes.OfType<NumericAxis>().Where(a => a.ShowGridLines))
                foreach (Tuple<double, string> tick in axis.GetTicks(height))
                    _seriesCanvas.Children.Add(new Line { X1 = 0, X2 = width, Y1 = height - tick.Item1, Y2 = height - tick.Item1, Stroke = Brushes.LightGray, StrokeThickness = 1 });

            List<DataPointSeries> visibleSeries = VisibleSeries;
            List<DataPointSeries> columnSeries = visibleSeries.Where(s => s is ColumnSeries).ToList();
            foreach (DataPointSeries series in visibleSeries)
            {
                NumericAxis axis = DependentAxisOf(series);
                Brush brush = BrushOf(series);
                Polyline line = new Polyline { Stroke = brush, StrokeThickness = 2 };
                foreach (KeyValuePair<object, double> point in series.GetDataPoints())
                {
                    int category = categoryAxis.Categories.IndexOf(point.Key);
                    double y = height - axis.GetPosition(point.Value, height);
                    if (series is ColumnSeries)
                    {
                        double columnWidth = categoryWidth * 0.8 / columnSeries.Count;
                        double zero = height - axis.GetPosition(0, height);
                        Rectangle column = new Rectangle { Width = columnWidth, Height = Math.Abs(zero - y), Fill = brush };
                        Canvas.SetLeft(column, category * categoryWidth + categoryWidth * 0.1 + columnSeries.IndexOf(series) * columnWidth);
                        Canvas.SetTop(column, Math.Min(zero, y));
                        _seriesCanvas.Children.Add(column);
                    }
                    else
                    {
                        line.Points.Add(new Point((category + 0.5) * categoryWidth, y));
                    }
                }
                if (line.Points.Count > 0)
                    _seriesCanvas.Children.Add(line);
            }
        }
    }
}
