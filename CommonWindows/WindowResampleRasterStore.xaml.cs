/*
 * Lets the user enter a new cell size for a raster, starting from its current cell width. On
 * Resample, CurrentRasterStore is replaced with a resampled copy made by the shared resampling
 * helper. Until then CurrentRasterStore is the raster that was passed in, and IsCancelled stays
 * true.
 */
using System.Windows;
using CommonWindows.HelperCode;
using MapLib;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowResampleRasterStore.xaml
    /// Resamples a raster to a new cell size; the result is CurrentRasterStore.
    /// </summary>
    public partial class WindowResampleRasterStore : Window
    {
        public WindowResampleRasterStore(RasterStore rasterStore)
        {
            InitializeComponent();
            CurrentRasterStore = rasterStore;
            textBoxCellSize.Text = rasterStore.CellWidth.ToString();
        }

        public RasterStore CurrentRasterStore { get; set; }

        private bool _isCancelled = true;
        public bool IsCancelled
        {
            get { return _isCancelled; }
            set { _isCancelled = value; }
        }

        private void buttonResample_Click(object sender, RoutedEventArgs e)
        {
            double cellSize;
            // Rejects text that does not parse and sizes of zero or less, because the resampling
            // divides the extent by this size; the window stays open for another try.
            if (!double.TryParse(textBoxCellSize.Text, out cellSize) || cellSize <= 0)
            {
                MessageBox.Show("Please enter a cell size greater than zero.");
                return;
            }

            // The helper returns a cloned store, so the raster that was passed in is left as it
            // was.
            CurrentRasterStore = WindowSynchronizeRasterStoreResolutionsHelper.ResampleRasterStore(CurrentRasterStore, cellSize);
            IsCancelled = false;
            Close();
        }
    }
}
