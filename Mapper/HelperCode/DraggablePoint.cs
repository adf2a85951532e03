/*
 * Holds the display settings of a point marker that can be dragged: label text and whether to show
 * it, tooltip, a position, fill and border colours, border thickness, pixel size, font size, the
 * cursor used while dragging, a type value and an optional polygon shape. It has no behaviour of
 * its own. Each property reads or writes one backing field, and the defaults below apply until a
 * caller sets a value.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Mapper.HelperCode
{
    public class DraggablePoint
    {
        private string _pointName = string.Empty;
        private string _pointToolTip = string.Empty;
        private bool _displayName = false;
        /// <summary>
        /// Position kept as a plain Point; nothing here converts it, so callers decide its units.
        /// </summary>
        private Point _centerUtm = new Point();
        private Color _fillColor = Colors.White;
        private Color _borderColor = Colors.Black;
        private double _borderThickness = 2;
        /// <summary>
        /// Default marker size is 16 by 16 pixels with a 2-pixel border.
        /// </summary>
        private double _pixelWidth = 16;
        private double _pixelHeight = 16;
        private double _fontSize = 12;

        private Cursor _dragCursor = Cursors.Hand;

        /// <summary>
        /// Stays null until set; no shape is created here.
        /// </summary>
        private Polygon _customPointShape;

        /// <summary>
        /// Holds the enum's zero value when never set.
        /// </summary>
        private DraggablePointTypes _draggablePointType;


        public DraggablePoint()
        {
        }

        public string PointName
        {
            get { return _pointName; }
            set { _pointName = value; }
        }

        public string PointToolTip
        {
            get { return _pointToolTip; }
            set { _pointToolTip = value; }
        }

        public bool DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public Point CenterUtm
        {
            get { return _centerUtm; }
            set { _centerUtm = value; }
        }

        public Color FillColor
        {
            get { return _fillColor; }
            set { _fillColor = value; }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

        public double BorderThickness
        {
            get { return _borderThickness; }
            set { _borderThickness = value; }
        }
        public double PixelWidth
        {
            get { return _pixelWidth; }
            set { _pixelWidth = value; }
        }

        public double PixelHeight
        {
            get { return _pixelHeight; }
            set { _pixelHeight = value; }
        }

        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        public DraggablePointTypes DraggablePointType
        {
            get { return _draggablePointType; }
            set { _draggablePointType = value; }
        }
        public Cursor DragCursor
        {
            get { return _dragCursor; }
            set { _dragCursor = value; }
        }

        public Polygon CustomPointShape
        {
            get {return _customPointShape; }
            set { _customPointShape = value; }
        }
    }
}
