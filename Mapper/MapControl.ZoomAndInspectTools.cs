/*
 * Wheel zoom and the mouse handlers of the map control's zoom and inspection tools, where each
 * tool expects its MouseDown before its MouseMove and MouseUp or DoubleClick. Handlers work in map
 * coordinates and share fields that carry a gesture from press to release. Pin points and the
 * circle centre hold (-1, -1) when idle, and the boundary lists hold null. When _rasterToSnapTo
 * names an existing raster layer, points snap to that raster. Previews go through
 * SetInspectionArea or the zInspectHeading layer. Finished shapes leave through OnInspectEvent,
 * RectangleAreaSelectedEvent, PolygonAreaSelectedEvent or OnSelectedAreaChangedEvent.
 */
using Mapper.HelperCode;
using Mapper.Layers;

using Shapes;

using Shapes2DHelper;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mapper
{
	public partial class MapControl : UserControl, INotifyPropertyChanged
	{
		#region Draw Events

		private void MapControl_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Without a converter, pixel positions cannot become map coordinates, so the wheel
			// does nothing.
			if (CoordinateConverter == null)
			{
				return;
			}
			HelperCode.MappingCursorType tempTypeOfCursor = TypeOfCursor;
			// Wheel zoom and the wheel event happen only under these cursor tools; any other tool
			// ignores the wheel.
			if ((TypeOfCursor == HelperCode.MappingCursorType.None) ||
				(TypeOfCursor == HelperCode.MappingCursorType.Magnifier) ||
					(TypeOfCursor == HelperCode.MappingCursorType.MagnifierMinus) ||
						(TypeOfCursor == HelperCode.MappingCursorType.Pan) ||
							(TypeOfCursor == HelperCode.MappingCursorType.DragObject) ||
								(TypeOfCursor == HelperCode.MappingCursorType.InspectPoint) ||
									(TypeOfCursor == HelperCode.MappingCursorType.InspectPass) ||
										(TypeOfCursor == HelperCode.MappingCursorType.InspectHeading) ||
											(TypeOfCursor == HelperCode.MappingCursorType.InspectBox) ||
												(TypeOfCursor == HelperCode.MappingCursorType.InspectBoxPlus) ||
													(TypeOfCursor == HelperCode.MappingCursorType.InspectBoxMinus) ||
														(TypeOfCursor == HelperCode.MappingCursorType.InspectCircle) ||
															(TypeOfCursor == HelperCode.MappingCursorType.InspectCirclePlus) ||
																(TypeOfCursor == HelperCode.MappingCursorType.InspectCircleMinus) ||
																	(TypeOfCursor == HelperCode.MappingCursorType.InspectArea) ||
																		(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaPlus) ||
																			(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaMinus) ||
																				(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaOutside) ||
																					(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaFreehand) ||
																						(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaFreehandPlus) ||
																							(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaFreehandMinus) ||
																								(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaMagicWand) ||
																									(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaMagicWandPlus) ||
																										(TypeOfCursor == HelperCode.MappingCursorType.InspectAreaMagicWandMinus) ||
																											(TypeOfCursor == HelperCode.MappingCursorType.DrawPath) ||
																												(TypeOfCursor == HelperCode.MappingCursorType.DrawPathFreehand) ||
																													(TypeOfCursor == HelperCode.MappingCursorType.PickPoint) ||
																														(TypeOfCursor == HelperCode.MappingCursorType.PaintBrush) ||
																															(TypeOfCursor == HelperCode.MappingCursorType.PaintBucket) ||
																																(TypeOfCursor == HelperCode.MappingCursorType.EyeDropper) ||
																																	(TypeOfCursor == HelperCode.MappingCursorType.Ruler)
			)
			{
				Point inspectionLocationD = CoordinateConverter.PixelToReal_Point(new Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y));
				// Holding Ctrl or Alt skips the zoom, but OnMouseWheelEvent below is still raised.
				if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
				{
					// The tool is switched to Magnifier only around the zoom call, then restored
					// from tempTypeOfCursor.
					TypeOfCursor = HelperCode.MappingCursorType.Magnifier;
					// 120 is one standard wheel notch, so a delta smaller than a notch in either
					// direction zooms neither way.
					if (e.Delta >= 120)
					{
						ZoomMapWindowIn(inspectionLocationD, true);
					}
					else if (e.Delta <= -120)
					{
						ZoomMapWindowIn(inspectionLocationD, false);
					}
					TypeOfCursor = tempTypeOfCursor;
				}
				if (OnMouseWheelEvent != null)
				{
					OnMouseWheelEventArgs onMouseWheelEventArgs = new OnMouseWheelEventArgs();
					onMouseWheelEventArgs.location_Pixel = new Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
					onMouseWheelEventArgs.location_Real = inspectionLocationD;
					onMouseWheelEventArgs.Delta = e.Delta;
					OnMouseWheelEvent(this, onMouseWheelEventArgs);
				}
			}
		}

		private void MapControl_MouseEnter(object sender, MouseEventArgs e)
		{
			// Takes keyboard focus as soon as the pointer enters.
			Focus();
		}

		private void MapControl_MouseLeave(object sender, MouseEventArgs e)
		{
			// The crosshairs layer is removed only when crosshairs are shown and set to hide on
			// leave. The leave event is raised either way.
			if (ShowCrosshairs && HideCrosshairsOnMouseLeave)
			{
				DeleteCrosshairsLayer();
			}
			if (OnMouseLeaveEvent != null)
			{
				OnMouseLeaveEvent(this, e);
			}
		}

		#endregion

		private void RaiseSelectedAreaChangedEvent(double area)
		{
			OnSelectedAreaChangedEvent?.Invoke(this, area);
		}

		private void ScrollEdgeAwayFromCoordinate(Point point)
		{
			// Works on a copy of the view and assigns it back once. A point within the outer 1/20
			// of the view's width or height moves the view by 1/40 of that size toward the point.
			// Example: a view 400 wide starting at X = 0 and a point at X = 10 shift X to -10.
			// Each call moves one step, so the view keeps moving while moves keep arriving near
			// the edge.
			Rect extended = new Rect(ViewCoordinatesReal.Location, ViewCoordinatesReal.Size);
			if (point.X < extended.X + (extended.Width / 20.0))
			{
				extended.X -= 1.0f / 40.0f * extended.Width;
			}
			else if (point.X > extended.X + (19.0 * extended.Width / 20.0))
			{
				extended.X += 1.0f / 40.0f * extended.Width;
			}

			if (point.Y < extended.Y + (extended.Height / 20.0))
			{
				extended.Y -= 1.0f / 40.0f * extended.Height;
			}
			else if (point.Y > extended.Y + (19.0 * extended.Height / 20.0))
			{
				extended.Y += 1.0f / 40.0f * extended.Height;
			}
			ViewCoordinatesReal = extended;
		}

		#region Special mouse actions.
		private void ZoomBox_MouseDown(Point currPointD, Point currPoint)
		{
			ZoomBoxPinPoint = currPointD;
		}

		private void ZoomBox_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// The rectangle is previewed only once both sides exceed 10 map units. A smaller
				// drag shows nothing, though it can still scroll the view.
				if (Math.Abs(currPointD.X - ZoomBoxPinPoint.X) > 10 && Math.Abs(currPointD.Y - ZoomBoxPinPoint.Y) > 10)
				{
					double x = Math.Min(currPointD.X, ZoomBoxPinPoint.X);
					double y = Math.Min(currPointD.Y, ZoomBoxPinPoint.Y);
					double rightPoint = x + Math.Abs(currPointD.X - ZoomBoxPinPoint.X);
					double bottomPoint = y + Math.Abs(ZoomBoxPinPoint.Y - currPointD.Y);

					List<Point> inspectionArea = new List<Point>
					{
						new Point(x, y),
						new Point(rightPoint, y),
						new Point(rightPoint, bottomPoint),
						new Point(x, bottomPoint)
					};


					SetInspectionArea(inspectionArea);
					// The reported area is width times height in map units.
					RaiseSelectedAreaChangedEvent((rightPoint - x) * (bottomPoint - y));
				}
				//  If we've gone outside the map area, scroll away from the edge by some small measure.
				ScrollEdgeAwayFromCoordinate(currPointD);
			}
		}

		private bool ZoomBox_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			bool zoomBoxDone = false;
			if (e.ChangedButton == MouseButton.Left)
			{

				// The same 10-unit threshold decides whether the box zooms. A smaller drag returns
				// false and only clears the preview.
				if (Math.Abs(currPointD.X - ZoomBoxPinPoint.X) > 10 && Math.Abs(currPointD.Y - ZoomBoxPinPoint.Y) > 10)
				{
					double x = Math.Min(currPointD.X, ZoomBoxPinPoint.X);
					double y = Math.Min(currPointD.Y, ZoomBoxPinPoint.Y);

					Rect viewCoordsD = new Rect(new Point(x, y), new Size(Math.Abs(currPointD.X - ZoomBoxPinPoint.X), Math.Abs(ZoomBoxPinPoint.Y - currPointD.Y)));
					// The box is widened or heightened to the control's height/width ratio around
					// its centre, so the whole box stays in view. Example: a control 800 x 400
					// gives ratio 0.5. A box 100 wide and 80 high has 0.8 > 0.5, so its width
					// becomes 160 and X moves by 50 - 80 = -30.
					double ratio = ActualHeight / ActualWidth;
					if (viewCoordsD.Height / viewCoordsD.Width > ratio)
					{
						// Height is bigger than width, so fix width with respect to height.
						double w = viewCoordsD.Width;
						viewCoordsD.Width = viewCoordsD.Height / ratio;
						viewCoordsD.X += w / 2 - viewCoordsD.Width / 2;
					}
					else
					{
						// Width is bigger than height, so fix height with respect to width.
						double h = viewCoordsD.Height;
						viewCoordsD.Height = viewCoordsD.Width * ratio;
						viewCoordsD.Y += h / 2 - viewCoordsD.Height / 2;
					}

					ViewCoordinatesReal = viewCoordsD;
					UpdateMapWindowCoords();
					zoomBoxDone = true;
				}
				// The preview is removed on every left release, whether or not a zoom happened.
				DeleteInspectionAreaLayer();
			}
			return zoomBoxDone;
		}

		private void InspectBox_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// Only a press with no pin set starts a box. (-1, -1) marks unset, so any point
				// with both coordinates negative also counts as unset.
				if (InspectBoxPinPoint.X < 0 && InspectBoxPinPoint.Y < 0)
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						// The snapped pin is stored, and the return skips the unsnapped
						// assignment.
						InspectBoxPinPoint = SnapPointToRaster(currPointD, _rasterToSnapTo);
						return;
					}
					InspectBoxPinPoint = currPointD;
				}
			}
			else
			{
				// Any other button cancels the box, clearing the preview, the selection and the
				// pin.
				DeleteInspectionAreaLayer();
				InspectBoxPinPoint = new Point(-1, -1);
				DeleteSelectionLayer();
			}
		}

		private void InspectBox_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					// The moving corner snaps too, so the preview follows raster cells.
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
				}
				// The preview needs both sides above 2 map units.
				if (Math.Abs(currPointD.X - InspectBoxPinPoint.X) > 2 && Math.Abs(currPointD.Y - InspectBoxPinPoint.Y) > 2)
				{
					double x = Math.Min(currPointD.X, InspectBoxPinPoint.X);
					double y = Math.Min(currPointD.Y, InspectBoxPinPoint.Y);
					double rightPoint = x + Math.Abs(currPointD.X - InspectBoxPinPoint.X);
					double bottomPoint = y + Math.Abs(InspectBoxPinPoint.Y - currPointD.Y);

					List<Point> inspectionArea = new List<Point>
					{
						new Point(x, y),
						new Point(rightPoint, y),
						new Point(rightPoint, bottomPoint),
						new Point(x, bottomPoint)
					};

					SetInspectionArea(inspectionArea);
				}
				//  If we've gone outside the map area, scroll away from the edge by some small measure.
				ScrollEdgeAwayFromCoordinate(currPointD);
			}
		}

		private void InspectBox_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				if (Math.Abs(currPointD.X - InspectBoxPinPoint.X) > 2 && Math.Abs(currPointD.Y - InspectBoxPinPoint.Y) > 2)
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					}
					// After snapping, the two corners can coincide on an axis; a box of zero width
					// or height raises nothing.
					if (currPointD.X != InspectBoxPinPoint.X && currPointD.Y != InspectBoxPinPoint.Y)
					{
						if (OnInspectEvent != null)
						{
							OnInspectEventArgs onInspectEventArgs = new OnInspectEventArgs();
							onInspectEventArgs.location_Pixel = new Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
							onInspectEventArgs.location_Real = currPointD;
							onInspectEventArgs.InspectionType = "InspectBox";
							// The rectangle's location is the minimum X with the maximum Y of the
							// two corners, and its size is the absolute differences.
							onInspectEventArgs.Rectangle_Real = new Rect(new Point(Math.Min(InspectBoxPinPoint.X, currPointD.X), Math.Max(InspectBoxPinPoint.Y, currPointD.Y)), new Size(Math.Abs(currPointD.X - InspectBoxPinPoint.X), Math.Abs(InspectBoxPinPoint.Y - currPointD.Y)));
							// With Ctrl held, the receiver is told to keep earlier selections;
							// otherwise the flag keeps the value OnInspectEventArgs starts with.
							if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
								(Keyboard.IsKeyDown(Key.RightCtrl)))
							{
								onInspectEventArgs.ClearPreviousSelections = false;
							}
							OnInspectEvent(this, onInspectEventArgs);
						}

						Rect inspectArea;
						if (RectangleAreaSelectedEvent != null)
						{
							// Rect built from two corners normalises them, so drag direction does
							// not matter. The current modifier keys are passed along.
							inspectArea = new Rect(InspectBoxPinPoint, currPointD);
							RectangleAreaSelectedEvent(this, new OnRectangleAreaSelectedEventArgs { Rectangle = inspectArea, ModifierKeysKeyDown = Keyboard.Modifiers });
						}
					}
				}
				DeleteInspectionAreaLayer();
				// The pin reset and preview removal happen on every left release, which ends the
				// gesture even when nothing was raised.
				InspectBoxPinPoint = new Point(-1, -1);
				RefreshView();
			}
		}

		private void InspectCircle_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// A centre is set only when none is active. The empty boundary list marks a circle
				// in progress for MouseMove.
				if (_areaCircleCenter.X < 0 && _areaCircleCenter.Y < 0)
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						_areaCircleCenter = SnapPointToRaster(currPointD, _rasterToSnapTo);
					}
					else
					{
						_areaCircleCenter = currPointD;
					}
					_areaCircleBoundary = new List<Point>();
				}
			}
			else
			{
				// Any other button cancels the circle and clears the preview and the selection.
				DeleteInspectionAreaLayer();
				DeleteSelectionLayer();
				_areaCircleCenter = new Point(-1, -1);
				_areaCircleBoundary = null;
			}
			// A left press also starts _areaFreehandBoundary with the point, snapped when snapping
			// is on; this is the list the freehand tool uses.
			if (e.ChangedButton == MouseButton.Left)
			{
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
				}
				_areaFreehandBoundary = new List<Point>
				{
					currPointD
				};
			}
		}

		private void InspectCircle_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (_areaCircleBoundary != null && e.LeftButton == MouseButtonState.Pressed)
			{
				// The radius must exceed pixelSize, which is 2 map units or the snap raster's
				// pixel size. Squared distances are compared, so no square root is taken.
				double pixelSize = 2;
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					pixelSize = GetLayerRaster(_rasterToSnapTo).PixelSize;
				}
				if ((Math.Pow(currPointD.X - _areaCircleCenter.X, 2) + Math.Pow(currPointD.Y - _areaCircleCenter.Y, 2)) > (pixelSize * pixelSize))
				{
					double radiusD = CommonLib.HelperCode.UnitConversions.Distance(currPointD, _areaCircleCenter);
					List<Point> points = new List<Point>();
					// The circle is approximated by 36 points, one every 10 degrees around the
					// centre at the current radius.
					for (int i = 0; i < 360; i = i + 10)
					{
						Point point = CommonLib.HelperCode.UnitConversions.GetEndPoint(_areaCircleCenter, i, radiusD);
						if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
						{
							point = SnapPointToRaster(point, _rasterToSnapTo);
						}
						// The first point is always kept. Later points are skipped when already in
						// the list, as happens when snapping puts neighbours in the same cell.
						// With snapping, the gap from the previous point is filled with a snapped
						// path instead of a single step.
						if (i == 0)
						{
							points.Add(point);
						}
						else if (!points.Contains(point))
						{
							if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
							{
								List<Point> path = SnapPathBetweenPoints(points[points.Count - 1], point, _rasterToSnapTo);
								points.AddRange(path);
							}
							else
							{
								points.Add(point);
							}
						}
						// At the last angle, 350, a snapped path back to the first point closes
						// the ring.
						if (i == 350)
						{
							if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
							{
								List<Point> path = SnapPathBetweenPoints(points[points.Count - 1], points[0], _rasterToSnapTo);
								points.AddRange(path);
							}
						}
					}

					// Drops the last point added: the 350-degree point without snapping, or the
					// end of the closing path with snapping.
					points.RemoveAt(points.Count - 1);

					_areaCircleBoundary = points;

					// The boundary is kept for MouseUp, which sends it as the selected polygon.
					SetInspectionArea(_areaCircleBoundary);

					//  If we've gone outside the map area, scroll away from the edge by some small measure.
					ScrollEdgeAwayFromCoordinate(currPointD);

					RefreshView();
				}
			}
		}

		private void InspectCircle_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				// The release must be more than 0.5 map units from the centre on both axes;
				// otherwise nothing is raised.
				if (Math.Abs(currPointD.X - _areaCircleCenter.X) > 0.5 &&
					(Math.Abs(currPointD.Y - _areaCircleCenter.Y) > 0.5))
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					}
					if (PolygonAreaSelectedEvent != null)
					{
						Console.WriteLine("mapper PolygonAreaSelectedEvent");
						if (PolygonAreaSelectedEvent != null)
						{
							// Sends _areaCircleBoundary as MouseMove last built it; the release
							// point is not added.
							PolygonAreaSelectedEvent(this, new OnPolygonAreaSelectedEventArgs { Boundary = _areaCircleBoundary, ModifierKeysKeyDown = Keyboard.Modifiers });
						}
					}
				}
				else
				{
					Console.WriteLine("Circle too small");
				}
				DeleteInspectionAreaLayer();
				// Only the centre is reset; the boundary list stays until the next press replaces
				// or clears it.
				_areaCircleCenter = new Point(-1, -1);
				RefreshView();
			}
		}

		private void InspectHeading_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			// The pin is set once per gesture, and the zInspectHeading drawing layer is created to
			// hold the line.
			if (InspectHeadingPinPoint.X < 0 && InspectHeadingPinPoint.Y < 0)
			{
				InspectHeadingPinPoint = currPointD;

				AddDrawingLayer("zInspectHeading");
			}
		}

		private void InspectHeading_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// The blue dashed line appears once the pointer is more than 2 map units from the
				// pin, a squared distance above 4.
				if ((Math.Pow(currPointD.X - InspectHeadingPinPoint.X, 2) + Math.Pow(currPointD.Y - InspectHeadingPinPoint.Y, 2)) > 4)
				{
					int tickThickness = 1;

					ShapeLine newLine = new ShapeLine(
						InspectHeadingPinPoint,
						currPointD,
						Colors.Blue,
						tickThickness,
						DashStyles.Dash,
						PenLineCap.Triangle, "InspectHeading");

					SetLine("zInspectHeading", newLine);
					RefreshView();
				}
				//  If we've gone outside the map area, scroll away from the edge by some small measure.
				ScrollEdgeAwayFromCoordinate(currPointD);
			}
		}

		private void InspectHeading_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left && (Math.Pow(currPointD.X - InspectHeadingPinPoint.X, 2) + Math.Pow(currPointD.Y - InspectHeadingPinPoint.Y, 2)) > 4)
			{
				// A purely horizontal or vertical drag fails this test and raises no heading.
				if (currPointD.X != InspectHeadingPinPoint.X && currPointD.Y != InspectHeadingPinPoint.Y)
				{
					int tickThickness = 1;

					ShapeLine newLine = new ShapeLine(
						InspectHeadingPinPoint,
						currPointD,
						Colors.Red,
						tickThickness,
						DashStyles.Dash,
						PenLineCap.Triangle, "InspectHeading");

					SetLine("zInspectHeading", newLine);
					RefreshView();

					OnInspectEventArgs onInspectEventArgs = new OnInspectEventArgs();
					// Heading is the compass bearing from the pin to the release point.
					onInspectEventArgs.Heading = Points2Bearing(InspectHeadingPinPoint.X, InspectHeadingPinPoint.Y, currPointD.X, currPointD.Y);
					onInspectEventArgs.InspectionType = "InspectHeading";
					if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
						(Keyboard.IsKeyDown(Key.RightCtrl)))
					{
						onInspectEventArgs.ClearPreviousSelections = false;
					}
					if (OnInspectEvent != null)
					{
						OnInspectEvent(this, onInspectEventArgs);
					}
				}
			}

			// The layer and the pin are cleared on every release of any button, whether or not a
			// heading was raised.
			DeleteDrawingLayer("zInspectHeading");
			InspectHeadingPinPoint = new Point(-1, -1);
			RefreshView();
		}

		/// <summary>
		/// Bearing in degrees clockwise from the +Y axis, taken as north, in the range [0, 360).
		/// Example: (0, 0) to (1, 1) has slope 1 and atan 45, so the bearing is 90 - 45 = 45. (0,
		/// 0) to (-1, 1) has slope -1, so it is 270 + 45 = 315. Equal X gives 0 upward and 180
		/// downward, and coincident points give 0.
		/// </summary>
		private double Points2Bearing(double startX, double startY, double endX, double endY)
		{
			double bearing;

			//  Figure out which quadrant the end point lies in relative to the start point.
			if (endX > startX)
			{
				double v1 = (endY - startY) / (endX - startX);
				bearing = 90 - Rad2Deg(Math.Atan(v1));
			}
			else if (endX < startX)
			{
				double v1 = (endY - startY) / (endX - startX);
				bearing = 270 - Rad2Deg(Math.Atan(v1));
			}
			else if (endY > startY)
			{
				bearing = 0;
			}
			else if (endY < startY)
			{
				bearing = 180;
			}
			else
			{
				bearing = 0;
			}

			return bearing;
		}

		private double Rad2Deg(double radians)
		{
			return radians * (180 / Math.PI);
		}

		private void InspectArea_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				// The left press that follows a finished polygon is ignored once, so it does not
				// open a new boundary.
				if (_areaSelectionJustMadeSoDontStartAnotherOnDoubleClick)
				{
					_areaSelectionJustMadeSoDontStartAnotherOnDoubleClick = false;
					return;
				}
				double pixelSize = 2;
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					pixelSize = GetLayerRaster(_rasterToSnapTo).PixelSize;
				}
				// The first press starts the boundary. Later presses add a vertex only when
				// farther than pixelSize from the last one; pixelSize is 2 map units or the snap
				// raster's pixel size.
				if (_areaBoundary == null || _areaBoundary.Count == 0)
				{
					_areaBoundary = new List<Point>();
					_areaBoundary.Add(currPointD);
				}
				else if ((Math.Pow(currPointD.X - _areaBoundary[_areaBoundary.Count - 1].X, 2) + Math.Pow(currPointD.Y - _areaBoundary[_areaBoundary.Count - 1].Y, 2)) > (pixelSize * pixelSize))
				{
					if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
					{
						// With snapping, the snapped path to the new point is kept in
						// _areaBoundary. The closing path back to the first vertex goes only on a
						// copy for the preview, so the stored boundary stays open.
						List<Point> path = SnapPathBetweenPoints(_areaBoundary[_areaBoundary.Count - 1], currPointD, _rasterToSnapTo);
						_areaBoundary.AddRange(path);
						List<Point> pointsToUse = new List<Point>(_areaBoundary);
						path = SnapPathBetweenPoints(currPointD, pointsToUse[0], _rasterToSnapTo);
						pointsToUse.AddRange(path);
						SetInspectionArea(pointsToUse);
					}
					else
					{
						_areaBoundary.Add(currPointD);
						SetInspectionArea(_areaBoundary);
					}
				}
			}
			else
			{
				// Any other button cancels the polygon.
				DeleteInspectionAreaLayer();
				DeleteSelectionLayer();
				_areaBoundary = null;
			}
		}

		private void InspectArea_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (_areaBoundary != null && _areaBoundary.Count > 0)
			{
				// The preview works on a copy, adding the pointer as a tentative vertex, plus the
				// closing path when snapping. Moves therefore never change _areaBoundary.
				List<Point> areaBoundary = new List<Point>(_areaBoundary);
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
					List<Point> path = SnapPathBetweenPoints(areaBoundary[areaBoundary.Count - 1], currPointD, _rasterToSnapTo);
					areaBoundary.AddRange(path);
					path = SnapPathBetweenPoints(currPointD, areaBoundary[0], _rasterToSnapTo);
					areaBoundary.AddRange(path);
				}
				else
				{
					areaBoundary.Add(currPointD);
				}

				SetInspectionArea(areaBoundary);
				//  If we've gone outside the map area, scroll away from the edge by some small measure.
				ScrollEdgeAwayFromCoordinate(currPointD);
			}
		}

		/// <summary>
		/// Vertices are added in InspectArea_MouseDown and the polygon ends in
		/// InspectArea_DoubleClick, so release does nothing.
		/// </summary>
		private void InspectArea_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
		}

		private void InspectArea_DoubleClick(Point currPointD, Point currPoint, MouseButtonEventArgs e, bool inside)
		{
			if (_areaBoundary != null)
			{
				// Three or more vertices with the left button down finish the polygon. Anything
				// else only clears it, since the boundary is dropped at the end either way.
				if (_areaBoundary.Count > 2)
				{
					if (e.LeftButton == MouseButtonState.Pressed)
					{
						if (OnInspectEvent != null)
						{
							OnInspectEventArgs onInspectEventArgs = new OnInspectEventArgs();
							onInspectEventArgs.location_Pixel = new Point(e.GetPosition(gridView).X, e.GetPosition(gridView).Y);
							onInspectEventArgs.location_Real = currPointD;
							onInspectEventArgs.InspectionType = "InspectArea";
							// The polygon is sent as a ShapePolyLine made from an array copy,
							// taken before any closing path is added. inside is passed on as
							// InspectInside.
							onInspectEventArgs.Polygon = new ShapePolyLine(_areaBoundary.ToArray(), Colors.Black, 1, DashStyles.Dash, PenLineCap.Flat, "shapePolyLine");
							onInspectEventArgs.InspectInside = inside;
							if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
								(Keyboard.IsKeyDown(Key.RightCtrl)))
							{
								onInspectEventArgs.ClearPreviousSelections = false;
							}
							OnInspectEvent(this, onInspectEventArgs);
						}

						// This flag makes InspectArea_MouseDown ignore the next left press.
						_areaSelectionJustMadeSoDontStartAnotherOnDoubleClick = true;
						if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
						{
							// With snapping, a snapped path back to the first vertex closes the
							// boundary before PolygonAreaSelectedEvent receives it.
							List<Point> path = SnapPathBetweenPoints(_areaBoundary[_areaBoundary.Count - 1], _areaBoundary[0], _rasterToSnapTo);
							_areaBoundary.AddRange(path);
						}
						if (PolygonAreaSelectedEvent != null)
						{
							PolygonAreaSelectedEvent(this, new OnPolygonAreaSelectedEventArgs { Boundary = _areaBoundary, ModifierKeysKeyDown = Keyboard.Modifiers });
						}
						RefreshView();
					}
				}
				DeleteInspectionAreaLayer();
				_areaBoundary = null;
			}
		}

		private void InspectAreaFreehand_MouseDown(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			// A left press starts a new freehand list with the point, snapped when snapping is on;
			// any other button cancels the current one.
			if (e.ChangedButton == MouseButton.Left)
			{
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
				}
				_areaFreehandBoundary = new List<Point>
				{
					currPointD
				};
			}
			else
			{

				DeleteInspectionAreaLayer();
				DeleteSelectionLayer();
				_areaFreehandBoundary = null;
			}
		}

		private void InspectAreaFreehand_MouseMove(Point currPointD, Point currPoint, MouseEventArgs e)
		{
			if (_areaFreehandBoundary != null)
			{
				if (_areaFreehandBoundary.Count > 0)
				{
					if (e.LeftButton == MouseButtonState.Pressed)
					{
						double pixelSize = 2;
						if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
						{
							currPointD = SnapPointToRaster(currPointD, _rasterToSnapTo);
							pixelSize = GetLayerRaster(_rasterToSnapTo).PixelSize;
						}
						// A point is taken only when farther than pixelSize from the last stored
						// point, which thins the stream of moves.
						if ((Math.Pow(currPointD.X - _areaFreehandBoundary[_areaFreehandBoundary.Count - 1].X, 2) + Math.Pow(currPointD.Y - _areaFreehandBoundary[_areaFreehandBoundary.Count - 1].Y, 2)) > (pixelSize * pixelSize))
						{
							// Add this point, draw it, and proceed.
							List<Point> areaBoundary = new List<Point>(_areaFreehandBoundary);

							if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
							{
								// With snapping, the snapped path goes both into the stored list
								// and into the preview copy. Only the copy also gets the closing
								// path back to the start.
								List<Point> path = SnapPathBetweenPoints(areaBoundary[areaBoundary.Count - 1], currPointD, _rasterToSnapTo);
								areaBoundary.AddRange(path);
								_areaFreehandBoundary.AddRange(path);
								path = SnapPathBetweenPoints(currPointD, areaBoundary[0], _rasterToSnapTo);
								areaBoundary.AddRange(path);
								SetInspectionArea(areaBoundary);
							}
							else
							{
								_areaFreehandBoundary.Add(currPointD);
								SetInspectionArea(_areaFreehandBoundary);
							}
							//  If we've gone outside the map area, scroll away from the edge by some small measure.
							ScrollEdgeAwayFromCoordinate(currPointD);

							RefreshView();
						}
					}
				}
			}
		}

		private void InspectAreaFreehand_MouseUp(Point currPointD, Point currPoint, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left && this._areaFreehandBoundary != null)
			{
				// With snapping, a snapped path closes the ring, and the ring is sent as it is,
				// with no minimum point count.
				if (_rasterToSnapTo.Length > 0 && RasterLayerExists(_rasterToSnapTo))
				{
					List<Point> path = SnapPathBetweenPoints(_areaFreehandBoundary[_areaFreehandBoundary.Count - 1], _areaFreehandBoundary[0], _rasterToSnapTo);
					_areaFreehandBoundary.AddRange(path);
					if (PolygonAreaSelectedEvent != null)
					{
						PolygonAreaSelectedEvent(this, new OnPolygonAreaSelectedEventArgs { Boundary = _areaFreehandBoundary, ModifierKeysKeyDown = Keyboard.Modifiers });
					}
				}
				else
				{
					// pare down points to only those that are really needed
					List<Point> pointsToUse = LineSimplifier.RemoveColinearPointsFromRing(_areaFreehandBoundary);

					// Then apply Douglas Peucker
					pointsToUse = LineSimplifier.DouglasPeuckerReduction(pointsToUse, tolerance: 1);

					// Without snapping, the event is raised only when at least three points
					// survive simplification.
					if (pointsToUse.Count >= 3 && PolygonAreaSelectedEvent != null)
					{
						PolygonAreaSelectedEvent(this, new OnPolygonAreaSelectedEventArgs { Boundary = pointsToUse, ModifierKeysKeyDown = Keyboard.Modifiers });
					}
				}
			}
			// The preview and the list are cleared on any release, left or not.
			DeleteInspectionAreaLayer();
			_areaFreehandBoundary = null;
		}
		#endregion
	}
}
