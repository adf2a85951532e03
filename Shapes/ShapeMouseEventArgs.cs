/*
 * Carries a shape together with the mouse button event it concerns.
 */
using System;
using System.Windows.Input;

namespace Shapes
{
    public class ShapeMouseEventArgs : EventArgs
    {
        public IShape Shape { get; set; }
        public MouseButtonEventArgs MouseEventArgs { get; set; }
    }
}
