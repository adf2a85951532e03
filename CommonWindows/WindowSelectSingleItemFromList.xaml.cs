/*
 * Dialog that shows a list of strings, preselects the first one, and returns the choice through
 * ListSelection. OK or a double-click confirms the choice. IsCancelled stays true if the dialog is
 * closed any other way or if nothing is selected.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowSelectSingleItemFromList.xaml
    /// </summary>
    public partial class WindowSelectSingleItemFromList : Window
    {
        public WindowSelectSingleItemFromList(List<string> items)
        {
            InitializeComponent();
            listBoxItems.ItemsSource = items;
            if (items.Count > 0)
            {
                // Preselected so that pressing OK at once returns the first item; an empty list
                // leaves nothing selected.
                listBoxItems.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The text above the list.
        /// </summary>
        public string SelectionWindowTitle
        {
            get { return textBlockSelectionTitle.Text; }
            set { textBlockSelectionTitle.Text = value; }
        }

        public string ListSelection
        {
            // Null when nothing is selected.
            get { return listBoxItems.SelectedItem as string; }
        }

        private bool _isCancelled = true;
        public bool IsCancelled
        {
            get { return _isCancelled; }
            set { _isCancelled = value; }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // OK with no selection counts as cancelled, so IsCancelled false means an item was
            // selected when the dialog closed.
            IsCancelled = listBoxItems.SelectedItem == null;
            Close();
        }

        private void listBoxItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the list works the same as OK.
            buttonOk_Click(sender, e);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = true;
            Close();
        }
    }
}
