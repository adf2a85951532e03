// Stands in for System.Windows.Controls.DataVisualization.Legend of the WPF Toolkit (not served): a header and the titles of the chart's series.
namespace System.Windows.Controls.DataVisualization
{
    public class Legend : HeaderedItemsControl
    {
        static Legend()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Legend), new FrameworkPropertyMetadata(typeof(Legend)));
        }
    }
}
