// Stands in for System.Windows.Controls.DataVisualization.Charting.Primitives.EdgePanel of the WPF Toolkit (not served):
// lays its children along the four edges (the chart's axes) and lets the rest fill the centre (the plot area).
using System;

namespace System.Windows.Controls.DataVisualization.Charting.Primitives
{
    public enum Edge
    {
        Center,
        Left,
        Top,
        Right,
        Bottom
    }

    public class EdgePanel : Panel
    {
        public static readonly DependencyProperty EdgeProperty = DependencyProperty.RegisterAttached("Edge", typeof(Edge), typeof(EdgePanel),
                                                                 new FrameworkPropertyMetadata(Edge.Center, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static Edge GetEdge(UIElement element)
        {
            return (Edge)element.GetValue(EdgeProperty);
        }

        public static void SetEdge(UIElement element, Edge edge)
        {
            element.SetValue(EdgeProperty, edge);
        }

        private Thickness _edges;

        protected override Size MeasureOverride(Size availableSize)
        {
            _edges = new Thickness();
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
                switch (GetEdge(child))
                {
                    case Edge.Left: _edges.Left += child.DesiredSize.Width; break;
                    case Edge.Right: _edges.Right += child.DesiredSize.Width; break;
                    case Edge.Top: _edges.Top += child.DesiredSize.Height; break;
                    case Edge.Bottom: _edges.Bottom += child.DesiredSize.Height; break;
                }
            }
            double width = double.IsInfinity(availableSize.Width) ? _edges.Left + _edges.Right : availableSize.Width;
            double height = double.IsInfinity(availableSize.Height) ? _edges.Top + _edges.Bottom : availableSize.Height;
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Rect center = new Rect(_edges.Left, _edges.Top, Math.Max(0, finalSize.Width - _edges.Left - _edges.Right), Math.Max(0, finalSize.Height - _edges.Top - _edges.Bottom));
            double left = center.Left, right = center.Right, top = center.Top, bottom = center.Bottom;
            foreach (UIElement child in InternalChildren)
            {
                Size size = child.DesiredSize;
                switch (GetEdge(child))
                {
                    case Edge.Left: left -= size.Width; child.Arrange(new Rect(left, center.Top, size.Width, center.Height)); break;
                    case Edge.Right: child.Arrange(new Rect(right, center.Top, size.Width, center.Height)); right += size.Width; break;
                    case Edge.Top: top -= size.Height; child.Arrange(new Rect(center.Left, top, center.Width, size.Height)); break;
                    case Edge.Bottom: child.Arrange(new Rect(center.Left, bottom, center.Width, size.Height)); bottom += size.Height; break;
                    default: child.Arrange(center); break;
                }
            }
            return finalSize;
        }
    }
}
