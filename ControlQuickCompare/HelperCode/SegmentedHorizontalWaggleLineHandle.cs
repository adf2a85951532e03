/*
 * Draws one draggable marker for a point on a horizontal line: a small canvas holding a dashed
 * guide line and a button that carries the handle's name. Pressing the button stores the current
 * vertical centre and the mouse position in the parent grid's coordinates. Each move then sets the
 * vertical centre from the total mouse offset since the press and raises a change event, and
 * release raises a mouse-up event. Both events carry the handle's Tag as an index along with the
 * vertical centre. Placement works by changing this canvas's and the button's margins, so the
 * handle's parent must be a Grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CommonLib.HelperCode;
using System.Windows.Media.TextFormatting;
using System.Windows.Input;

namespace ControlQuickCompare.HelperCode
{
    /// <summary>
    /// This class represents a draggable handle on a segmented horizontal waggle line.
    /// Dragging the handle moves it vertically; a dashed guide line is shown while the mouse is over it.
    /// </summary>
    public class SegmentedHorizontalWaggleLineHandle : Canvas
    {
        #region PUBLIC_VARIABLES

        #endregion PUBLIC_VARIABLES

        #region PUBLIC_EVENTS

        /// <summary>
        /// The tuple's first item is the handle's Tag converted to int, which the owner sets to the
        /// point index, and the second item is the current vertical centre in parent-grid
        /// coordinates.
        /// </summary>
        public delegate void VerticalWaggleHandleChangedHandler(object sender, Tuple<int, double> indexAndValue);
        public event VerticalWaggleHandleChangedHandler VerticalWaggleHandleChangedEvent;
        public event VerticalWaggleHandleChangedHandler VerticalWaggleHandleMouseUpEvent;

        #endregion PUBLIC_EVENTS

        #region PRIVATE_VARIABLES

        private Line _waggleLine = new Line();
        private double _horizontalCenter;
        private double _verticalCenter;
        /// <summary>
        /// Vertical centre at the moment of the press; each move adds the total mouse offset to
        /// this value, so the offset is not added up step by step.
        /// </summary>
        private double _preDragVerticalCenter;
        /// <summary>
        /// Mouse position at the press, taken relative to the parent grid so that it matches the
        /// positions read during the move.
        /// </summary>
        private Point anchorPoint = new Point();
        private bool dragging = false;

        /// <summary>
        /// The mouse enter and leave handlers reapply these two values, so they override any
        /// opacity set earlier through SetButtonOpacity.
        /// </summary>
        public double DragButtonFocusOpacity = 1.0;
        public double DragButtonBlurOpacity = 0.2;
        private string _handleName = ".";
        private Button dragButton;
        
        #endregion PRIVATE_VARIABLES

        #region CONSTRUCTOR

        public SegmentedHorizontalWaggleLineHandle(string name, double horizontalValue, double verticalValue)
        {
            // Parent is still null inside the constructor, so these setters only store the values;
            // the handle moves once they are set again after it is added to a Grid.
            HorizontalValue = horizontalValue;
            VerticalValue = verticalValue;
            // dragButton is still null here, so the setter only stores the name, and the button
            // content is assigned below after the button exists.
            HandleName = name;
            // With a height of 3, the guide line drawn at Height / 2 sits 1.5 units down, and
            // VerticalCenter places the top margin 1.5 above the centre.
            this.Height = 3;

            this.VerticalAlignment = VerticalAlignment.Top;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.SizeChanged += new SizeChangedEventHandler(WaggleLine_SizeChanged);

            WaggleLine.Stroke = new SolidColorBrush(Colors.Brown);
            WaggleLine.StrokeThickness = 1;
            WaggleLine.StrokeDashArray = new DoubleCollection(new double[] { 2, 2 });
            WaggleLine.Visibility = Visibility.Collapsed;
            this.Children.Add(WaggleLine);

            dragButton = new Button();
            dragButton.Cursor = Cursors.SizeNS;
            dragButton.MouseEnter += new MouseEventHandler(WaggleLine_MouseEnter);
            dragButton.MouseLeave += new MouseEventHandler(WaggleLine_MouseLeave);
            // Handling the button's Preview events lets the drag start even when the button
            // handles the bubbling mouse events itself.
            dragButton.PreviewMouseDown += new MouseButtonEventHandler(WaggleLine_MouseDown);
            dragButton.PreviewMouseUp += new MouseButtonEventHandler(WaggleLine_MouseUp);
            dragButton.PreviewMouseMove += new MouseEventHandler(WaggleLine_MouseMove);
            dragButton.Content = name;
            dragButton.ToolTip = "Drag to change the target yield for this zone";
            dragButton.Padding = new Thickness(0);
            dragButton.Opacity = DragButtonBlurOpacity;
            this.Children.Add(dragButton);

        }

        /// <summary>
        /// Values are clamped to the range 0 to 1 before use, so 1.5 becomes 1 and -0.3 becomes 0.
        /// </summary>
        public void SetButtonOpacity(double opacity)
        {
            if (opacity > 1)
            {
                opacity = 1;
            }
            else if (opacity < 0)
            {
                opacity = 0;
            }
            dragButton.Opacity = opacity;
        }

        #endregion CONSTRUCTOR

        private void WaggleLine_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                // For example, with a pre-drag centre of 50, a press at Y 120 and the mouse now at
                // Y 135, the new centre is 50 + 135 - 120 = 65.
                this.VerticalCenter = this.PreDragVerticalCenter + (e.GetPosition((Grid)this.Parent).Y) - anchorPoint.Y;
                // The event fires on every move while dragging, even when the setter rejected the
                // value, so subscribers then receive the last accepted centre.
                if (VerticalWaggleHandleChangedEvent != null)
                {
                    VerticalWaggleHandleChangedEvent(this, new Tuple<int, double>(Convert.ToInt32(this.Tag), this.VerticalCenter));
                }
            }
        }
        private void WaggleLine_MouseUp(object sender, MouseButtonEventArgs e)
        {
            dragging = false;
            // Releasing the capture ends the drag, so that other elements receive the mouse again.
            this.ReleaseMouseCapture();

            if (VerticalWaggleHandleMouseUpEvent != null)
            {
                VerticalWaggleHandleMouseUpEvent(this, new Tuple<int, double>(Convert.ToInt32(this.Tag), this.VerticalCenter));
            }
        }
        private void WaggleLine_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dragging = true;
            this.PreDragVerticalCenter = this.VerticalCenter;
            anchorPoint = e.GetPosition((Grid)this.Parent);
            // Capture on this canvas with SubTree mode keeps move and up events coming to the
            // button while the pointer leaves it during the drag.
            Mouse.Capture(this, CaptureMode.SubTree);
        }
        private void WaggleLine_MouseLeave(object sender, MouseEventArgs e)
        {
            WaggleLine.Visibility = Visibility.Collapsed;
            dragButton.Opacity = DragButtonBlurOpacity;
        }
        private void WaggleLine_MouseEnter(object sender, MouseEventArgs e)
        {
            WaggleLine.Visibility = Visibility.Visible;
            dragButton.Opacity = DragButtonFocusOpacity;
            // The tooltip is rebuilt on each entry so that it shows the current HandleName, which
            // the owner may have changed since the last entry.
            dragButton.ToolTip = "Drag to change the target yield for this zone" + "\nCurrent yield = " + this.HandleName;
        }
        private void WaggleLine_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The guide line runs across the full width of the parent grid at the canvas's
            // vertical middle; the cast needs the parent to be a Grid.
            WaggleLine.Y1 = WaggleLine.Y2 = this.Height / 2;
            WaggleLine.X1 = 0;
            WaggleLine.X2 = ((Grid)this.Parent).ActualWidth;
        }
        #region PUBLIC_PROPERTIES

        public double HorizontalValue
        {
            get { return _horizontalValue; }
            set
            {
                _horizontalValue = value;
                // A null parent gives a null reference from the cast, but a parent that is not a
                // Grid throws InvalidCastException.
                Grid waggleLineCanvas = (Grid)this.Parent;
                if (waggleLineCanvas != null)
                {
                    HorizontalCenter = _horizontalValue;
                }
            }
        }
        private double _horizontalValue;

        public double VerticalValue
        {
            get { return _verticalValue; }
            set
            {
                _verticalValue = value;
                Grid waggleLineCanvas = (Grid)this.Parent;
                if (waggleLineCanvas != null)
                {
                    VerticalCenter = _verticalValue;
                }
            }
        }
        private double _verticalValue;

        public string HandleName
        {
            get { return _handleName; }
            set
            {
                _handleName = value;
                if (dragButton != null)
                {
                    dragButton.Content = value;
                    dragButton.UpdateLayout();
                }
            }
        }

        #endregion

        #region PRIVATE_PROPERTIES
        public Line WaggleLine
        {
            get
            {
                return this._waggleLine;
            }
            set
            {
                if (value != _waggleLine)
                {
                    _waggleLine = value;
                }
            }
        }

        public double PreDragVerticalCenter
        {
            get { return _preDragVerticalCenter; }
            set
            {
                if (value != _preDragVerticalCenter)
                {
                    _preDragVerticalCenter = value;
                }
            }
        }
        public double VerticalCenter
        {
            get
            {
                return _verticalCenter;
            }
            set
            {
                if (value != _verticalCenter)
                {

                    if (this.Parent != null)
                    {
                        // With a parent, only centres from 0 up to but not including the grid's
                        // ActualHeight are accepted; other values leave the handle where it is.
                        if (value >= 0 && value < ((Grid)this.Parent).ActualHeight)
                        {
                            _verticalCenter = value;
                            // The top margin puts the canvas's middle on the centre; for example,
                            // a centre of 40 gives a top margin of 38.5.
                            this.Margin = new Thickness(this.Margin.Left, _verticalCenter - this.Height / 2, this.Margin.Right, this.Margin.Bottom);
                        }
                    }
                    else
                    {
                        if (value >= 0)
                        {
                            _verticalCenter = value;
                            this.Margin = new Thickness(this.Margin.Left, _verticalCenter - this.Height / 2, this.Margin.Right, this.Margin.Bottom);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The horizontal position of this handle within its parent grid
        /// </summary>
        public double HorizontalCenter
        {
            get
            {
                return _horizontalCenter;
            }
            set
            {

                if (this.Parent != null)
                {
                    // The accepted range is 0 to ActualWidth, both ends included.
                    if (value >= 0 && value <= ((Grid)this.Parent).ActualWidth)
                    {
                        _horizontalCenter = value;
                        // The right margin ends the canvas at the centre x; for example, a grid
                        // width of 400 and a centre of 100 give a right margin of 300.
                        this.Margin = new Thickness(this.Margin.Left, this.Margin.Top, ((Grid)this.Parent).ActualWidth - _horizontalCenter, this.Margin.Bottom);
                        // The left margin equals the centre minus half the button's width, and the
                        // top margin lifts the button by half its height. Continuing the example
                        // with a 20-wide button: left is 400 - 300 - 10 = 90 and right is 300 - 10
                        // = 290.
                        this.dragButton.Margin = new Thickness(((Grid)this.Parent).ActualWidth - this.Margin.Right - this.dragButton.ActualWidth / 2, -1 * this.dragButton.ActualHeight / 2, this.Margin.Right - this.dragButton.ActualWidth / 2, this.dragButton.ActualHeight / 2);
                    }
                }
                else
                {
                    // Without a parent there is no width to test against, so only negative values
                    // are rejected.
                    if (value >= 0)
                    {
                        _horizontalCenter = value;
                        this.Margin = new Thickness(this.Margin.Right, this.Margin.Top, _horizontalCenter - this.ActualWidth / 2, this.Margin.Bottom);

                        this.dragButton.Margin = new Thickness(this.Margin.Right - this.dragButton.ActualWidth / 2, -1 * this.dragButton.ActualHeight / 2, _horizontalCenter - this.ActualWidth / 2 - this.dragButton.ActualWidth / 2, this.dragButton.ActualHeight / 2);
                    }
                }
            }
        }
        #endregion
    }
}
