using System.Windows;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowFloatingMessage.xaml
    /// </summary>
    public partial class WindowFloatingMessage : Window
    {
        public WindowFloatingMessage()
        {
            InitializeComponent();
        }
    }
}
