/*
 * Declares the enumerations shared across the map control: shapes for draggable points, two layer
 * update modes, the cursor or tool kinds, and layer priorities.
 */
namespace Mapper.HelperCode
{
    using System.Windows;
    using Mapper;

    public enum DraggablePointTypes
    {
        Circle,
        Square,
        Triangle,
        Cross,
        Custom
    }
    public enum LayerUpdateTypes
    {       
        UpdateByPanOnly,
        UpdateByCompleteRedraw
    }
    public enum MappingCursorType
    {
        Default,
        Magnifier,
        MagnifierMinus,
        Pan,
        DragObject,
        InspectPoint,
        InspectPass,
        InspectHeading,
        InspectBox, 
        InspectBoxPlus, 
        InspectBoxMinus,
        InspectCircle, 
        InspectCirclePlus,
        InspectCircleMinus,
        InspectArea, 
        InspectAreaPlus,
        InspectAreaMinus,
        InspectAreaFreehand,  
        InspectAreaFreehandPlus,  
        InspectAreaFreehandMinus,  
        InspectAreaMagicWand,  
        InspectAreaMagicWandPlus, 
        InspectAreaMagicWandMinus,  
        InspectAreaOutside,        
        DrawBoundary,
        DrawPath,
        DrawPathFreehand,
        PickPoint,
        Pencil,
        ScrollAll,
        SizeAll,
        EyeDropper,
        PaintBrush,
        PaintBucket, 
        Ruler,

        // other names the callers use for the same tools
        None = Default,
        Pointer = Default,
        Simple = Default,
        Hand = Pan,
        PAN = Pan,
        Explore = Pan,
        ZOOM_IN = Magnifier,
        Zoom = Magnifier,
        ZOOM_OUT = MagnifierMinus,
        SELECT = InspectBox,
        Select = InspectBox,
        SelectRectangle = InspectBox,
        SelectCircle = InspectCircle,
        SelectPoint = InspectArea,
        SelectFreehand = InspectAreaFreehand,
        MagicWand = InspectAreaMagicWand,
        Identify = InspectPoint,
        MEASURE = Ruler,
        Measure = Ruler,
        editPoint = DragObject
    }

    public enum LayerPriorities
    {
        None,
        Top,
        Bottom
    }
}
