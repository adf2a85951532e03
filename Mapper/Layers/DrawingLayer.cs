/*
 * Collects named shapes in a Hashtable, each wrapped in a ShapeHolder whose type tag decides how
 * it is drawn, and renders them all onto a transparent bitmap on request. The Set methods add a
 * shape under its name or replace the one already there, and only a first-time add widens
 * Envelope, so replacements and DeleteShape leave it as it was. ReturnBitmap builds a
 * CoordConverter for the requested map rectangle and pixel size, then DrawShapes converts each
 * shape's real coordinates to pixels and draws it with GDI+. The converter lives only for that
 * call, so DrawShapes depends on being reached through ReturnBitmap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;

using Mapper.HelperCode;
using Shapes;
using MapLib;

using Point = System.Windows.Point;
using Size = System.Windows.Size;


namespace Mapper.Layers
{
    public class DrawingLayer
    {
        /// <summary>
        /// Non-null only while ReturnBitmap runs; it is created there for the requested view and
        /// set back to null right after drawing.
        /// </summary>
        CoordConverter _coordConverter;		// local copy
        /// <summary>
        /// Keys are shape names and values are ShapeHolder objects, so a name holds at most one
        /// shape and setting a shape under an existing name replaces it, even when the new one is
        /// of another type.
        /// </summary>
        private Hashtable _htShapes = new Hashtable();    
        /// <summary>
        /// Rebuilt on every ReturnBitmap call and handed to the caller; the next call points this
        /// field at a new bitmap.
        /// </summary>
        private Bitmap _shapesBitmap;    // The shapes drawn on a transparent bitmap
        Size _bitmapSize;       // sz of the drawn bitmap
        /// <summary>
        /// Starts as Rect.Empty so the first added shape's bounds become the envelope outright
        /// rather than being unioned with an empty rectangle.
        /// </summary>
        private Rect _envelope = Rect.Empty;

        public DrawingLayer()
        {
        }

        /// <summary>
        /// Bounding rectangle, in real coordinates, of the shapes added so far; the public setter
        /// lets a caller reset or override it.
        /// </summary>
        public Rect Envelope
        {
            get {return _envelope; }
            set {_envelope = value; }
        }

        /// <summary>
        /// Text shapes are stored but never change Envelope, so placed text does not count toward
        /// the layer's extent.
        /// </summary>
        public void SetText(string name, Point location, string text, System.Windows.Media.Color color)
        {
            // A null name makes the Hashtable key check throw before anything is stored.
            if (_htShapes.ContainsKey(name))    // If the location shape exists, then this is a replacement
            {
                // The replacement is a fresh ShapeText built from the new arguments; nothing of
                // the old entry is kept.
                _htShapes[name] = new ShapeHolder(ShapeTypes.Text, new ShapeText(location, text, color, name));
            }
            else        // Not there yet, add it
            {
                _htShapes.Add(name, new ShapeHolder(ShapeTypes.Text, new ShapeText(location, text, color, name)));
                Font fontText = new System.Drawing.Font("Arial", 8f);
            }
        }

        /// <summary>
        /// Example: center (10,20) with radius 5 covers the square from (5,15) to (15,25), size 10
        /// by 10, and that square is what grows the envelope.
        /// </summary>
        public void SetCircle(string name, System.Windows.Point center, double radius, System.Windows.Media.SolidColorBrush color)
        {
            if (_htShapes.ContainsKey(name))    // If the polygon exists, then this is a replacement
            {
                _htShapes[name] = new ShapeHolder(ShapeTypes.Circle, new ShapeCircle(center, radius, color, name));
            }
            else        // Not there yet, add it
            {
                _htShapes.Add(name, new ShapeHolder(ShapeTypes.Circle, new ShapeCircle(center, radius, color, name)));
                // The envelope only grows on a first-time add; replacing a circle of the same name
                // keeps the old bounds even when the new circle is larger or elsewhere.
                if (Envelope.IsEmpty)
                {
                    Envelope = new Rect(center.X - radius, center.Y - radius, 2 * radius, 2 * radius);
                }
                else
                {
                    Rect rect = new Rect(new Point(center.X - radius, center.Y - radius), new Size(2 * radius, 2 * radius));
                    Envelope = GeoRectangle.Union(rect, Envelope);
                }
            }
        }

        /// <summary>
        /// Calls SetCircle for each item in list order, so a later item sharing a name with an
        /// earlier one replaces it.
        /// </summary>
        public void SetCircles(List<ShapeCircle> circles)
        {
            for (int jdx = 0; jdx < circles.Count; jdx++)
            {
                this.SetCircle(circles[jdx].ShapeName, circles[jdx].Center, circles[jdx].Radius, circles[jdx].FillBrush);
            }
        }

        /// <summary>
        /// The polygon object is stored as given, keyed by its ShapeName, and its BoundingBox feeds
        /// the envelope.
        /// </summary>
        public void SetPolygon(ShapePolygon polygon)
        {

            if (_htShapes.ContainsKey(polygon.ShapeName))    // If the polygon exists, then this is a replacement
            {
                _htShapes[polygon.ShapeName] = new ShapeHolder(ShapeTypes.Polygon, polygon);
            }
            else        // Not there yet, add it
            {
                _htShapes.Add(polygon.ShapeName, new ShapeHolder(ShapeTypes.Polygon, polygon));
                Rect env = this.Envelope;
                if (env.IsEmpty)
                {
                    // Copies the four values of the bounding box into a new Rect, so the envelope
                    // equals polygon.BoundingBox.
                    Envelope = new Rect(polygon.BoundingBox.X, polygon.BoundingBox.Y, polygon.BoundingBox.Width, polygon.BoundingBox.Height);
                }
                else
                {
                    Envelope = GeoRectangle.Union(polygon.BoundingBox, Envelope);
                }
            }
        }

        /// <summary>
        /// Same name rules as SetPolygon, applied in list order.
        /// </summary>
        public void SetPolygons(List<ShapePolygon> polygons)
        {
            for (int jdx = 0; jdx < polygons.Count; jdx++)
            {
                this.SetPolygon(polygons[jdx]);
            }
        }   

        /// <summary>
        /// Lines, boxes and polylines take their envelope contribution straight from their
        /// BoundingBox.
        /// </summary>
        public void SetLine(ShapeLine shapeLine)
        {
            if (_htShapes.ContainsKey(shapeLine.ShapeName))    // If the polygon exists, then this is a replacement
            {
                _htShapes[shapeLine.ShapeName] = new ShapeHolder(ShapeTypes.Line, shapeLine);
            }
            else        // Not there yet, add it
            {
                _htShapes.Add(shapeLine.ShapeName, new ShapeHolder(ShapeTypes.Line, shapeLine));
                if (Envelope.IsEmpty)
                {
                    Envelope = shapeLine.BoundingBox;
                }
                else
                {
                    Envelope = GeoRectangle.Union(shapeLine.BoundingBox, Envelope);
                }
            }
        }

        public void SetBox(ShapeBox box)
        {
            if (_htShapes.ContainsKey(box.ShapeName))    // If it exists, then this is a replacement
            {
                _htShapes[box.ShapeName] = new ShapeHolder(ShapeTypes.Box, box);
            }
            else        // Not there yet, add it
            {
                _htShapes.Add(box.ShapeName, new ShapeHolder(ShapeTypes.Box, box));
                if (this.Envelope.IsEmpty)
                {
                    Envelope = box.BoundingBox;
                }
                else
                {
                    Envelope = GeoRectangle.Union(box.BoundingBox, Envelope);
                }
            }
        }

        public void SetPolyLine(ShapePolyLine polyLine)
        {
            if (_htShapes.ContainsKey(polyLine.ShapeName))    // If the polygon exists, then this is a replacement
            {
                _htShapes[polyLine.ShapeName] = new ShapeHolder(ShapeTypes.PolyLine, polyLine);
            }
            else        // Not there yet, add it
            {
                _htShapes.Add(polyLine.ShapeName, new ShapeHolder(ShapeTypes.PolyLine, polyLine));
                if (Envelope.IsEmpty)
                {
                    Envelope = polyLine.BoundingBox;
                }
                else
                {
                    Envelope = GeoRectangle.Union(polyLine.BoundingBox, Envelope);
                }
            }
        }

        public void SetPolyLines(List<ShapePolyLine> polyLines)
        {
            for (int jdx = 0; jdx < polyLines.Count; jdx++)
            {
                this.SetPolyLine(polyLines[jdx]);                
            }
        }

     
        /// <summary>
        /// Stores the polyline as an outline-only closed shape.
        /// </summary>
        public void SetPolygonFromPolyLine(ShapePolyLine polyLine)
        {
            SetPolygonFromPolyLine(polyLine, false);
        }

        /// <summary>
        /// The type tag chosen here decides drawing: PolyLineClosed draws an outline joined back to
        /// the first point, PolyLineClosedFilled fills the area with the line color instead.
        /// </summary>
        public void SetPolygonFromPolyLine(ShapePolyLine polyLine, bool filled )
        {
            ShapeTypes shapeType = ShapeTypes.PolyLineClosed;
            if (filled)
            {
                shapeType = ShapeTypes.PolyLineClosedFilled;
            }
            if (_htShapes.ContainsKey(polyLine.ShapeName))    // If the polygon exists, then this is a replacement
            {
                _htShapes[polyLine.ShapeName] = new ShapeHolder(shapeType, polyLine);
            }
            else        // Not there yet, add it
            {

                _htShapes.Add(polyLine.ShapeName, new ShapeHolder(shapeType, polyLine));
                if (Envelope.IsEmpty)
                {
                    Envelope = polyLine.BoundingBox;
                }
                else
                {
                    Envelope = GeoRectangle.Union(polyLine.BoundingBox, Envelope);
                }
            }
        }

        /// <summary>
        /// The parts of this shape are added to one path at draw time, so inner rings can show as
        /// holes.
        /// </summary>
        public void SetPolygonsWithHolesFromPolyLines(ShapePolyLineWithHoles polyLine)
        {
            ShapeTypes shapeType = ShapeTypes.PolyLineClosedWithHoles;
            if (_htShapes.ContainsKey(polyLine.ShapeName))    // If the polygon exists, then this is a replacement
            {
                _htShapes[polyLine.ShapeName] = new ShapeHolder(shapeType, polyLine);
            }
            else        // Not there yet, add it
            {
                _htShapes.Add(polyLine.ShapeName, new ShapeHolder(shapeType, polyLine));
                Rect env = this.Envelope;

                if (env.IsEmpty)
                {
                    Envelope = new Rect(polyLine.BoundingBox.X, polyLine.BoundingBox.Y, polyLine.BoundingBox.Width, polyLine.BoundingBox.Height);
                }
                else
                {
                    Envelope = GeoRectangle.Union(polyLine.BoundingBox, Envelope);
                }
            }
        }

        /// <summary>
        /// Returns only entries tagged Polygon, in Hashtable enumeration order rather than
        /// insertion order; polylines stored as closed shapes are not included. An empty layer
        /// yields an empty array.
        /// </summary>
        public ShapePolygon[] GetPolygons()
        {
            List<ShapePolygon> polys = new List<ShapePolygon>();
            foreach (ShapeHolder shapeH in _htShapes.Values)
            {
                if (shapeH.Type == ShapeTypes.Polygon)
                {
                    polys.Add((ShapePolygon) shapeH.Shape);
                }
            }
            return polys.ToArray();
        }

        /// <summary>
        /// An unknown name is ignored. Envelope is not recalculated, so it still covers the removed
        /// shape.
        /// </summary>
        public void DeleteShape(string name)
        {
            if (_htShapes.ContainsKey(name))
            {                
                _htShapes.Remove(name);                
            }
        }
        
        /// <summary>
        /// The pixel rectangle starts at (0,0) with the window's size and the real rectangle is the
        /// map area being shown, so real points inside rectMapWindowCoords land inside the bitmap.
        /// The converter is dropped after drawing, so each call must pass the current view.
        /// </summary>
        public Bitmap ReturnBitmap(Rect rectMapWindowCoords, Size szMapWindowPixels)
        {
            _coordConverter = new CoordConverter(new Rect(new Point(0, 0), szMapWindowPixels), rectMapWindowCoords);
            _bitmapSize = szMapWindowPixels;
            this.DrawShapes(_bitmapSize);
            _coordConverter = null;
            return _shapesBitmap;
        }


        /// <summary>
        /// Draws on a fresh bitmap one shape at a time, picking the drawing code by the ShapeHolder
        /// type. Each drawing call sits in a try block that writes the exception message to the
        /// console and moves on, so one shape that fails does not stop the rest.
        /// </summary>
        private void DrawShapes(System.Windows.Size bitmapSize)
        {
            // Sizes are truncated to whole pixels; premultiplied 32-bit ARGB keeps every area left
            // untouched transparent after the Clear below.
            _shapesBitmap = new Bitmap((int)(bitmapSize.Width), (int)(bitmapSize.Height), PixelFormat.Format32bppPArgb);                                                                                                                  
            Graphics g1 = System.Drawing.Graphics.FromImage(_shapesBitmap);                
            g1.Clear(System.Drawing.Color.Transparent);
            Pen pen = null;
            SolidBrush brush = null;
            
            // Real-world size of one pixel: with 800x600 pixels over a 100 by 50 real area this is
            // 0.125 by about 0.0833.
            Size onePixel = this._coordConverter.PixelToReal_Size(new Size(1,1));


            // Area of one pixel in real units, about 0.0104 in that example; in the holes case,
            // polygon parts whose area is not above this are skipped.
            double safeArea = onePixel.Height * onePixel.Width;
            // Holds pixel positions already painted by tiny circles and tiny polygons, so a
            // position found here is not painted again. Both cases share this tree, so a tiny
            // circle and a tiny polygon at the same position suppress each other.
            TwoDTree.Double.TwoDTree<int> searchTree = new TwoDTree.Double.TwoDTree<int>();
         
            // The loop enumerates a shallow copy, so it does not run over the live table of
            // shapes.
            Hashtable htMyShapesTemporary = (Hashtable)_htShapes.Clone();        
            System.Collections.IDictionaryEnumerator de = htMyShapesTemporary.GetEnumerator();
            int countAll = 0;
            int countCirclesAndPointsDrawn = 0;
            int countCirclesAndPointsNotDrawnDuplicates = 0;
            int countPolysDrawn = 0;
            while (de.MoveNext())
            {
                countAll++;
                ShapeHolder shapeH = (ShapeHolder)de.Value;

                switch (shapeH.Type)
                {
                    case ShapeTypes.Text:
                        ShapeText text = (ShapeText)shapeH.Shape;
                        Font fntText = new System.Drawing.Font("Arial", 8f    );
                        try
                        {
                            // The location is converted to pixels and used as the text's top-left
                            // corner, with a fixed Arial 8 font and the shape's text color.
                            g1.DrawString(text.Text, fntText, new System.Drawing.SolidBrush(DrawingConversions.MediaColor2DrawingColor(text.TextColor)), DrawingConversions.Point2PointF(this._coordConverter.RealToPixel_Point(text.Location)));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        break;

                    case ShapeTypes.Circle:
                        ShapeCircle circle = (ShapeCircle)shapeH.Shape;
                        brush = DrawingConversions.MediaSolidColorBrush2DrawingSolidBrush(circle.FillBrush);
                        // Top-left of the circle's bounding square in map terms, with the smallest
                        // X and largest Y. After the Y flip this is the top-left pixel corner that
                        // FillEllipse expects. The values pass through float precision on the way.
                        System.Windows.Point ptApex = new System.Windows.Point(Convert.ToSingle(circle.Center.X - circle.Radius), Convert.ToSingle(circle.Center.Y + circle.Radius));
                        System.Windows.Point ptPixelApex = this._coordConverter.RealToPixel_Point(ptApex);
                        System.Windows.Size szCircle_inMapCoords = new System.Windows.Size(Convert.ToSingle(2 * circle.Radius), Convert.ToSingle(2 * circle.Radius));
                        try
                        {
                            System.Windows.Size szCircle_inBitmapCoords = this._coordConverter.RealToPixel_Size(szCircle_inMapCoords);
                            // Circles under 2 pixels tall are drawn at 2x2 so they stay visible,
                            // and only when the search tree has no entry at their apex position.
                            // Because positions are rounded to whole pixels, tiny circles at
                            // nearby map points can share one position and be drawn once.
                            if (szCircle_inBitmapCoords.Height < 2)
                            {
                                szCircle_inBitmapCoords.Height = 2;
                                szCircle_inBitmapCoords.Width = 2;

                                if (!searchTree.Search(ptPixelApex.X, ptPixelApex.Y, out _))
                                {
                                    searchTree.Insert(ptPixelApex.X, ptPixelApex.Y, 1);
                                    g1.FillEllipse(brush, (int)ptPixelApex.X, (int)ptPixelApex.Y, (int)szCircle_inBitmapCoords.Width, (int)szCircle_inBitmapCoords.Height);
                                    countCirclesAndPointsDrawn++;
                                }
                                else
                                {
                                    countCirclesAndPointsNotDrawnDuplicates++;
                                }
                            }
                            else
                            {
                                // Larger circles are drawn only when the apex lies within the
                                // bitmap widened by one circle width on every side. Example: for
                                // an 800x600 bitmap and a 10-pixel circle, X must be from -10 to
                                // 810 and Y from -10 to 610; the Y test also uses the width.
                                if (ptPixelApex.X >= -1 * szCircle_inBitmapCoords.Width && ptPixelApex.X <= bitmapSize.Width + szCircle_inBitmapCoords.Width &&
                                    ptPixelApex.Y >= -1 * szCircle_inBitmapCoords.Width && ptPixelApex.Y <= bitmapSize.Height + szCircle_inBitmapCoords.Width)
                                {
                                    g1.FillEllipse(brush, (int)ptPixelApex.X, (int)ptPixelApex.Y, (int)szCircle_inBitmapCoords.Width, (int)szCircle_inBitmapCoords.Height);
                                    countPolysDrawn++;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                        break;


                    case ShapeTypes.Line:
                        ShapeLine line = (ShapeLine)shapeH.Shape;
                        // Line width is given in real units and scaled with the X factor only;
                        // anything below one pixel is raised to 1 so thin lines still appear.
                        Size szLine_inBitmapCoords = this._coordConverter.RealToPixel_Size(new Size(line.LineWidth, line.LineWidth));
                        if (szLine_inBitmapCoords.Width < 1)
                        {
                            szLine_inBitmapCoords.Width = 1;
                        }
                        // The pen takes the line color, the scaled width, and the dash style and
                        // end cap converted from their WPF forms.
                        pen = new System.Drawing.Pen(DrawingConversions.MediaColor2DrawingColor(line.LineColor), Convert.ToSingle(szLine_inBitmapCoords.Width));                        
                        pen.DashStyle = DrawingConversions.MediaDashStyle2DrawingDashStyle(line.Dash);
                        pen.EndCap = DrawingConversions.LineCap2PenLineCap(line.EndCap);
                        try
                        {
                            g1.DrawLine(pen, DrawingConversions.Point2PointF(this._coordConverter.RealToPixel_Point(line.StartPoint)), DrawingConversions.Point2PointF(this._coordConverter.RealToPixel_Point(line.EndPoint)));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                        // Disposed after the try block, so the pen is released whether or not
                        // drawing failed.
                        pen.Dispose();
                        break;

                    case ShapeTypes.Box:
                        ShapeBox rect = (ShapeBox)shapeH.Shape;
                        // Box outlines follow the same width rule as lines, but no end cap is set
                        // on the pen.
                        Size szBox_inBitmapCoords = this._coordConverter.RealToPixel_Size(new Size(rect.LineWidth, rect.LineWidth));
                        if (szBox_inBitmapCoords.Width < 1)
                        {
                            szBox_inBitmapCoords.Width = 1;
                        }
                        pen = new System.Drawing.Pen(DrawingConversions.MediaColor2DrawingColor(rect.LineColor), Convert.ToSingle(szBox_inBitmapCoords.Width));                        
                        pen.DashStyle = DrawingConversions.MediaDashStyle2DrawingDashStyle(rect.Dash);
                        try
                        {
                            // The box is converted through its top corner, so the drawn rectangle
                            // extends downward from there in pixels.
                            g1.DrawRectangle(pen, DrawingConversions.Rect2Rectangle(this._coordConverter.RealToPixel_Rect(rect.Rectangle)));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                        pen.Dispose();
                        break;

                    // draws line
                    case ShapeTypes.PolyLine:
                        ShapePolyLine polyLine = (ShapePolyLine)shapeH.Shape;
                        // Polylines follow the same width rule: the width is scaled from real
                        // units and raised to at least 1 pixel.
                        szLine_inBitmapCoords = this._coordConverter.RealToPixel_Size(new Size(polyLine.LineWidth, polyLine.LineWidth));
                        if (szLine_inBitmapCoords.Width < 1)
                        {
                            szLine_inBitmapCoords.Width = 1;
                        }
                        pen = new System.Drawing.Pen(DrawingConversions.MediaColor2DrawingColor(polyLine.LineColor), Convert.ToSingle(szLine_inBitmapCoords.Width));                        
                        pen.DashStyle = DrawingConversions.MediaDashStyle2DrawingDashStyle(polyLine.Dash);
                        pen.EndCap = DrawingConversions.LineCap2PenLineCap(polyLine.EndCap);
                        try
                        {
                            System.Drawing.Point[] polyPoints = new System.Drawing.Point[polyLine.Points.Length];
                            for (int idx = 0; idx < polyLine.Points.Length; idx++)
                            {
                                polyPoints[idx] = DrawingConversions.Point2MediaDrawingPoint(this._coordConverter.RealToPixel_Point(polyLine.Points[idx]));
                            }
                            // DrawCurve draws a cardinal spline through the points, bent by
                            // Tension; a tension of 0 gives straight segments.
                            g1.DrawCurve(pen, polyPoints, polyLine.Tension);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                        pen.Dispose();
                        break;

                    // Polygon is same as ShapePolyLine but will draw even if lines are closed
                    case ShapeTypes.PolyLineClosed:
                        polyLine = (ShapePolyLine)shapeH.Shape;
                        szLine_inBitmapCoords = this._coordConverter.RealToPixel_Size(new Size(polyLine.LineWidth, polyLine.LineWidth));
                        if (szLine_inBitmapCoords.Width < 1)
                        {
                            szLine_inBitmapCoords.Width = 1;
                        }
                        pen = new System.Drawing.Pen(DrawingConversions.MediaColor2DrawingColor(polyLine.LineColor), Convert.ToSingle(szLine_inBitmapCoords.Width));                        
                        pen.DashStyle = DrawingConversions.MediaDashStyle2DrawingDashStyle(polyLine.Dash);
                        pen.EndCap = DrawingConversions.LineCap2PenLineCap(polyLine.EndCap);
                        
                        try
                        {
                            System.Drawing.Point[] polyPoints = new System.Drawing.Point[polyLine.Points.Length];
                            for (int idx = 0; idx < polyLine.Points.Length; idx++)
                            {
                                polyPoints[idx] = DrawingConversions.Point2MediaDrawingPoint(this._coordConverter.RealToPixel_Point(polyLine.Points[idx]));
                            }
                            
                            // DrawPolygon joins the last point back to the first, so the outline
                            // is closed even if the points are not.
                            g1.DrawPolygon(pen, polyPoints);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        pen.Dispose();

                        break;

                    case ShapeTypes.PolyLineClosedFilled:
                        polyLine = (ShapePolyLine)shapeH.Shape;
                        szLine_inBitmapCoords = this._coordConverter.RealToPixel_Size(new Size(polyLine.LineWidth, polyLine.LineWidth));
                        if (szLine_inBitmapCoords.Width < 1)
                        {
                            szLine_inBitmapCoords.Width = 1;
                        }                        
                        // Filled with the polyline's line color, with no outline drawn around it.
                        brush = new System.Drawing.SolidBrush(DrawingConversions.MediaColor2DrawingColor(polyLine.LineColor));
                        
                        try
                        {
                            System.Drawing.Point[] polyPoints = new System.Drawing.Point[polyLine.Points.Length];
                            for (int idx = 0; idx < polyLine.Points.Length; idx++)
                            {
                                polyPoints[idx] = DrawingConversions.Point2MediaDrawingPoint(this._coordConverter.RealToPixel_Point(polyLine.Points[idx]));
                            }                            
                            // Winding fill mode also fills regions where the outline crosses
                            // itself, instead of leaving alternating gaps.
                            g1.FillPolygon(brush, polyPoints, FillMode.Winding);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        brush.Dispose();
                        break; 
               // polyLineWithHoles
                    case ShapeTypes.PolyLineClosedWithHoles:
                        ShapePolyLineWithHoles shapePolyLineWithHoles = (ShapePolyLineWithHoles)shapeH.Shape;
                        brush = new System.Drawing.SolidBrush(DrawingConversions.MediaColor2DrawingColor(shapePolyLineWithHoles.LineColor));

                        // All parts that pass the area check go into one path. A new GraphicsPath
                        // fills in Alternate mode, so a part lying inside another is left unfilled
                        // and shows as a hole.
                        using (GraphicsPath boundaries = new GraphicsPath())
                        {
                            for (int nextPolygon = 0; nextPolygon < shapePolyLineWithHoles.PolyParts.Count; nextPolygon++)
                            {
                                // Check the area of this polygon just in case it may only be a couple of pixles
                                
                                if (shapePolyLineWithHoles.PolyPartsAreas[nextPolygon] > safeArea)
                                {
                                    // Each point of the part is converted to a pixel point; if
                                    // every part fails the area check, the path stays empty and
                                    // nothing shows.
                                    int numPoints = shapePolyLineWithHoles.PolyParts[nextPolygon].Length;
                                    System.Drawing.Point[] polyPoints = new System.Drawing.Point[numPoints];
                                    for (int idx = 0; idx < numPoints; idx++)
                                    {
                                        polyPoints[idx] = DrawingConversions.Point2MediaDrawingPoint(this._coordConverter.RealToPixel_Point(shapePolyLineWithHoles.PolyParts[nextPolygon][idx]));
                                    }
                                    boundaries.AddPolygon(polyPoints);
                                }
                            }
                            // Fills the combined path with the line color, then outlines every
                            // included part with a 1-pixel black pen.
                            g1.FillPath(brush, boundaries);
                            pen = new Pen(Color.Black, 1);
                            g1.DrawPath(pen, boundaries);
                            
                        }
                        brush.Dispose();
                        break;

                    case ShapeTypes.Polygon:
                        ShapePolygon poly = (ShapePolygon)shapeH.Shape;
                        szLine_inBitmapCoords = this._coordConverter.RealToPixel_Size(new Size(poly.LineWidth, poly.LineWidth));
                        if (szLine_inBitmapCoords.Width < 1)
                        {
                            szLine_inBitmapCoords.Width = 2;                           
                        }                        
                        brush = new System.Drawing.SolidBrush(DrawingConversions.MediaColor2DrawingColor(poly.FillColor));
                        // The polygon's bounding box in pixels decides between a single dot and a
                        // full fill.
                        Size szPoly_inBitmapCoords = this._coordConverter.RealToPixel_Size(poly.BoundingBox.Size);
                        try
                        {
                            // Polygons spanning at most one pixel in both directions become one
                            // pixel at the center of their bounding box, drawn only when the
                            // shared search tree has no entry at that position.
                            if (szPoly_inBitmapCoords.Height <= 1 && szPoly_inBitmapCoords.Width <= 1)
                            {
                                System.Windows.Point ptCenter = new System.Windows.Point((poly.BoundingBox.X + poly.BoundingBox.Width/2), (poly.BoundingBox.Y + poly.BoundingBox.Height / 2));
                                System.Windows.Point ptCenterPixels = this._coordConverter.RealToPixel_Point(ptCenter);
                                if (!searchTree.Search(ptCenterPixels.X, ptCenterPixels.Y, out _))
                                {
                                    searchTree.Insert(ptCenterPixels.X, ptCenterPixels.Y, 1);
                                    g1.FillRectangle(brush, (int)ptCenterPixels.X, (int)ptCenterPixels.Y, 1, 1);
                                    countCirclesAndPointsDrawn++;
                                }
                                else
                                {
                                    countCirclesAndPointsNotDrawnDuplicates++;
                                }
                            }
                            else
                            {
                                System.Drawing.Point[] polyPoints = new System.Drawing.Point[poly.Points.Length];
                                for (int idx = 0; idx < poly.Points.Length; idx++)
                                {
                                    polyPoints[idx] = DrawingConversions.Point2MediaDrawingPoint(this._coordConverter.RealToPixel_Point(poly.Points[idx]));
                                }
                                // Larger polygons are filled with FillColor in Winding mode, with
                                // no outline.
                                g1.FillPolygon(brush, polyPoints, FillMode.Winding);
                                countPolysDrawn++;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                     brush.Dispose();
                        break;
                }
            }
            // Clears the temporary copy and the locals and disposes the Graphics; the finished
            // bitmap stays in _shapesBitmap for ReturnBitmap to return.
            searchTree = null;
            htMyShapesTemporary.Clear();
            htMyShapesTemporary = null;
            pen = null;
            brush = null;
            g1.Dispose();
            g1 = null;
        }
    }
}
