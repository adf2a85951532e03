using System;
using System.Windows;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowSinglePageBrowser.xaml
    /// </summary>
    public partial class WindowSinglePageBrowser : Window
    {
        #region [Constructors] - (public)
        /// <summary>
        /// Shows a plain text page.
        /// </summary>
        public WindowSinglePageBrowser(string text, string title)
        {
            InitializeComponent();
            Title = title;
            textBoxPage.Text = text;
            textBoxPage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the page at the address.
        /// </summary>
        public WindowSinglePageBrowser(Uri uri, string title)
        {
            InitializeComponent();
            Title = title;
            webBrowser.Visibility = Visibility.Visible;
            webBrowser.Navigate(uri);
        }
        #endregion //[Constructors] - (public)
    }
}
