/*
 * Asks whether to save a KML file or open it. Each button records its choice in GoogleExportType
 * and sets DialogResult to true, which closes the window and makes ShowDialog return true. If the
 * window is closed any other way, ShowDialog does not return true and GoogleExportType keeps its
 * default value.
 */
using System.Windows;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowGoogleExportDialog.xaml
    /// </summary>
    public partial class WindowGoogleExportDialog : Window
    {
        public WindowGoogleExportDialog()
        {
            InitializeComponent();
        }

        private void buttonKmlSave_Click(object sender, RoutedEventArgs e)
        {
            GoogleExportType = GoogleExportTypes.KmlSave;
            DialogResult = true;
        }

        private void buttonKmlOpen_Click(object sender, RoutedEventArgs e)
        {
            GoogleExportType = GoogleExportTypes.KmlOpen;
            DialogResult = true;
        }

        public GoogleExportTypes GoogleExportType { get; set; }
    }
}
