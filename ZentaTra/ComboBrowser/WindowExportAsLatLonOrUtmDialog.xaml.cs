/*
 * Modal dialog that asks the user to choose UTM or latitude/longitude output. Each button sets
 * DialogResult to true, stores its choice in GeographicCoordinateType and closes, so a caller
 * should check ShowDialog's result before reading the property.
 */
using System.Windows;
using CommonLib.HelperCode;

namespace ZentaTra.ComboBrowser
{
    /// <summary>
    /// Interaction logic for WindowExportAsLatLonOrUtmDialog.xaml
    /// </summary>
    public partial class WindowExportAsLatLonOrUtmDialog : Window
    {

        public WindowExportAsLatLonOrUtmDialog()
        {
            InitializeComponent();
            // Stays NotDefined if the window is closed without pressing either button.
            GeographicCoordinateType = CoordinateType.NotDefined;

        }


        private void buttonUtm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            GeographicCoordinateType = CoordinateType.Utm;
            Close();
        }

        private void buttonGeographic_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            GeographicCoordinateType = CoordinateType.LatLon;
            Close();
        }

        public CoordinateType GeographicCoordinateType { get; set; }

    }
}
