/*
 * Dialog that shows a field name, a season and a layer name for the user to edit; after it closes,
 * the caller reads the edited values from Fieldname, Season and LayerName. IsCancelled tells
 * whether OK was pressed.
 */
using System.Windows;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowFieldAndSeasonDialog.xaml
    /// </summary>
    public partial class WindowFieldAndSeasonDialog : Window
    {
        public WindowFieldAndSeasonDialog(string field, string season, string layerName)
        {
            InitializeComponent();
            textBoxField.Text = field;
            textBoxSeason.Text = season;
            textBoxLayerName.Text = layerName;
        }

        public string Fieldname
        {
            get { return textBoxField.Text; }
        }

        public string Season
        {
            get { return textBoxSeason.Text; }
        }

        public string LayerName
        {
            get { return textBoxLayerName.Text; }
        }

        /// <summary>
        /// Stays true until OK is clicked, so Cancel or closing from the title bar both leave it
        /// set, and the caller should then ignore the edited texts.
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
