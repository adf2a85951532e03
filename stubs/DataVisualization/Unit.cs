// Stands in for System.Windows.Controls.DataVisualization.Unit / UnitValue of the WPF Toolkit (not served): a length along an axis.
namespace System.Windows.Controls.DataVisualization
{
    public enum Unit
    {
        Pixels,
        Degrees
    }

    public struct UnitValue
    {
        public UnitValue(double value, Unit unit)
            : this()
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; private set; }

        public Unit Unit { get; private set; }
    }
}
