using System;
using System.Collections.Generic;

namespace Shapes
{
    /// <summary>
    /// A shape of an interactive vector layer: an id, a name, a bounding box and attributes.
    /// </summary>
    public interface IShape
    {
        int Id { get; set; }
        string ShapeName { get; set; }
        double MinX { get; }
        double MinY { get; }
        double MaxX { get; }
        double MaxY { get; }
        List<Tuple<string, string>> Attributes { get; set; }
    }
}
