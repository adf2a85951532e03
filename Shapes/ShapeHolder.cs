namespace Shapes
{
    /// <summary>
    /// A shape of a drawing layer together with its type.
    /// </summary>
    public class ShapeHolder
    {
        public ShapeTypes Type { get; set; }
        public object Shape { get; set; }

        public ShapeHolder(ShapeTypes type, object shape)
        {
            Type = type;
            Shape = shape;
        }
    }
}
