/*
 * Shows a polyline through a list of points as a green path inside a Grid, with one draggable
 * handle per point labelled by the point's Z value. Setting PointList rebuilds or reuses the
 * handles. Dragging a handle rewrites that point's Y, redraws the path and forwards the handle's
 * events. Dragging the grid itself shifts every point's Y by the mouse movement since the previous
 * move, redraws, and reports that step. Handles find their point through their Tag, which
 * UpdateHandles sets to the point's index; the path is child 0 and the handles follow in point
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CommonLib.HelperCode;
using System.Windows.Media.TextFormatting;
using System.Windows.Input;
using ControlQuickCompare.HelperCode;

namespace ControlQuickCompare
{
    /// <summary>
    /// This class presents a segmented wagglable horizontal line
    /// </summary>
    public class SegmentedHorizontalWaggleLine : Grid
    {
        #region PUBLIC_VARIABLES


        #endregion PUBLIC_VARIABLES

        #region PUBLIC_EVENTS

        public delegate void VerticalWaggleHandleChangedHandler(object sender, Tuple<int,double> indexAndValue);
        public event VerticalWaggleHandleChangedHandler VerticalWaggleHandleChangedEvent;
        public event VerticalWaggleHandleChangedHandler VerticalWaggleHandleMouseUpEvent;

        /// <summary>
        /// The value passed is the vertical step of one mouse move, not a total offset since the
        /// press.
        /// </summary>
        public delegate void WaggleLineChangedHandler(object sender, double value);
        public event WaggleLineChangedHandler WaggleLineChangedEvent;

        #endregion PUBLIC_EVENTS

        #region PRIVATE_VARIABLES

        private Path _segmentedPath = new Path();
        /// <summary>
        /// DrawSegmentedLine refills this single geometry in place, and the path keeps referring to
        /// it, so no new Data needs to be assigned.
        /// </summary>
        private StreamGeometry _geometry = new StreamGeometry();
        private Point anchorPoint = new Point();
        private bool dragging = false;
        private XYZPointList _pointList;
        #endregion PRIVATE_VARIABLES

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xyzPointList"></param>
        public SegmentedHorizontalWaggleLine(XYZPointList xyzPointList)
        {
            _segmentedPath.Stroke = new SolidColorBrush(Colors.Green);
            _segmentedPath.StrokeThickness = 1;
            _segmentedPath.Data = _geometry;
            this.Children.Add(_segmentedPath);
            
            // A new list with new point objects is built, so later edits by this control do not
            // change the caller's points.
            XYZPointList pointList = new XYZPointList();
            foreach (XYZPoint<double> point in xyzPointList.Points)
            {
                pointList.AddPoint(new XYZPoint<double>(point.X, point.Y, point.Z));
            }
            
            // The setter creates the handles but does not fill the geometry; the path stays empty
            // until DrawSegmentedLine is called.
            PointList = pointList;

            this.MouseEnter += new MouseEventHandler(WaggleLine_MouseEnter);
            this.MouseLeave += new MouseEventHandler(WaggleLine_MouseLeave);
            this.MouseDown += new MouseButtonEventHandler(WaggleLine_MouseDown);
            this.MouseUp += new MouseButtonEventHandler(WaggleLine_MouseUp);
            this.MouseMove += new MouseEventHandler(WaggleLine_MouseMove);
        }
        #endregion CONSTRUCTOR

        private void WaggleLine_MouseMove(object sender, MouseEventArgs e)
        {
            Console.WriteLine("WaggleLine_MouseMove");
            if (dragging)
            {
                Console.WriteLine("dragging");
                // Each move is measured from the previous move, not from the press; for example,
                // an anchor at 100 and the mouse at 104 give a deltaY of 4, and the anchor becomes
                // 104.
                double deltaY = e.GetPosition((Grid)this.Parent).Y - anchorPoint.Y;
                anchorPoint.Y = e.GetPosition((Grid)this.Parent).Y;
                this.DrawSegmentedLine();
                if (deltaY != 0)
                {
                    // Every point's Y moves by the same deltaY while X and Z are kept, so the
                    // line's shape is kept as it shifts.
                    for (int index = 0; index < this._pointList.Points.Count; index++)
                    {
                        _pointList.ReplaceAtIndex(index, new XYZPoint<double>(_pointList.Points[index].X, _pointList.Points[index].Y + deltaY, _pointList.Points[index].Z));
                    }
                }
                this.DrawSegmentedLine();
                // Only the point list and path change here; the event is raised even when deltaY
                // is 0.
                if (this.WaggleLineChangedEvent != null)
                {
                    this.WaggleLineChangedEvent(this, deltaY);
                }
            }
        }
        private void WaggleLine_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("WaggleLine_MouseUp");
            dragging = false;
            this.ReleaseMouseCapture();
        }
        private void WaggleLine_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("WaggleLine_MouseDown");
            dragging = true;
            anchorPoint = e.GetPosition((Grid)this.Parent);
            // SubTree capture keeps move and up events coming to this grid while the pointer
            // crosses its children or leaves the grid.
            Mouse.Capture(this, CaptureMode.SubTree);
        }
        private void WaggleLine_MouseLeave(object sender, MouseEventArgs e)
        {
            Console.WriteLine("WaggleLine_MouseLeave");
            this.Cursor = Cursors.Arrow;
            this._segmentedPath.StrokeThickness = 1;
            // This dims every handle button to 0.2 opacity on leave, and entry sets them back to
            // 1.
            this.SetHandlesOpacity(0.2);
        }
        private void WaggleLine_MouseEnter(object sender, MouseEventArgs e)
        {
            Console.WriteLine("WaggleLine_MouseEnter");
            this.Cursor = Cursors.SizeNS;
            this._segmentedPath.StrokeThickness = 3;
            this.SetHandlesOpacity(1);
            this._segmentedPath.ToolTip = "Drag to move the target yield curve";
        }

        private void waggleHandle_VerticalWaggleHandleMouseUpEvent(object sender, Tuple<int,double> indexAndValue)
        {
            if (this.VerticalWaggleHandleMouseUpEvent != null)
            {
                this.VerticalWaggleHandleMouseUpEvent.Invoke(sender, indexAndValue);
            }
        }
        private void waggleHandle_VerticalWaggleHandleChangedEvent(object sender, Tuple<int,double> indexAndValue)
        {
            // The point list is updated and redrawn before the event is forwarded, so subscribers
            // see the new Y. The index comes from the handle's Tag, and X and Z are kept.
            this._pointList.ReplaceAtIndex(indexAndValue.Item1, new CommonLib.HelperCode.XYZPoint<double>(this._pointList.Points[indexAndValue.Item1].X, indexAndValue.Item2, this._pointList.Points[indexAndValue.Item1].Z));
            this.DrawSegmentedLine();
            if (this.VerticalWaggleHandleChangedEvent != null)
            {
                // The handle, not this grid, is passed on as the sender.
                this.VerticalWaggleHandleChangedEvent.Invoke(sender, indexAndValue);
            }
        }



        #region PUBLIC_PROPERTIES

        public XYZPointList PointList 
        {
            get
            {
                return this._pointList;
            }
            set
            {
                this._pointList = value;
                this.UpdateHandles();
            }
        }
        #region PUBLIC_METHODS
        public void DrawSegmentedLine()
        {
            // recreate the geometry from the point list
            using (StreamGeometryContext ctx = _geometry.Open())
            {
                // DrawSegmentedLine needs at least one point. The figure starts at the first
                // point, with no fill and left open, and Open() discards the earlier contents.
                ctx.BeginFigure(new Point(this.PointList.Points[0].X, this.PointList.Points[0].Y), false, false);
                // The list includes the first point again, giving a zero-length first segment
                // before the rest of the polyline.
                ctx.PolyLineTo(PointList.Points.Select(x => new Point(x.X, x.Y)).ToList(), true, true);
            }
            this.InvalidateVisual();
        }
        public void UpdateHandles()
        {
            // A null list removes every handle and leaves only the path.
            if (this.PointList == null)
            {
                this.Children.Clear();
                this.Children.Add(this._segmentedPath);
                return;
            }
            var handles = GetHandles();

            int index = 0;
            foreach (var point in this.PointList.Points)
            {
                // Existing handles are reused by position; if the new list is shorter, the extra
                // handles remain in Children with their old Tags.
                if (handles.Count > index)
                {
                    handles[index].Tag = index;
                    // Z is formatted with two decimals, so 7.5 is shown as "7.50".
                    handles[index].HandleName = point.Z.ToString("F2");
                    handles[index].VerticalValue = point.Y;
                    handles[index].HorizontalValue = point.X;
                    handles[index].UpdateLayout();
                }
                else
                { 
                    // A new handle is added to Children before its values are set again, so its
                    // Parent is this Grid and its positioning setters can act.
                    SegmentedHorizontalWaggleLineHandle waggleHandle = new SegmentedHorizontalWaggleLineHandle(point.Z.ToString("F2"), point.X, point.Y) { Tag = index };
                    this.Children.Add(waggleHandle);
                    waggleHandle.VerticalWaggleHandleChangedEvent += waggleHandle_VerticalWaggleHandleChangedEvent; ;
                    waggleHandle.VerticalWaggleHandleMouseUpEvent += waggleHandle_VerticalWaggleHandleMouseUpEvent; ;
                    waggleHandle.UpdateLayout();
                    waggleHandle.VerticalValue = point.Y;
                    waggleHandle.HorizontalValue = point.X;
                    waggleHandle.UpdateLayout();
                }
                index++;
            }
        }

        /// <summary>
        /// Handles are returned in Children order, which matches point order as long as the
        /// children are not reordered.
        /// </summary>
        public List<SegmentedHorizontalWaggleLineHandle> GetHandles()
        {
            var handles = new List<SegmentedHorizontalWaggleLineHandle>();

            foreach (var element in this.Children)
            {
                if (element is SegmentedHorizontalWaggleLineHandle)
                {
                    handles.Add((SegmentedHorizontalWaggleLineHandle)element);
                }
            }

            return handles;
        }
        public void UpdatePointValues(Dictionary<int, double> values)
        {
            for (int i = 0; i < PointList.Points.Count; i++)
            {
                // Only Z is replaced. The values dictionary needs every index from 0 to Count - 1,
                // or a KeyNotFoundException is thrown; extra keys are ignored. Handle names and
                // the path are not refreshed here.
                PointList.ReplaceAtIndex(i, new XYZPoint<double>(PointList.Points[i].X, PointList.Points[i].Y, values[i]));
            }
        }

        public void UpdateHandleNames(Dictionary<int,string> names)
        {
            foreach (var element in this.Children)
            {
                if (element is SegmentedHorizontalWaggleLineHandle)
                {
                    // Unboxing needs the Tag to hold an int, which UpdateHandles sets.
                    int index = (int)((SegmentedHorizontalWaggleLineHandle)element).Tag;
                    //set the name if the names dictionary has this key
                    if (names.ContainsKey(index))
                    {
                        string name = names[index];
                        ((SegmentedHorizontalWaggleLineHandle)element).HandleName = name;
                    }
                }
            }
        }
        /// <summary>
        /// The value is clamped to the range 0 to 1 and applied to each handle; each handle clamps
        /// it again.
        /// </summary>
        public void SetHandlesOpacity(double opacity)
        {
            if (opacity > 1)
            {
                opacity = 1;
            }
            else if(opacity < 0)
            {
                opacity = 0;
            }
            
            foreach (var element in this.Children)
            {
                if (element is SegmentedHorizontalWaggleLineHandle)
                {
                    ((SegmentedHorizontalWaggleLineHandle)element).SetButtonOpacity(opacity);
                }
            }
        }
        #endregion PUBLIC_METHODS
        #endregion PUBLIC_PROPERTIES
    }
}
