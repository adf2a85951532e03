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
        Ruler
    }

    public enum LayerPriorities
    {
        None,
        Top,
        Bottom
    }
}
