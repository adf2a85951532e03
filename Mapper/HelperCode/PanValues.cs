using System.Windows;

namespace Mapper.HelperCode
{
    /// <summary>
    /// Drag state for panning; Point and Rect are structs, so copies read from these fields don't
    /// follow later updates.
    /// </summary>
    public class PanValues
    {

        /// <summary>
        /// Starts false, so a new instance reports no mouse button held.
        /// </summary>
        bool mouseDownTrue;

        public Point PinnedPoint_Pixel; // Contains the MouseDown point in Pixel coordinates.            
        public Point PinnedPoint_Real = new Point();   // Contains the MouseDown point in Map coordinates.                        
        // Used to calculate new origins when map is dragged.
        public Rect MapWindowCoords = new Rect();		// MapWindow's MapCoords.

        public PanValues()
        {
        }

        public bool MouseDownTrue
        {
            get { return mouseDownTrue; }
            set { mouseDownTrue = value; }
        }

    }

}
