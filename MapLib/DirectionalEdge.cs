using CommonLib.HelperCode;

namespace MapLib
{
    /// <summary>
    /// One pixel edge of a zone outline, with the direction it is travelled in.
    /// </summary>
    public class DirectionalEdge
    {
        /// <summary>
        /// The setters are private, so an edge cannot change after construction. The constructor
        /// stores its arguments without checking them.
        /// </summary>
        public Int32Point PixelCenter { get; private set; }
        public Edge PixelEdge { get; private set; }
        public Direction TravelDirection { get; private set; }

        public DirectionalEdge(Int32Point pixelCenter, Edge pixelEdge, Direction travelDirection)
        {
            PixelCenter = pixelCenter;
            PixelEdge = pixelEdge;
            TravelDirection = travelDirection;
        }
    }
}
