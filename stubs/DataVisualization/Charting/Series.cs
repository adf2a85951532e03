// Stands in for the series of the WPF Toolkit's System.Windows.Controls.DataVisualization.Charting (not served):
// Series, DataPointSeries, ColumnSeries and LineSeries. A series reads (independent, dependent) pairs from its items
// through the two value paths; its chart draws them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public abstract class Series : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Series),
                                                                  new PropertyMetadata(null, OnSeriesChanged));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        internal Chart Owner { get; set; }

        protected static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Series series = (Series)d;
            if (series.Owner != null)
                series.Owner.Refresh();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty && Owner != null)
                Owner.Refresh();
        }
    }

    public abstract class DataPointSeries : Series
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataPointSeries),
                                                                        new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty DependentRangeAxisProperty = DependencyProperty.Register("DependentRangeAxis", typeof(IRangeAxis), typeof(DataPointSeries),
                                                                               new PropertyMetadata(null, OnSeriesChanged));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public IRangeAxis DependentRangeAxis
        {
            get { return (IRangeAxis)GetValue(DependentRangeAxisProperty); }
            set { SetValue(DependentRangeAxisProperty, value); }
        }

        /// <summary>
        /// In this stub this is a plain property, so changing it neither notifies nor refreshes the
        /// chart; in the toolkit it is a dependency property.
        /// </summary>
        public Axis IndependentAxis { get; set; }

        /// <summary>
        /// The stub reads this path by reflection as dot-separated public property names, not as a
        /// binding path; the toolkit turns it into a Binding.
        /// </summary>
        public string IndependentValuePath { get; set; }

        public string DependentValuePath { get; set; }

        /// <summary>
        /// The value axis the chart uses when none is given.
        /// </summary>
        internal LinearAxis DefaultDependentAxis { get; set; }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataPointSeries series = (DataPointSeries)d;
            if (e.OldValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= series.ItemsSource_CollectionChanged;
            if (e.NewValue is INotifyCollectionChanged)
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += series.ItemsSource_CollectionChanged;
            OnSeriesChanged(d, e);
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Owner != null)
                Owner.Refresh();
        }

        internal List<KeyValuePair<object, double>> GetDataPoints()
        {
            List<KeyValuePair<object, double>> points = new List<KeyValuePair<object, double>>();
            if (ItemsSource == null)
                return points;
            foreach (object item in ItemsSource)
            {
                object dependent = GetPathValue(item, DependentValuePath);
                if (dependent != null)
                    points.Add(new KeyValuePair<object, double>(GetPathValue(item, IndependentValuePath), Convert.ToDouble(dependent)));
            }
            return points;
        }

        private static object GetPathValue(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return item;
            foreach (string name in path.Split('.'))
            {
                if (item == null)
                    return null;
                PropertyInfo property = item.GetType().GetProperty(name);
                item = property == null ? null : property.GetValue(item, null);
            }
            return item;
        }
    }

    /// <summary>
    /// The body is empty here because the Chart draws the columns, while the toolkit class creates
    /// and lays out its own data points.
    /// </summary>
    public class ColumnSeries : DataPointSeries
    {
    }

    public class LineSeries : DataPointSeries
    {
    }
}
