/*
 * Asks whether coordinates are UTM or latitude/longitude. Each button records the choice and sets
 * DialogResult true, which closes the window. If the window is closed without a choice,
 * GeographicCoordinateType stays None.
 */
using System.Windows;
using CommonLib.HelperCode;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowUtmOrLlDialog.xaml
    /// </summary>
    public partial class WindowUtmOrLlDialog : Window
    {
        public WindowUtmOrLlDialog()
        {
            InitializeComponent();
            GeographicCoordinateType = CoordinateType.None;
        }

        private void buttonUtm_Click(object sender, RoutedEventArgs e)
        {
            GeographicCoordinateType = CoordinateType.UTM;
            DialogResult = true;
        }

        private void buttonLatLon_Click(object sender, RoutedEventArgs e)
        {
            GeographicCoordinateType = CoordinateType.LatLon;
            DialogResult = true;
        }

        public CoordinateType GeographicCoordinateType { get; set; }
    }
}
