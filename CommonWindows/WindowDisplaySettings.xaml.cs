/*
 * Builds a read-only text summary of the primary screen size, the work area, the size and
 * resolution of the given screenshot, and the program's unit and page settings, and shows the
 * screenshot beside the text. Either argument may be null, and its lines are then left out.
 */
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using CommonLib.HelperCode;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowDisplaySettings.xaml
    /// Shows the screen, the window's screenshot and the units the program displays.
    /// </summary>
    public partial class WindowDisplaySettings : Window
    {
        public WindowDisplaySettings(GlobalProperties settings, RenderTargetBitmap screenShot)
        {
            InitializeComponent();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Primary screen: " + SystemParameters.PrimaryScreenWidth + " x " + SystemParameters.PrimaryScreenHeight);
            sb.AppendLine("Work area: " + SystemParameters.WorkArea.Width + " x " + SystemParameters.WorkArea.Height);
            if (screenShot != null)
            {
                sb.AppendLine("Window: " + screenShot.PixelWidth + " x " + screenShot.PixelHeight + " pixels at " + screenShot.DpiX + " dpi");
                imageScreenShot.Source = screenShot;
            }
            if (settings != null)
            {
                sb.AppendLine("Units: " + settings.LengthType + ", " + settings.AreaType + ", " + settings.VolumeType);
                // Uses Append rather than AppendLine; the TrimEnd below removes the trailing line
                // break left when settings are null, so the text never ends with an empty line.
                sb.Append("Page: " + settings.PageType);
            }
            textBoxSettings.Text = sb.ToString().TrimEnd();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
