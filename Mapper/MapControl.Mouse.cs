/*
 * Mouse input for the map control. Each handler converts the pointer's position over gridView to
 * real map coordinates through CoordinateConverter. It then switches on typeOfCursor to call the
 * helper for the active mode, or to raise a selection or paint event, and last raises a general
 * mouse event for subscribers. Panning keeps its state in panValues: a left press pins a point and
 * the view rectangle, moves offset the view from them, and a left release ends the drag. A middle
 * press shows a marker and starts a timer whose ticks scroll the view toward the pointer. Two
 * helpers compute the extent of one named layer or of the layers whose keys share a prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PointF = System.Windows.Point;
using SysPointF = System.Drawing.PointF;
using System.Windows.Input;
using System.Windows.Threading;

using Mapper.Layers;
using MapLib;
using Mapper.HelperCode;

namespace Mapper
{
    public partial class MapControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Private Methods
        /// <summary>
        /// Looks for the named layer among the drawing layers first, then among the raster layers.
        /// It passes the first match's envelope, with the control's current pixel size, to
        /// GeoRectangle.MinimumSetDimensionBoundingCoordinates and returns that result. A name
        /// found in both lists therefore resolves to the drawing layer.
        /// </summary>
        private Rect BoundingCoordsOfLayer(string name)
        {
            // Returned unchanged, as Rect.Empty, when both lists are empty or neither holds a
            // layer with that name.
            Rect rct = Rect.Empty;

            if (ListOfDrawingLayers.Count > 0) // Drawing Layers
            {
                LayerImageVector dl = GetLayerImageVector(name);

                if (dl != null)
                {
                    // The envelope is rebuilt as a Rect from its Location and Size before it is
                    // handed on together with the control's ActualWidth and ActualHeight.
                    return MapLib.GeoRectangle.MinimumSetDimensionBoundingCoordinates(new System.Windows.Size(ActualWidth, ActualHeight), new Rect(dl.Envelope.Location, dl.Envelope.Size));
                }
            }

            if (ListOfRasterLayers.Count > 0) // Raster Layers
            {
                LayerRaster lr = GetLayerRaster(name);

                if (lr != null)
                {
                    return MapLib.GeoRectangle.MinimumSetDimensionBoundingCoordinates(new System.Windows.Size(ActualWidth, ActualHeight), new Rect(lr.Envelope.Location, lr.Envelope.Size));
                }
            }
            return rct;
        }

        /// <summary>
        /// Builds the combined extent of every layer in slMapLayers whose key starts with the given
        /// prefix. It then stretches one dimension so the extent matches the control's aspect
        /// ratio.
        /// </summary>
        private Rect BoundingCoordsOfLayersWild(string sLayerNameKeyWild)
        {
            // A default Rect, with zero size at the origin, is returned when there are no layers
            // at all; unlike in BoundingCoordsOfLayer this is not Rect.Empty.
            Rect rct = new Rect();

            if (slMapLayers.Count == 0) return rct;

            List<int> indexes = new List<int>();

            // Keys are tested by position so the same index can later be passed to GetByIndex.
            // indexes therefore follows the list's key order, and the first match seeds the
            // bounds.
            for (int i = 0; i < slMapLayers.Count; i++)
            {
                if (slMapLayers.GetKeyList()[i].ToString().StartsWith(sLayerNameKeyWild))
                {
                    indexes.Add(i);
                }
            }

            // With no prefix match the method falls back to the extent of all layers and returns
            // it without the aspect-ratio adjustment further down.
            if (indexes.Count == 0)
            {
                rct = BoundingCoordsOfAllLayers();
            }
            else
            {
                MapLayer ml = (MapLayer)slMapLayers.GetByIndex(indexes[0]);

                // Drawing layers supply their extent from LayerBoundingCoords, other layers from
                // LayerCoordsReal; the loop below makes the same choice for each further match.
                if (ml.IsDrawingLayer)
                        rct = ml.LayerBoundingCoords;
                    else
                        rct = ml.LayerCoordsReal;

                // Bounds are kept in real coordinates where Y grows upward, so Top is the northern
                // edge and Top - Height the southern one. Example: Top 50 and Height 20 give yMin
                // 30 and yMax 50.
                double xMin = rct.Left;
                double xMax = rct.Right;
                double yMin = rct.Top - rct.Height;
                double yMax = rct.Top;

                // With a single match the first layer's rectangle is used as it is; only two or
                // more matches rebuild it from the accumulated bounds.
                if (indexes.Count > 1)
                    {
                        for (int i = 1; i < indexes.Count; i++)
                        {
                            MapLayer ml2 = (MapLayer)slMapLayers.GetByIndex(indexes[i]);

                            if (ml2.IsDrawingLayer)
                            rct = ml2.LayerBoundingCoords;
                        else
                            rct = ml2.LayerCoordsReal;
                
                        // Each comparison widens one bound on its own, so the result is the
                        // smallest rectangle that encloses all matched layers. Example: layers
                        // spanning X 0..10 and 5..20 give xMin 0 and xMax 20.
                        if (rct.Left < xMin)
                            xMin = rct.Left;
                        if (rct.Right > xMax)
                            xMax = rct.Right;
                        if (rct.Top - rct.Height < yMin)
                            yMin = rct.Top - rct.Height;
                        if (rct.Top > yMax)
                            yMax = rct.Top;
                    }

                    // Y is set to the northern edge, keeping the Top-is-largest-Y convention used
                    // when the layer rectangles were read.
                    rct.X = xMin;
                    rct.Y = yMax;
                    rct.Width = xMax - xMin;
                    rct.Height = yMax - yMin;
                }

                // Compares the control's width-to-height ratio with the extent's. The dimension
                // that is relatively too short is stretched, and the rectangle is shifted by half
                // the added amount so the matched layers stay centred.
                if (((double)ActualWidth / (double)ActualHeight) > (rct.Width / rct.Height))
                {
                    double tmp = rct.Width;
                    // Example: an 800 by 400 control (ratio 2) and a 10 by 10 extent give a new
                    // width of 20, and X then moves left by (20 - 10) / 2 = 5.
                    rct.Width = rct.Height * (double)ActualWidth / (double)ActualHeight;
                    rct.X -= ((rct.Width - tmp) / 2.0);
                }
                else
                {
                    double tmp = rct.Height;
                    // Example: a 400 by 800 control and a 10 by 10 extent give a new height of 20.
                    // Y, the northern edge, then rises by 5, so the extra height is split evenly
                    // above and below the layers.
                    rct.Height = rct.Width * (double)ActualHeight / (double)ActualWidth;
                    rct.Y += ((rct.Height - tmp) / 2.0);
                }

            }
            return rct;
        }

        #endregion

        /// <summary>
        /// Handles double-clicks for the area inspection and path drawing modes.
        /// </summary>
        private void MapControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-clicks do nothing until a CoordinateConverter is available. Each branch
            // receives the pointer both as a real-world point and as a gridView pixel point, plus
            // the raw event args.
            if ((CoordinateConverter != null))
            {
                PointF realPtF = CoordinateConverter.PixelToReal_Point(new PointF(e.GetPosition(gridView).X, e.GetPosition(gridView).Y));

                // Modes not listed in this switch ignore double-clicks.
                switch (typeOfCursor)
                {
                    case MappingCursorType.InspectArea:
                    case MappingCursorType.InspectAreaPlus:
                    case MappingCursorType.InspectAreaMinus:

                        // InspectArea, InspectAreaPlus and InspectAreaMinus pass true as the last
                        // argument of InspectArea_DoubleClick; InspectAreaOutside below calls the
                        // same helper with false.
                        InspectArea_DoubleClick(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e, true);
                        break;

                    case MappingCursorType.InspectAreaOutside:

                        InspectArea_DoubleClick(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e, false);
                        break;

                    case MappingCursorType.DrawPath:

                        // Only DrawPath has a double-click branch; DrawPathFreehand shares
                        // DrawPath's press and move handling but not this one.
                        DrawPath_DoubleClick(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e, false);
                        break;

                    case MappingCursorType.Ruler:

                        Ruler_DoubleClick(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;
                }
            }
        }

        /// <summary>
        /// Fires for the Zoom In and Zoom Out modes.
        /// </summary>
        private void MapViewer_MouseClick(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A click before the coordinate converter exists is ignored.
            if (CoordinateConverter == null) return;

            PointF realPtF = CoordinateConverter.PixelToReal_Point(new PointF(e.GetPosition(gridView).X, e.GetPosition(gridView).Y));

            switch (typeOfCursor)
            {
                case MappingCursorType.Magnifier:

                    // Magnifier zooms in at the clicked real point when the left button is down
                    // and out when the right one is, with left taking precedence if both are held.
                    if (e.LeftButton == MouseButtonState.Pressed)
                        ZoomMapWindowIn(realPtF, true);
                    else if (e.RightButton == MouseButtonState.Pressed)
                        ZoomMapWindowIn(realPtF, false);
                    break;

                case MappingCursorType.MagnifierMinus:

                    // MagnifierMinus zooms out whichever button is involved.
                    ZoomMapWindowIn(realPtF, false);
                    break;
            }
        }

        /// <summary>
        /// Pans the map while the middle-button pan marker is shown and the mouse is away from it.
        /// </summary>
        private void _mouseWheelScrollTimer_Tick(object sender, EventArgs e)
        {
            // The timer acts only while the pan overlay is visible. MapControl_MouseDown shows the
            // overlay on a middle-button press and hides it on any other press.
            if (canvasScrollWheelPan.Visibility == Visibility.Visible)
            {
                PointF ptMouse = Mouse.GetPosition(canvasScrollWheelPan);
                // The marker's centre is its Canvas position plus half its rendered size, which
                // matches how MapControl_MouseDown centred it on the cursor.
                PointF ptMarker = new PointF(Canvas.GetLeft(scrollWheelPanMarker) + (scrollWheelPanMarker.ActualWidth / 2.0), Canvas.GetTop(scrollWheelPanMarker) + (scrollWheelPanMarker.ActualHeight / 2.0));

                double offsetX = ptMarker.X - ptMouse.X;
                double offsetY = ptMarker.Y - ptMouse.Y;

                // There is a 20 pixel dead zone per axis around the marker, and an axis inside it
                // does not move. Beyond it the view steps by 1% of its real width or height on
                // each tick, toward the pointer, however far the pointer is.
                if ((Math.Abs(offsetX) > 20.0) || (Math.Abs(offsetY) > 20.0))
                {
                    // Example: with a view 1000 units wide and the pointer 30 pixels right of the
                    // marker, offsetX is -30, dblX is -10, and X grows by 10 on each tick.
                    double dblX = (Math.Abs(offsetX) > 20.0) ? ViewCoordinatesReal.Width * Math.Sign(offsetX) / 100.0 : 0.0;
                    double dblY = (Math.Abs(offsetY) > 20.0) ? ViewCoordinatesReal.Height * Math.Sign(offsetY) / 100.0 : 0.0;

                    // dblY is added rather than subtracted because pixel Y grows downward while
                    // real Y grows upward, so a pointer below the marker lowers the view. Width
                    // and height are kept, so this only pans.
                    ViewCoordinatesReal = new Rect(ViewCoordinatesReal.X - dblX, ViewCoordinatesReal.Y + dblY, ViewCoordinatesReal.Width, ViewCoordinatesReal.Height);
                }
            }
        }

        /// <summary>
        /// Handles all code for map options like InspectPoints, PickPoint, etc.
        /// </summary>
        private void MapControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Presses are ignored entirely until CoordinateConverter exists, including the general
            // OnMouseDownEvent.
            if (CoordinateConverter == null) return;

            PointF realPtF = CoordinateConverter.PixelToReal_Point(new PointF(e.GetPosition(gridView).X, e.GetPosition(gridView).Y));

            // A middle-button press starts the timer-driven pan: the overlay becomes visible, the
            // marker is centred on the pointer and _mouseWheelScrollTimer starts. The mode switch
            // is skipped for this press, but OnMouseDownEvent below still fires.
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                canvasScrollWheelPan.Visibility = Visibility.Visible;
                PointF pt = Mouse.GetPosition(canvasScrollWheelPan);

                Canvas.SetLeft(scrollWheelPanMarker, pt.X - (scrollWheelPanMarker.ActualWidth / 2.0));
                Canvas.SetTop(scrollWheelPanMarker, pt.Y - (scrollWheelPanMarker.ActualHeight / 2.0));
                _mouseWheelScrollTimer.Start();
            }
            else
            {
                // Any other press ends a running middle-button pan before the current mode sees
                // the press, so timer panning and mode handling never run together.
                if (canvasScrollWheelPan.Visibility == Visibility.Visible)
                    canvasScrollWheelPan.Visibility = Visibility.Collapsed;
                
                _mouseWheelScrollTimer.Stop();

                switch (typeOfCursor)
                {
                    #region Default mode

                    case MappingCursorType.Default:
                        break;

                    #endregion

                    #region ZoomIn

                    // Only a left press begins a zoom box; zooming out with the right button
                    // happens on release in MapControl_MouseUp.
                    case MappingCursorType.Magnifier:

                        if (e.LeftButton == MouseButtonState.Pressed)
                            ZoomBox_MouseDown(realPtF, new PointF(e.GetPosition(gridView).X, e.GetPosition(gridView).Y));

                        break;

                    #endregion

                    #region Pan

                    case MappingCursorType.Pan:

                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            // The pinned pixel and the view rectangle at press time are the fixed
                            // reference for MapControl_MouseMove. Each drag position is measured
                            // from them rather than from the previous move. MouseDownTrue gates
                            // that handler and is cleared on left release.
                            panValues.MouseDownTrue = true;

                            panValues.PinnedPoint_Real = realPtF;
                            panValues.PinnedPoint_Pixel = new PointF(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
                            panValues.MapWindowCoords = ViewCoordinatesReal;
                        }
                        break;

                    #endregion

                    #region Inspect Point
                    case MappingCursorType.InspectPoint:

                        OnInspectEventArgs argsPoint = new OnInspectEventArgs();

                        argsPoint.location_Pixel = new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
                        argsPoint.location_Real = realPtF;
                        argsPoint.InspectionType = "InspectPoint";

                        // Ctrl sets ClearPreviousSelections to false and Shift sets SelectToHere;
                        // when neither key is held, both keep whatever values OnInspectEventArgs
                        // starts with.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            argsPoint.ClearPreviousSelections = false;

                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                            argsPoint.SelectToHere = true;

                        // InspectPoint raises a single event per press; the inspection itself is
                        // left to subscribers.
                        if (this.OnInspectEvent != null) OnInspectEvent(this, argsPoint);							// method #3 directly invoke (single-cast)
                        break;
                    #endregion

                    #region Inspect Pass
                    // InspectPass raises OnInspectEvent on the press, on every move and on the
                    // release. The three are told apart by InspectionType "InspectPass",
                    // "InspectPassMouseMove" and "InspectPassMouseUp". Unlike InspectPoint, Shift
                    // is not read here.
                    case MappingCursorType.InspectPass:

                        OnInspectEventArgs argsPass = new OnInspectEventArgs();

                        argsPass.location_Pixel = new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
                        argsPass.location_Real = realPtF;
                        argsPass.InspectionType = "InspectPass";

                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            argsPass.ClearPreviousSelections = false;

                        if (this.OnInspectEvent != null) OnInspectEvent(this, argsPass);								// method #3 directly invoke (single-cast)
                        break;
                    #endregion

                    #region InspectHeading
                    case MappingCursorType.InspectHeading:

                        // The heading, box, circle, area and freehand modes also have move and
                        // release helpers, called from MapControl_MouseMove and
                        // MapControl_MouseUp; the magic wand modes receive only the press.
                        InspectHeading_MouseDown(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;
                    #endregion

                    #region Inspect Box
                    case MappingCursorType.InspectBox:
                    case MappingCursorType.InspectBoxPlus:
                    case MappingCursorType.InspectBoxMinus:

                        InspectBox_MouseDown(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;
                    #endregion

                    #region Inspect Circle
                    case MappingCursorType.InspectCircle:
                    case MappingCursorType.InspectCirclePlus:
                    case MappingCursorType.InspectCircleMinus:

                        InspectCircle_MouseDown(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;
                    #endregion

                    #region Inspect Area
                    case MappingCursorType.InspectArea:
                    case MappingCursorType.InspectAreaPlus:
                    case MappingCursorType.InspectAreaMinus:
                    case MappingCursorType.InspectAreaOutside:

                        InspectArea_MouseDown(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;
                    #endregion

                    #region Inspect Area Freehand
                    case MappingCursorType.InspectAreaFreehand:
                    case MappingCursorType.InspectAreaFreehandPlus:
                    case MappingCursorType.InspectAreaFreehandMinus:

                        InspectAreaFreehand_MouseDown(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;
                    #endregion

                    #region Inspect Area Magic Wand
                    case MappingCursorType.InspectAreaMagicWand:
                    case MappingCursorType.InspectAreaMagicWandPlus:
                    case MappingCursorType.InspectAreaMagicWandMinus:

                        InspectAreaMagicWand_MouseDown(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;
                    #endregion

                    #region DrawPath (Outside Extents)
                    case MappingCursorType.DrawPath:
                    case MappingCursorType.DrawPathFreehand:
                           
                            DrawPath_MouseDown(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;
                    #endregion


                    #region Pick Point
                    // Picking passes only the real-world point, with no pixel location or button.
                    case MappingCursorType.PickPoint:

                        OnPointPickedEventArgs argsPick = new OnPointPickedEventArgs();
                        argsPick.location_Real = realPtF;

                        if (OnPointPickedEvent != null) OnPointPickedEvent(this, argsPick);
                        break;

                    #endregion   
                    #region EyeDropper
                    case MappingCursorType.EyeDropper:

                        // Eye dropper, paint brush and paint bucket build their args only when the
                        // event has a subscriber. ChangedButton tells subscribers which button
                        // triggered the press.
                        if (OnEyeDropperEvent != null)
                        {
                            OnPointPickedEventArgs argsEyeDropper = new OnPointPickedEventArgs();

                            argsEyeDropper.location_Real = realPtF;
                            argsEyeDropper.PressedButton = e.ChangedButton;

                            OnEyeDropperEvent(this, argsEyeDropper);
                        }

                        break;
                    #endregion

                    #region PaintBrush
                    case MappingCursorType.PaintBrush:

                        if (OnPaintBrushEvent != null)
                        {
                            OnPointPickedEventArgs argsPaintBrush = new OnPointPickedEventArgs();

                            argsPaintBrush.location_Real = realPtF;
                            argsPaintBrush.PressedButton = e.ChangedButton;

                            OnPaintBrushEvent(this, argsPaintBrush);
                        }

                        break;

                    #endregion

                    #region PaintBucket
                    case MappingCursorType.PaintBucket:

                        if (OnPaintBucketEvent != null)
                        {
                            OnPointPickedEventArgs argsPaintBrush = new OnPointPickedEventArgs();

                            argsPaintBrush.location_Real = realPtF;
                            argsPaintBrush.PressedButton = e.ChangedButton;

                            OnPaintBucketEvent(this, argsPaintBrush);
                        }

                        break;

                    #endregion

                    #region Ruler 
                    case MappingCursorType.Ruler:

                        Ruler_MouseDown(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);

                        break;

                    #endregion   
                }

            }
            #region MouseDown event
            // Fires whenever a mouse button is pressed over the viewer
            if (this.OnMouseDownEvent != null) // MouseDown event has subscribers attached
            {
                // Fires after any mode handling for every press, including the middle-button press
                // that starts a pan. Flag is true only when the left button is down.
                OnMouseMoveEventArgs args = new OnMouseMoveEventArgs();

                args.location_Pixel = new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
                args.location_Real = realPtF;
                args.Flag = e.LeftButton == MouseButtonState.Pressed;
                OnMouseDownEvent(this, args);							// method #3 directly invoke (single-cast)
            }
            #endregion
        }

        /// <summary>
        /// Mirrors the press handler on release: it finishes zoom boxes, ends panning and forwards
        /// the release to mode helpers, then raises OnMouseUpEvent. Nothing runs before
        /// CoordinateConverter is set.
        /// </summary>
        private void MapControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (CoordinateConverter == null) return;

            PointF realPtF = CoordinateConverter.PixelToReal_Point(new PointF(e.GetPosition(gridView).X, e.GetPosition(gridView).Y));

            switch (typeOfCursor)
            {
                case MappingCursorType.Magnifier:

                    if (e.ChangedButton == MouseButton.Left)
                    {
                        // ZoomBox_MouseUp reports whether it zoomed to a dragged box. When it did
                        // not, the release counts as a plain click and zooms in on the released
                        // point.
                        bool zoomMapWindow = (ZoomBox_MouseUp(realPtF, new PointF(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e));

                        if (!zoomMapWindow)
                            ZoomMapWindowIn(realPtF, true);
                    }
                    else if(e.ChangedButton == MouseButton.Right)
                        ZoomMapWindowIn(realPtF, false);

                    break;


                case MappingCursorType.MagnifierMinus:

                    // MagnifierMinus zooms out on the release of any button.
                    ZoomMapWindowIn(realPtF, false);
                    break;

                case MappingCursorType.Pan:

                    // Clearing MouseDownTrue on left release stops MapControl_MouseMove from
                    // panning until the next left press in Pan mode pins a new point.
                    if (e.ChangedButton == MouseButton.Left)
                        panValues.MouseDownTrue = false;

                    break;

                case MappingCursorType.InspectPass:

                    // This is for the MouseUp event for the InspectPass.
                    OnInspectEventArgs argsPass = new OnInspectEventArgs();

                    argsPass.location_Pixel = new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
                    argsPass.location_Real = realPtF;
                    argsPass.InspectionType = "InspectPassMouseUp";

                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        argsPass.ClearPreviousSelections = false;

                    if (this.OnInspectEvent != null) OnInspectEvent(this, argsPass);								// method #3 directly invoke (single-cast)
                    break;

                case MappingCursorType.InspectHeading:
                    
                    InspectHeading_MouseUp(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                    break;

                case MappingCursorType.InspectBox:
                case MappingCursorType.InspectBoxPlus:
                case MappingCursorType.InspectBoxMinus:
                    
                    InspectBox_MouseUp(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                    break;

                case MappingCursorType.InspectCircle:
                case MappingCursorType.InspectCirclePlus:
                case MappingCursorType.InspectCircleMinus:
                    
                    InspectCircle_MouseUp(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                    break;

                case MappingCursorType.InspectArea:
                case MappingCursorType.InspectAreaPlus:
                case MappingCursorType.InspectAreaMinus:
                case MappingCursorType.InspectAreaOutside:
                  
                    InspectArea_MouseUp(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                    break;

                case MappingCursorType.InspectAreaFreehand:
                case MappingCursorType.InspectAreaFreehandPlus:
                case MappingCursorType.InspectAreaFreehandMinus:
                    
                    InspectAreaFreehand_MouseUp(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                    break;

                case MappingCursorType.DrawPath:

                    // Only DrawPath is forwarded on release; DrawPathFreehand has no branch here.
                    DrawPath_MouseUp(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                    break;

                case MappingCursorType.Ruler:

                    Ruler_MouseUp(realPtF, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);

                    break;

                case MappingCursorType.Default:

                    break;
            }

            // Fires whenever a mouse button is released over the viewer
            if (this.OnMouseUpEvent != null) // MouseUp event has subscribers attached
            {
                // Unlike the press args, the release args leave Flag unset.
                OnMouseMoveEventArgs args = new OnMouseMoveEventArgs();
                args.location_Pixel = new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
                args.location_Real = realPtF;
                OnMouseUpEvent(this, args);								// method #3 directly invoke (single-cast)

            }
        }

        private void MapControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Each move converts the pointer once to ptMove and reuses it for the mode helpers,
            // the general event and the crosshairs; without a converter none of these run.
            if (CoordinateConverter != null)
            {
                System.Windows.Point ptMove = CoordinateConverter.PixelToReal_Point(new PointF(e.GetPosition(gridView).X, e.GetPosition(gridView).Y));

                switch (typeOfCursor)
                {
                    case MappingCursorType.Magnifier:

                        // A zoom box is tracked only while the left button stays down.
                        if (e.LeftButton == MouseButtonState.Pressed)
                            ZoomBox_MouseMove(ptMove, new PointF(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);

                        break;

                    case MappingCursorType.Pan:

                        // Both conditions are needed: MouseDownTrue is set only by a left press in
                        // Pan mode, so a left button held from a press in another mode does not
                        // move the map.
                        if ((e.LeftButton == MouseButtonState.Pressed) && panValues.MouseDownTrue)
                        {
                            // Pixel distance from the pinned point times real units per pixel
                            // gives the real offset. Example: a view 1000 units wide on a 500
                            // pixel control gives 2 units per pixel, so a 50 pixel drag right
                            // yields dblX 100. The new X is then 100 less than at press time,
                            // which keeps the grabbed point under the cursor.
                            double dblX = (e.GetPosition(gridView).X - panValues.PinnedPoint_Pixel.X) * (ViewCoordinatesReal.Width / this.ActualWidth);
                            double dblY = (e.GetPosition(gridView).Y - panValues.PinnedPoint_Pixel.Y) * (ViewCoordinatesReal.Height / this.ActualHeight);

                            // Now apply this offset to the displayed map window
                            ViewCoordinatesReal = new Rect(panValues.MapWindowCoords.X - dblX, panValues.MapWindowCoords.Y + dblY, ViewCoordinatesReal.Width, ViewCoordinatesReal.Height);
                        }

                        break;

                    case MappingCursorType.InspectPass:

                        // This is for the MouseMove event for the InspectPass.
                        OnInspectEventArgs argsPass = new OnInspectEventArgs();

                        // Sent on every move, whether or not a button is held; MouseArgs is
                        // attached so subscribers can check button state themselves.
                        argsPass.location_Pixel = new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
                        argsPass.location_Real = ptMove;
                        argsPass.InspectionType = "InspectPassMouseMove";
                        argsPass.MouseArgs = e;

                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            argsPass.ClearPreviousSelections = false;

                        if (this.OnInspectEvent != null) OnInspectEvent(this, argsPass);								// method #3 directly invoke (single-cast)
                        break;

                    case MappingCursorType.InspectHeading:

                        InspectHeading_MouseMove(ptMove, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;

                    case MappingCursorType.InspectBox:
                    case MappingCursorType.InspectBoxPlus:
                    case MappingCursorType.InspectBoxMinus:

                        InspectBox_MouseMove(ptMove, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;

                    case MappingCursorType.InspectCircle:
                    case MappingCursorType.InspectCirclePlus:
                    case MappingCursorType.InspectCircleMinus:

                        InspectCircle_MouseMove(ptMove, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;

                    case MappingCursorType.InspectArea:
                    case MappingCursorType.InspectAreaPlus:
                    case MappingCursorType.InspectAreaMinus:
                    case MappingCursorType.InspectAreaOutside:

                        InspectArea_MouseMove(ptMove, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;

                    case MappingCursorType.InspectAreaFreehand:
                    case MappingCursorType.InspectAreaFreehandPlus:
                    case MappingCursorType.InspectAreaFreehandMinus:

                        InspectAreaFreehand_MouseMove(ptMove, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;

                    case MappingCursorType.PaintBrush:

                        // Painting continues only while the left or right button is held.
                        if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
                        {

                            if (OnPaintBrushEvent != null)
                            {
                                // XButton2 is only a starting value; the chain below replaces it
                                // with the first pressed button in the order left, right, middle,
                                // X1, X2, so left wins when left and right are both held.
                                MouseButton pressedButton = MouseButton.XButton2;
                                if (e.LeftButton == MouseButtonState.Pressed)
                                    pressedButton = MouseButton.Left;
                                else if (e.RightButton == MouseButtonState.Pressed)
                                    pressedButton = MouseButton.Right;
                                else if (e.MiddleButton == MouseButtonState.Pressed)
                                    pressedButton = MouseButton.Middle;
                                else if (e.XButton1 == MouseButtonState.Pressed)
                                    pressedButton = MouseButton.XButton1;
                                else if (e.XButton2 == MouseButtonState.Pressed)
                                    pressedButton = MouseButton.XButton2;

                                OnPointPickedEventArgs argsPaintBrush = new OnPointPickedEventArgs();

                                argsPaintBrush.location_Real = ptMove;
                                argsPaintBrush.PressedButton = pressedButton;

                                OnPaintBrushEvent(this, argsPaintBrush);
                            }
                        }
                        break;

                    case MappingCursorType.DrawPath:
                    case MappingCursorType.DrawPathFreehand:

                        DrawPath_MouseMove(ptMove, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);
                        break;

                    case MappingCursorType.Ruler:

                        Ruler_MouseMove(ptMove, new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y), e);

                        break;

                    case MappingCursorType.Default:

                        break;
                }


                // Fires whenever the mouse is moved across the viewer
                if (this.OnMouseMoveEvent != null) // MouseMove event has subscribers attached
                {
                    // Fires after mode handling on every move once a converter exists, whatever
                    // the mode or buttons. The crosshairs are then redrawn at the real-world point
                    // when ShowCrosshairs is on, so subscribers see the move before the crosshairs
                    // change.
                    OnMouseMoveEventArgs args = new OnMouseMoveEventArgs();
                    args.location_Pixel = new System.Windows.Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
                    args.location_Real = ptMove;
                    OnMouseMoveEvent(this, args); // method #3 directly invoke (single-cast)
                }

                // Update crosshairs
                if (ShowCrosshairs)
                    SetCrosshairs(ptMove);
            }
        }
    }
}
