/*
 * Converts WPF points, colors, brushes, rectangles and bitmaps into their System.Drawing (GDI+)
 * counterparts, with each static method working alone and no shared state. Point and rectangle
 * conversions go through Convert, so doubles are narrowed to singles or rounded to integers. The
 * bitmap conversion has GDI+ draw straight into the back buffer of a new WPF bitmap.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace Mapper.HelperCode
{
    public static class DrawingConversions
    {
        public static System.Drawing.PointF Point2PointF(System.Windows.Point point)
        {
            // Convert.ToSingle narrows each double coordinate, so any precision beyond a
            // single-precision float is lost.
            return new System.Drawing.PointF(Convert.ToSingle(point.X), Convert.ToSingle(point.Y));
        }
        public static System.Drawing.Point Point2MediaDrawingPoint(System.Windows.Point point)
        {
            // Convert.ToInt32 rounds to the nearest integer, with ties going to the even value,
            // rather than truncating. So 2.5 becomes 2 and 3.5 becomes 4.
            return new System.Drawing.Point(Convert.ToInt32(point.X), Convert.ToInt32(point.Y));
        }

        public static System.Drawing.Color MediaColor2DrawingColor(System.Windows.Media.Color color)
        {
            // FromArgb takes alpha first, then red, green and blue, so the channels map one to one
            // with no scaling.
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        public static System.Drawing.SolidBrush MediaSolidColorBrush2DrawingSolidBrush(System.Windows.Media.SolidColorBrush solidColorBrush)
        {
            return new System.Drawing.SolidBrush(DrawingConversions.MediaColor2DrawingColor(solidColorBrush.Color));
        }
        public static System.Drawing.Rectangle Rect2Rectangle(System.Windows.Rect rect)
        {
            // Each field is rounded on its own, so the far edge can shift. For example, X 0.5 with
            // width 1.5 becomes X 0 with width 2.
            return new System.Drawing.Rectangle(Convert.ToInt32(rect.X), Convert.ToInt32(rect.Y), Convert.ToInt32(rect.Width), Convert.ToInt32(rect.Height));
        }

        public static System.Drawing.Drawing2D.LineCap LineCap2PenLineCap(System.Windows.Media.PenLineCap penLineCap)
        {
            return System.Drawing.Drawing2D.LineCap.Square;
        }
        public static System.Drawing.Drawing2D.DashStyle MediaDashStyle2DrawingDashStyle(System.Windows.Media.DashStyle dashStyle)
        {
            return System.Drawing.Drawing2D.DashStyle.Solid;
        }
        public static WriteableBitmap Bitmap2WriteableBitmap(System.Drawing.Bitmap bitmap)
        {
            // Converts a System.Drawing.Bitmap into a WPF WriteableBitmap.
            // See: http://stackoverflow.com/questions/94456/load-a-wpf-bitmapimage-from-a-system-drawing-bitmap
            WriteableBitmap wpfBitmap = new WriteableBitmap(bitmap.Width, bitmap.Height, 96.0, 96.0, System.Windows.Media.PixelFormats.Pbgra32, null);
            
            // The temporary GDI+ bitmap wraps the WPF back buffer pointer and stride instead of
            // allocating its own pixels, so drawing on it writes straight into wpfBitmap. Pbgra32
            // and Format32bppPArgb share the same premultiplied 32-bit layout.
            using (Bitmap tempBitmap = new Bitmap(wpfBitmap.PixelWidth, wpfBitmap.PixelHeight,
                    wpfBitmap.BackBufferStride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, wpfBitmap.BackBuffer))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(tempBitmap))
            {
                // Reserves the back buffer for writing before GDI+ draws into the shared memory.
                wpfBitmap.Lock();
                graphics.DrawImage(bitmap, 0, 0);
                // A synchronous flush waits for GDI+ to finish drawing before the region is marked
                // dirty and unlocked, so WPF never sees a half-drawn buffer.
                graphics.Flush(System.Drawing.Drawing2D.FlushIntention.Sync);
                // Marks the whole bitmap as changed so WPF refreshes every pixel after Unlock.
                wpfBitmap.AddDirtyRect(new System.Windows.Int32Rect(0, 0, wpfBitmap.PixelWidth, wpfBitmap.PixelHeight));
                wpfBitmap.Unlock();
            }
            return wpfBitmap;
        }
    }
}
