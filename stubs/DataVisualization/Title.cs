// Stands in for System.Windows.Controls.DataVisualization.Title of the WPF Toolkit (not served): a chart's title.
namespace System.Windows.Controls.DataVisualization
{
    public class Title : ContentControl
    {
        public Title()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            FontWeight = FontWeights.Bold;
        }
    }
}
