// Stands in for OxyPlot.Wpf.ShapesRenderContext (the OxyPlot.Wpf package is not served; OxyPlot.Core is):
// draws what OxyPlot renders as WPF shapes on a Canvas, and measures text (with no Canvas it only measures).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OxyPlot.Wpf
{
    public class ShapesRenderContext : RenderContextBase
    {
        private readonly Canvas canvas;

        public ShapesRenderContext(Canvas canvas)
        {
            this.canvas = canvas;
            this.RendersToScreen = true;
        }

        /// <summary>
        /// The aliased argument is ignored here and in DrawPolygon; OxyPlot's own renderer switches
        /// to aliased edge mode when it is set.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (canvas == null || points.Count < 2 || !stroke.IsVisible())
                return;

            var polyline = new Polyline { Points = ToPoints(points) };
            SetStroke(polyline, stroke, thickness, dashArray, lineJoin);
            canvas.Children.Add(polyline);
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (canvas == null || points.Count < 2)
                return;

            var polygon = new Polygon { Points = ToPoints(points) };
            if (fill.IsVisible())
                polygon.Fill = ToBrush(fill);
            SetStroke(polygon, stroke, thickness, dashArray, lineJoin);
            canvas.Children.Add(polygon);
        }

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            if (canvas == null)
                return;

            var ellipse = new Ellipse { Width = rect.Width, Height = rect.Height };
            if (fill.IsVisible())
                ellipse.Fill = ToBrush(fill);
            SetStroke(ellipse, stroke, thickness, null, LineJoin.Miter);
            Canvas.SetLeft(ellipse, rect.Left);
            Canvas.SetTop(ellipse, rect.Top);
            canvas.Children.Add(ellipse);
        }

        /// <summary>
        /// maxSize is ignored, so the text is never clipped; OxyPlot's renderer uses it to bound
        /// the text.
        /// </summary>
        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (canvas == null || string.IsNullOrEmpty(text))
                return;

            var textBlock = new TextBlock { Text = text, Foreground = ToBrush(fill), FontSize = fontSize > 0 ? fontSize : 12, FontWeight = FontWeight.FromOpenTypeWeight((int)fontWeight) };
            if (fontFamily != null)
                textBlock.FontFamily = new FontFamily(fontFamily);

            OxySize size = MeasureText(text, fontFamily, textBlock.FontSize, fontWeight);
            double dx = halign == HorizontalAlignment.Center ? -size.Width / 2 : halign == HorizontalAlignment.Right ? -size.Width : 0;
            double dy = valign == VerticalAlignment.Middle ? -size.Height / 2 : valign == VerticalAlignment.Bottom ? -size.Height : 0;

            // place the text's corner at p, then turn it about p
            var transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(dx, dy));
            transform.Children.Add(new RotateTransform(rotate));
            transform.Children.Add(new TranslateTransform(p.X, p.Y));
            textBlock.RenderTransform = transform;
            canvas.Children.Add(textBlock);
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;

            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, FontWeight.FromOpenTypeWeight((int)fontWeight), FontStretches.Normal);
            var formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize > 0 ? fontSize : 12, Brushes.Black, 1.0);
            return new OxySize(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
        }

        private static void SetStroke(Shape shape, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!stroke.IsVisible() || thickness <= 0)
                return;

            shape.Stroke = ToBrush(stroke);
            shape.StrokeThickness = thickness;
            shape.StrokeLineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter;
            if (dashArray != null)
                shape.StrokeDashArray = new DoubleCollection(dashArray.Select(d => d / thickness));
        }

        private static PointCollection ToPoints(IList<ScreenPoint> points)
        {
            return new PointCollection(points.Select(p => new Point(p.X, p.Y)));
        }

        private static Brush ToBrush(OxyColor color)
        {
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
