/*
 * A WPF window that holds an observable list of raster layers and lets the user reorder them with
 * two routed commands. It makes itself its own DataContext, and each command's CanExecute check
 * limits the selected index so its handler's insert position stays in range.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Mapper.Layers;


namespace Mapper
{
    /// <summary>
    /// Interaction logic for WindowLayers.xaml
    /// </summary>
    public partial class WindowLayers : System.Windows.Window
    {
        private ObservableCollection<Mapper.Layers.LayerRaster> _listOfRasterLayers = new ObservableCollection< Mapper.Layers.LayerRaster>();
        public WindowLayers()
        {
            InitializeComponent();

            // Makes the window its own binding source, so XAML bindings can reach
            // ListOfRasterLayers.
            this.DataContext = this;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public ObservableCollection<Mapper.Layers.LayerRaster> ListOfRasterLayers
        {
            get
            {
                return _listOfRasterLayers;
            }
            set
            {
                if (_listOfRasterLayers != value)
                {
                    _listOfRasterLayers = value;
                }
            }
        }

        public static RoutedUICommand MoveForwardCommand = new RoutedUICommand(
            "MoveForwardCommand",
            "MoveForwardCommand",
            typeof(WindowLayers)
        );

        private void MoveForwardCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The list box's selected index is used directly as a collection index, so the box
            // must list items in the same order as ListOfRasterLayers.
            int order = listBoxLayers.SelectedIndex;
            Mapper.Layers.LayerRaster L = ListOfRasterLayers[order];
            ListOfRasterLayers.RemoveAt(order);
            // With three layers and index 1 selected, the layer is removed and reinserted at 2,
            // making it last.
            ListOfRasterLayers.Insert(order + 1, L);
        }


        private void MoveForwardCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Allowed only when an item is selected and it is not the last, so order + 1 is at
            // most Count after the removal.
            e.CanExecute = listBoxLayers.SelectedIndex > -1 && listBoxLayers.SelectedIndex < listBoxLayers.Items.Count - 1;
        }

        public static RoutedUICommand MoveBackwardCommand = new RoutedUICommand(
            "MoveBackwardCommand",
            "MoveBackwardCommand",
            typeof(WindowLayers)
        );

        private void MoveBackwardCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            int order = listBoxLayers.SelectedIndex;
            Mapper.Layers.LayerRaster L = ListOfRasterLayers[order];
            ListOfRasterLayers.RemoveAt(order);
            ListOfRasterLayers.Insert(order - 1, L);
        }

        private void MoveBackwardCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled for index 0 or -1 (no selection), keeping order - 1 at zero or above.
            e.CanExecute =  listBoxLayers.SelectedIndex > 0;
        }

        }
}
