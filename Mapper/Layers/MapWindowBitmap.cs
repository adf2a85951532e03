/*
 * Composites the visible map layers into a single WriteableBitmap that covers the viewport. The
 * constructor stores the layer list, the viewport size and the real-world window, then builds the
 * bitmap right away, so ReturnBitmap is ready once the object exists. Drawing uses GDI+ on a
 * System.Drawing.Bitmap that wraps the WriteableBitmap's back buffer, so each layer image is
 * written directly into the WPF bitmap's memory.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Media.Imaging;
using Mapper.HelperCode;
using MapLib;

namespace Mapper.Layers
{
    public class MapWindowBitmap
    {
        /// <summary>
        /// Layers are drawn in the list's key order, so layers with later keys paint over earlier
        /// ones.
        /// </summary>
        SortedList slMapLayers;
        WriteableBitmap bmpFinal;
        Rect _mapWindowPixelCoords;
        Rect _mapWindowRealCoords = new Rect();
        bool showGrid;
        CoordConverter coordConverter;

        public MapWindowBitmap(ref SortedList sl, Size vpSize, Rect rect, bool bShowGrid)
        {
            slMapLayers = sl;
            _mapWindowPixelCoords = new Rect(new Point(0, 0), vpSize);
            _mapWindowRealCoords = rect;
            showGrid = bShowGrid;
            ConstructBitmap();
        }

        public WriteableBitmap ReturnBitmap
        {
            get { return bmpFinal; }
        }

        private void ConstructBitmap()
        {
            coordConverter = new CoordConverter(_mapWindowPixelCoords, _mapWindowRealCoords);
            // Pbgra32 and Format32bppPArgb share the same premultiplied 32-bit layout, which lets
            // the GDI+ bitmap use the back buffer without conversion.
            bmpFinal = new WriteableBitmap((int)_mapWindowPixelCoords.Width, (int)_mapWindowPixelCoords.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null);

            using (System.Drawing.Bitmap backBuffer = new System.Drawing.Bitmap(bmpFinal.PixelWidth, bmpFinal.PixelHeight, bmpFinal.BackBufferStride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, bmpFinal.BackBuffer))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(backBuffer))
                {
                    g.Clear(System.Drawing.Color.Transparent);
                    bmpFinal.Lock();

                    // Enumerates a shallow copy so that the layer list itself is not walked
                    // directly.
                    SortedList layers = (SortedList)slMapLayers.Clone();
                    foreach (MapLayer layer in layers.GetValueList())
                    {
                        if (layer.IsHidden)
                            continue;

                        Rect layerCoordsReal = layer.LayerCoordsReal;
                        Rect srcRectReal;
                        // Path and drawing layers are cropped to the whole window. Other layers
                        // are cropped only to the part of their extent that overlaps the window,
                        // and layers with no overlap are skipped.
                        if (layer.IsPathLayer || layer.IsDrawingLayer)
                        {
                            srcRectReal = _mapWindowRealCoords;
                        }
                        else
                        {
                            srcRectReal = GeoRectangle.Intersect(layerCoordsReal, _mapWindowRealCoords);
                        }

                        if (srcRectReal.IsEmpty)
                        {
                            Console.WriteLine("IsEmpty");
                            continue;
                        }

                        System.Drawing.Rectangle destRectPixel = DrawingConversions.Rect2Rectangle(coordConverter.RealToPixel_Rect(srcRectReal));
                        // Target rectangles that round to zero or negative pixel size are skipped.
                        if (destRectPixel.Width <= 0 || destRectPixel.Height <= 0)
                            continue;

                        System.Drawing.Bitmap bmp = layer.ReturnCroppedBitmap(srcRectReal, coordConverter.RealToPixel_Rect(srcRectReal));
                        try
                        {
                            g.DrawImage(bmp, destRectPixel);
                        }
                        catch (Exception ex)
                        {
                            // Rethrows with the source bitmap size and the target pixel rectangle
                            // added to the message.
                            throw new Exception(ex.Message + Environment.NewLine
                                + "bmp: " + bmp.Width + "," + bmp.Height + Environment.NewLine
                                + "destRectPixel: " + destRectPixel.X + "," + destRectPixel.Y + "," + destRectPixel.Width + "," + destRectPixel.Height);
                        }

                        if (layer.IsSelectable && layer.MouseIsOver)
                        {
                            // A selectable layer under the mouse gets a 2-pixel yellow border, and
                            // a selected one gets a translucent yellow ellipse (alpha 100 of 255).
                            g.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.Yellow, 2), destRectPixel);
                        }

                        if (layer.IsSelectable && layer.IsSelected)
                        {
                            g.DrawEllipse(new System.Drawing.Pen(System.Drawing.Color.FromArgb(100, System.Drawing.Color.Yellow), 2), destRectPixel);
                        }
                    }

                    g.Flush(System.Drawing.Drawing2D.FlushIntention.Sync);
                    // Marks the whole bitmap dirty so WPF picks up every changed pixel on unlock.
                    bmpFinal.AddDirtyRect(new Int32Rect(0, 0, bmpFinal.PixelWidth, bmpFinal.PixelHeight));
                    bmpFinal.Unlock();
                }
            }
        }
    }
}
