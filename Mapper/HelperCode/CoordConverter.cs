/*
 * Maps between a real-world rectangle and a pixel rectangle by linear scaling, with the Y axis
 * flipped so that larger real Y values land higher on screen, at smaller pixel Y. The constructor
 * fixes both rectangles and their sizes for the life of the object. Real-to-pixel results are
 * rounded to whole pixels, while pixel-to-real results keep their fractions. The Rect methods
 * convert one corner through the point method and the extent through the size method.
 */
using System;
using System.Windows;

namespace Mapper.HelperCode
{
    public class CoordConverter
    {
        private Rect rectanglePixel;
        private Rect rectangleReal = new Rect();

        private Size sizePixel;
        private Size sizeReal;

        public CoordConverter(Rect rectPixel, Rect rectReal)
        {
            rectanglePixel = rectPixel;
            sizePixel = rectanglePixel.Size;

            rectangleReal = rectReal;
            sizeReal = rectReal.Size;
        }

        public Rect RealToPixel_Rect(Rect rectReal)
        {
            Rect rectPixel;
            // Real Y+Height is the rectangle's top edge in map terms, which after the Y flip
            // becomes the pixel rectangle's top-left corner.
            Point pointReal = new Point(rectReal.X, rectReal.Y + rectReal.Height);
            Point pointPixel = this.RealToPixel_Point(pointReal);
            Size sizeMap = new Size(rectReal.Width, rectReal.Height);
            Size sizePixel = this.RealToPixel_Size(sizeMap);
            rectPixel = new Rect(pointPixel, sizePixel);
            return rectPixel;
        }

        public Point RealToPixel_Point(Point pointReal)
        {
            Point point;
            point = new Point();

            // Only the pixel size is used here, so the pixel rectangle's own Left and Top offsets
            // do not shift the result.
            point.X = Math.Round(sizePixel.Width * (pointReal.X - rectangleReal.Left) / rectangleReal.Width, 0);            
            // Example with 800x600 pixels over real (0,0,100,50): real point (25,10) gives X =
            // 800*25/100 = 200 and Y = 600 - 600*10/50 = 480.
            point.Y = Math.Round(sizePixel.Height - sizePixel.Height * (pointReal.Y - rectangleReal.Top) / rectangleReal.Height,0);

            return point;
        }

        public Size RealToPixel_Size(Size szReal)
        {
            Size size;
            size = new Size();

            size.Width = Math.Round(szReal.Width * sizePixel.Width / sizeReal.Width,0);
            size.Height = Math.Round(szReal.Height * sizePixel.Height / sizeReal.Height,0);
            return size;
        }

        public Rect PixelToReal_Rect(Rect rectPixel)
        {
            Rect rectReal;
            rectReal = new Rect();
            Point pointPixel = new Point(rectPixel.X, rectPixel.Y + rectPixel.Height);
            Point pointReal = this.PixelToReal_Point(pointPixel);
            Size sizePixel = rectPixel.Size;
            Size sizeGeo = this.PixelToReal_Size(sizePixel);
            rectReal = new Rect(pointReal, sizeGeo);
            return rectReal;
        }

        public Point PixelToReal_Point(Point pointPixel)
        {
            Point point;
            point = new Point();
            point.X = rectangleReal.Left + sizeReal.Width * (pointPixel.X - rectanglePixel.Left) / rectanglePixel.Width;
            // This undoes the flip above: pixel Y 480 with the same rectangles gives 0 +
            // 50*(600-480)/600 = 10.
            point.Y = rectangleReal.Top + sizeReal.Height * (rectanglePixel.Height - pointPixel.Y) / rectanglePixel.Height;
            return point;
        }

        public Size PixelToReal_Size(Size szPixel)
        {
            Size size;
            size = new Size();
            size.Width = szPixel.Width * sizeReal.Width / sizePixel.Width;
            size.Height = szPixel.Height * sizeReal.Height / sizePixel.Height;
            return size;
        }
    }
}
