/*
 * Smooths a raster with a moving window whose width the user picks from a list, writing the result
 * into a clone so the original store is left as it was. Smooth raises SmoothCompleteEvent so the
 * host can read LocalRasterStore, and Cancel raises SmoothCancelledEvent. The window closes after
 * either event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MapLib;

namespace CommonWindows
{
    /// <summary>
    /// Interaction logic for WindowSmooth.xaml
    /// Smooths a raster with a moving average (GridHelpers.SmoothGrid); the result is LocalRasterStore.
    /// </summary>
    public partial class WindowSmooth : Window
    {
        public delegate void SmoothCompleteHandler(object sender, EventArgs e);
        public event SmoothCompleteHandler SmoothCompleteEvent;
        public event SmoothCompleteHandler SmoothCancelledEvent;

        public WindowSmooth(RasterStore rasterStore)
        {
            InitializeComponent();
            OriginalRasterStore = rasterStore;
            // Until Smooth is pressed, LocalRasterStore is the same object as the original, not a
            // copy.
            LocalRasterStore = rasterStore;
        }

        public RasterStore OriginalRasterStore { get; set; }
        public RasterStore LocalRasterStore { get; set; }

        private void buttonSmooth_Click(object sender, RoutedEventArgs e)
        {
            // The width is parsed from the text of the selected list item, such as "5".
            int kernelWidth = int.Parse(((ComboBoxItem)comboBoxKernelWidth.SelectedItem).Content.ToString());

            // Each smoothing starts from the original raster, never from an earlier result.
            LocalRasterStore = RasterMorphs.CloneRasterStore(OriginalRasterStore);
            LocalRasterStore.SetGrid(GridHelpers.SmoothGrid(OriginalRasterStore.GetGrid(), OriginalRasterStore.NullValue, kernelWidth));

            if (SmoothCompleteEvent != null)
            {
                SmoothCompleteEvent(this, new EventArgs());
            }
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (SmoothCancelledEvent != null)
            {
                SmoothCancelledEvent(this, new EventArgs());
            }
            Close();
        }
    }
}
