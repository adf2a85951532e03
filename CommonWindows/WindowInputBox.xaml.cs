using System.Windows;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowInputBox.xaml
    /// </summary>
    public partial class WindowInputBox : Window
    {
        private WindowInputBox(string prompt, string title, string defaultText)
        {
            InitializeComponent();
            textBlockPrompt.Text = prompt;
            Title = title;
            textBoxInput.Text = defaultText;
            textBoxInput.SelectAll();
            textBoxInput.Focus();
        }

        /// <summary>
        /// Asks for a line of text; the result says whether OK was pressed and holds the text.
        /// </summary>
        public static InputBoxResult Show(string prompt, string title, string defaultText)
        {
            WindowInputBox window = new WindowInputBox(prompt, title, defaultText);
            bool ok = window.ShowDialog() == true;
            return new InputBoxResult() { OK = ok, Text = window.textBoxInput.Text };
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
