/*
 * Carries the inputs of one queued layer update: the real-world view rectangle, the target bitmap
 * size and the kind of update. The constructor sets all three, and they can be changed later.
 */
using System.Windows;

namespace Mapper.Layers
{
    public class PendingUpdate
    {
        public PendingUpdate(Rect viewCoordinatesReal, Size bitmapSize, Mapper.HelperCode.LayerUpdateTypes layerUpdateType)
        {
            ViewCoordinatesReal = viewCoordinatesReal;
            BitmapSize = bitmapSize;
            LayerUpdateType = layerUpdateType;
        }

        public Rect ViewCoordinatesReal
        {
            get;
            set;
        }

        public Size BitmapSize
        {
            get;
            set;
        }

        public Mapper.HelperCode.LayerUpdateTypes LayerUpdateType
        {
            get;
            set;
        }
    }
}
