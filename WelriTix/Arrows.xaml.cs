using System.Windows;
using System.Windows.Controls;

namespace WelriTix
{
    /// <summary>
    /// Interaction logic for arrows.xaml
    /// </summary>
    public partial class arrows : Window
    {
        public arrows()
        {
            // Loads the XAML markup; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
