/*
 * Makes a thin horizontal divider that the user drags up and down inside a parent Grid, with its
 * position held in the top margin. Mouse down saves the current Center and the pointer position,
 * then captures the mouse. Each mouse move sets Center to the saved center plus the pointer's
 * vertical travel and raises WaggleLineChangedEvent. Mouse up ends the drag and releases capture,
 * and hovering thickens the dashed line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ControlQuickCompare
{
    /// <summary>
    /// Define the pane between two images when doing a compare.
    /// </summary>
    public class HorizontalWaggleLine : Canvas
    {
        /// <summary>
        /// The dashed line drawn inside the canvas; SizeChanged keeps it at mid-height and spanning
        /// the full width.
        /// </summary>
        private Line _waggleLine = new Line();

        /// <summary>
        /// Vertical position of the strip's middle in the parent, in pixels, changed only through
        /// Center so the margin moves with it.
        /// </summary>
        private double _center;

        /// <summary>
        /// Center saved at mouse down, so each move adds the total pointer travel to it rather than
        /// summing small steps.
        /// </summary>
        private double _preDragCenter;

        // Original mouse location in the grid when a drag starts.
        private Point anchorPoint;

        /// <summary>
        /// True from mouse down to mouse up; MouseMove does nothing otherwise.
        /// </summary>
        private bool dragging;

        /// <summary>
        /// Number shown as the tooltip and passed with WaggleLineChangedEvent.
        /// </summary>
        private double _value;

        /// <summary>
        /// Handler called while the waggle line is moved.
        /// </summary>
        /// <param name="value">Value of the line.</param>
        public delegate void WaggleLineChangedHandler(object sender, double value);

        /// <summary>
        /// Event raised while the waggle line is dragged.
        /// </summary>
        public event WaggleLineChangedHandler WaggleLineChangedEvent;

        public HorizontalWaggleLine(double value)
        {
            Value = value;
            // An alpha of 1 is nearly invisible but not empty, so the whole 3-pixel strip takes
            // mouse hits, not only the 1-pixel line.
            Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            Height = 3;
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            SizeChanged += WaggleLine_SizeChanged;
            MouseEnter += WaggleLine_MouseEnter;
            MouseLeave += WaggleLine_MouseLeave;
            MouseDown += WaggleLine_MouseDown;
            MouseUp += WaggleLine_MouseUp;
            MouseMove += WaggleLine_MouseMove;
            Cursor = Cursors.SizeNS;
            WaggleLine.Stroke = new SolidColorBrush(Colors.Brown);
            WaggleLine.StrokeThickness = 1;
            WaggleLine.StrokeDashArray = new DoubleCollection {2, 2};
            Children.Add(WaggleLine);
        }

        private void WaggleLine_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                Console.WriteLine();
                // Example: grabbed at center 100 with the pointer at Y 102, then moved to Y 130,
                // gives Center 128.
                Center = PreDragCenter + e.GetPosition(this.Parent as Grid).Y - anchorPoint.Y;
                if (WaggleLineChangedEvent != null)
                    WaggleLineChangedEvent(this, Value);
            }
        }

        private void WaggleLine_MouseUp(object sender, MouseButtonEventArgs e)
        {
            dragging = false;
            // Ends the capture taken in WaggleLine_MouseDown so other elements get the mouse
            // again.
            ReleaseMouseCapture();
        }

        private void WaggleLine_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dragging = true;
            // Retrieves the x and y coordinates of the mouse pointer.
            PreDragCenter = Center;
            // Taken in Grid coordinates, which stay fixed while this canvas moves during the drag.
            anchorPoint = e.GetPosition(Parent as Grid);
            // This method causes the element from which it is called to capture the mouse, 
            // regardless of the position of the mouse pointer, until mouse capture is released. 
            CaptureMouse();
        }

        private void WaggleLine_MouseLeave(object sender, MouseEventArgs e)
        {
            WaggleLine.StrokeThickness = 1;
        }

        private void WaggleLine_MouseEnter(object sender, MouseEventArgs e)
        {
            WaggleLine.StrokeThickness = 3;
        }

        private void WaggleLine_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With Height 3 the line sits at Y 1.5, the middle of the strip.
            WaggleLine.Y1 = WaggleLine.Y2 = Height / 2;
            WaggleLine.X1 = 0;
            WaggleLine.X2 = ActualWidth;
        }

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // F2 gives two decimals, for example 0.5 shows as "0.50".
                ToolTip = Value.ToString("F2");
            }
        }

        public Line WaggleLine
        {
            get { return _waggleLine; }
            set
            {
                if (!ReferenceEquals(value, _waggleLine))
                    _waggleLine = value;
            }
        }

        public double PreDragCenter
        {
            get { return _preDragCenter; }
            set
            {
                if (value != _preDragCenter)
                    _preDragCenter = value;
            }
        }

        public double Center
        {
            get { return _center; }
            set
            {
                if (value != _center)
                {
                    if (Parent != null)
                    {
                        // Reads the parent as a Grid; values outside 0 to just under its height
                        // are ignored and the line stays put.
                        if (value >= 0 && value < (Parent as Grid).ActualHeight)
                        {
                            _center = value;
                            // Top margin is center minus half the height, so center 50 gives a top
                            // margin of 48.5.
                            Margin = new Thickness(Margin.Left, _center - Height / 2, Margin.Right, Margin.Bottom);
                        }
                    }
                    else
                    {
                        // With no parent there is no height limit, so only negative values are
                        // rejected.
                        if (value >= 0)
                        {
                            _center = value;
                            Margin = new Thickness(Margin.Left, _center - Height / 2, Margin.Right, Margin.Bottom);
                        }
                    }
                }
                Console.WriteLine("center = " + Center);
            }
        }
    }
}
