// Stands in for OxyPlot.Wpf.Plot (the OxyPlot.Wpf package is not served; OxyPlot.Core is):
// a control that draws its PlotModel through ShapesRenderContext and finds the series under a point.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class Plot : Control
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PlotModel), typeof(Plot),
                                                                  new PropertyMetadata(null, OnModelChanged));

        private readonly Canvas canvas = new Canvas { Background = Brushes.Transparent, ClipToBounds = true };

        public Plot()
        {
            AddVisualChild(canvas);
            SizeChanged += (s, e) => InvalidatePlot();
        }

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Plot)d).InvalidatePlot();
        }

        /// <summary>
        /// Update the model and draw it again at the control's size.
        /// </summary>
        public void InvalidatePlot()
        {
            // This always updates the data and redraws at once, whereas the OxyPlot control's
            // InvalidatePlot takes an updateData flag that can skip the update.
            canvas.Children.Clear();
            PlotModel model = Model;
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;

            ((IPlotModel)model).Update(true);
            ((IPlotModel)model).Render(new ShapesRenderContext(canvas), ActualWidth, ActualHeight);
        }

        public Series.Series GetSeriesFromPoint(ScreenPoint point, double limit)
        {
            return Model == null ? null : Model.GetSeriesFromPoint(point, limit);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return canvas;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            canvas.Measure(constraint);
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width, double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            canvas.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
