/*
 * Dialog that collects a grower name and a farm name in two text boxes, which the caller can also
 * prefill through the Grower and Farm properties. After the dialog closes, the caller reads
 * IsCancelled, which only the OK button clears.
 */
using System.Windows;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowAddGrowerAndFarm.xaml
    /// </summary>
    public partial class WindowAddGrowerAndFarm : Window
    {
        public WindowAddGrowerAndFarm()
        {
            InitializeComponent();
        }

        public string Grower
        {
            get { return textBoxGrower.Text; }
            set { textBoxGrower.Text = value; }
        }

        public string Farm
        {
            get { return textBoxFarm.Text; }
            set { textBoxFarm.Text = value; }
        }

        /// <summary>
        /// Starts true, so closing the window in any way other than OK, such as from the title bar,
        /// reads as cancelled.
        /// </summary>
        private bool _isCancelled = true;
        public bool IsCancelled
        {
            get { return _isCancelled; }
            set { _isCancelled = value; }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = true;
            Close();
        }
    }
}
