/*
 * Lets the user pick raster layers and output formats, then writes every selected layer in every
 * selected format into one folder. The format check boxes feed LayersFormatsToExport, and the
 * selection buttons flip IsSelected on each layer key. The OK command is enabled only while the
 * folder, prefix, formats and layers all pass the tests in OKCommandCanExecute. Running it calls
 * ExportLayers, which may first ask for a coordinate type on the UI thread. It then loops over
 * layers and formats on a BackgroundWorker, sends each pair to one Save method and reports
 * progress through the busy-indicator properties. Image exports also write a world file beside the
 * image unless the coordinate type is Geographic.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonLib.HelperCode;
using System.ComponentModel;
using MapLib;
using KmzLib;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Text;
using System.Globalization;

namespace ZentaTra
{
    public partial class WindowMultiExport : Window
    {
        public WindowMultiExport()
        {
            // The list is assigned before InitializeComponent so each window owns its own list.
            // The metadata default of LayersToExportProperty is a single instance that every
            // window would otherwise share.
            this.LayersFormatsToExport = new List<LayerExportFormats>();
            InitializeComponent();
            this.IsCancelled = true;
            // Setting the window as its own DataContext lets the XAML bindings resolve against its
            // dependency properties, such as TargetFolder, FilenamePrefix and the busy-indicator
            // values.
            this.DataContext = this; 
        }

        /// <summary>
        /// Rebuilds the whole list from the current state of every format check box rather than
        /// adding or removing only the one that changed, so the list cannot hold duplicates. Its
        /// order follows the order of the tests below, which is also the order in which
        /// ExportLayers writes each layer's files. Only a value of true counts, so unchecked and
        /// indeterminate (null) boxes are left out.
        /// </summary>
        private void checkBoxSaveLayerFormat_Checked(object sender, RoutedEventArgs e)
        {
            this.LayersFormatsToExport.Clear();
            if (this.checkBoxSaveLayerAsKmz.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.KMZ);
            }
            if (this.checkExportAsCSV.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.GenericCSV);
            }
            if (this.checkExportAsGenericASCIIGrid.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.GenericASCIIGrid);
            }
            if (this.checkExportAsEsriGridUtm.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.EsriGridUtm);
            }
            if (this.checkExportAsSurferGridUtm.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.SurferGridUtm);
            }
            if (this.checkExportAsSurferGridUtmWgs84.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.SurferGridUtmWgs84);
            }
            if (this.checkExportAsTIFF.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.TIFF);
            }
            if (this.checkExportAsGIF.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.GIF);
            }
            if (this.checkExportAsPNG.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.PNG);
            }
            if (this.checkExportAsJPG.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.JPG);
            }
            if (this.checkExportAsBMP.IsChecked == true)
            {
                this.LayersFormatsToExport.Add(LayerExportFormats.BMP);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Static, so one command instance is shared by every window of this type; routing decides
        /// which window's handlers run.
        /// </summary>
        public static RoutedUICommand OKCommand = new RoutedUICommand("OKCommand", "OKCommand", typeof(WindowMultiExport));

        /// <summary>
        /// Marks every layer selected; keys already selected are skipped, so only changed items get
        /// a set. Layers is iterated without a null check, so it must be assigned before these
        /// buttons are used.
        /// </summary>
        private void buttonSelectAllLayers_Click(object sender, RoutedEventArgs e)
        {
            foreach (var kvp in this.Layers)
            {
                if (kvp.Key.IsSelected == false)
                {
                    kvp.Key.IsSelected = true;
                }
            }
        }

        private void buttonSelectNoLayers_Click(object sender, RoutedEventArgs e)
        {
            foreach (var kvp in this.Layers)
            {
                if (kvp.Key.IsSelected == true)
                {
                    kvp.Key.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Toggles each layer on its own: with A selected and B not, one click leaves A unselected
        /// and B selected.
        /// </summary>
        private void buttonInvertLayers_Click(object sender, RoutedEventArgs e)
        {
            foreach (var kvp in this.Layers)
            {
                kvp.Key.IsSelected = (kvp.Key.IsSelected == true) ? false : true;
            }
        }

        /// <summary>
        /// This touches only the eleven check boxes; the export list itself is rebuilt in
        /// checkBoxSaveLayerFormat_Checked.
        /// </summary>
        private void buttonSelectAllFormats_Click(object sender, RoutedEventArgs e)
        {
            this.checkBoxSaveLayerAsKmz.IsChecked = true;
            this.checkExportAsCSV.IsChecked = true;
            this.checkExportAsGenericASCIIGrid.IsChecked = true;
            this.checkExportAsEsriGridUtm.IsChecked = true;
            this.checkExportAsSurferGridUtm.IsChecked = true;
            this.checkExportAsSurferGridUtmWgs84.IsChecked = true;
            this.checkExportAsTIFF.IsChecked = true;
            this.checkExportAsGIF.IsChecked = true;
            this.checkExportAsPNG.IsChecked = true;
            this.checkExportAsJPG.IsChecked = true;
            this.checkExportAsBMP.IsChecked = true;          
        }

        private void buttonSelectNoFormats_Click(object sender, RoutedEventArgs e)
        {
            this.checkBoxSaveLayerAsKmz.IsChecked = false;
            this.checkExportAsCSV.IsChecked = false;
            this.checkExportAsGenericASCIIGrid.IsChecked = false;
            this.checkExportAsEsriGridUtm.IsChecked = false;
            this.checkExportAsSurferGridUtm.IsChecked = false;
            this.checkExportAsSurferGridUtmWgs84.IsChecked = false;
            this.checkExportAsTIFF.IsChecked = false;
            this.checkExportAsGIF.IsChecked = false;
            this.checkExportAsPNG.IsChecked = false;
            this.checkExportAsJPG.IsChecked = false;
            this.checkExportAsBMP.IsChecked = false;
        }

        /// <summary>
        /// IsChecked is a bool?, so the lifted ! turns true into false and false into true, but
        /// leaves an indeterminate (null) box null.
        /// </summary>
        private void buttonInvertFormats_Click(object sender, RoutedEventArgs e)
        {
            this.checkBoxSaveLayerAsKmz.IsChecked = !this.checkBoxSaveLayerAsKmz.IsChecked;
            this.checkExportAsCSV.IsChecked = !this.checkExportAsCSV.IsChecked;
            this.checkExportAsGenericASCIIGrid.IsChecked = !this.checkExportAsGenericASCIIGrid.IsChecked;
            this.checkExportAsEsriGridUtm.IsChecked = !this.checkExportAsEsriGridUtm.IsChecked;
            this.checkExportAsSurferGridUtm.IsChecked = !this.checkExportAsSurferGridUtm.IsChecked;
            this.checkExportAsSurferGridUtmWgs84.IsChecked = !this.checkExportAsSurferGridUtmWgs84.IsChecked;
            this.checkExportAsTIFF.IsChecked = !this.checkExportAsTIFF.IsChecked;
            this.checkExportAsGIF.IsChecked = !this.checkExportAsGIF.IsChecked;
            this.checkExportAsPNG.IsChecked = !this.checkExportAsPNG.IsChecked;
            this.checkExportAsJPG.IsChecked = !this.checkExportAsJPG.IsChecked;
            this.checkExportAsBMP.IsChecked = !this.checkExportAsBMP.IsChecked;
        }


        /// <summary>
        /// Passes the current property values. The window stays open while the export runs in the
        /// background, and ExportLayers reports completion in a message box.
        /// </summary>
        private void OKCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            ExportLayers(this.LayersFormatsToExport, this.Layers, this.TargetFolder, this.FilenamePrefix);
        }

        /// <summary>
        /// The tests short-circuit left to right, so Directory.Exists is reached only for a
        /// non-empty folder and IsValidFilePrefix only for a prefix with visible characters; a
        /// prefix made only of spaces fails the Trim test. TargetFolder defaults to string.Empty,
        /// so the command starts disabled until a folder is chosen.
        /// </summary>
        private void OKCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.TargetFolder.Length > 0) && (Directory.Exists(this.TargetFolder)) && ((this.FilenamePrefix.Trim().Length > 0) && (IsValidFilePrefix(this.FilenamePrefix)))
                && (AtLeastOneExportFormatIsSelected()) && (AtLeastOneLayerIsSelected());
        }

        /// <summary>
        /// Each key supplies the selection flag and the naming parts (LayerName, FieldName,
        /// SeasonName); each value is the raster that gets written. The default is null, so the
        /// caller must assign the collection before the window uses it.
        /// </summary>
        public ObservableCollection<KeyValuePair<ILayerPreviewInfo, RasterStore>> Layers
        {
            get { return (ObservableCollection<KeyValuePair<ILayerPreviewInfo, RasterStore>>)GetValue(LayersProperty); }
            set { SetValue(LayersProperty, value); }
        }

        public static readonly DependencyProperty LayersProperty =
           DependencyProperty.Register("Layers", typeof(ObservableCollection<KeyValuePair<ILayerPreviewInfo, RasterStore>>), typeof(WindowMultiExport), new UIPropertyMetadata(null)
                {
                    

                });

        public List<LayerExportFormats> LayersFormatsToExport
        {
            get { return (List<LayerExportFormats>)GetValue(LayersToExportProperty); }
            set { SetValue(LayersToExportProperty, value); }
        }

        public static readonly DependencyProperty LayersToExportProperty =
           DependencyProperty.Register("LayersToExport", typeof(List<LayerExportFormats>), typeof(WindowMultiExport), new UIPropertyMetadata(new List<LayerExportFormats>()));

        public string TargetFolder
        {
            get { return (string)GetValue(TargetFolderProperty); }
            set { SetValue(TargetFolderProperty, value); }
        }

        public static readonly DependencyProperty TargetFolderProperty =
           DependencyProperty.Register("TargetFolder", typeof(string), typeof(WindowMultiExport), new UIPropertyMetadata(string.Empty)
               {

               });


        /// <summary>
        /// The default "ExportedSurface" gives names such as "ExportedSurface Yield.png" for a
        /// layer named Yield.
        /// </summary>
        public string FilenamePrefix
        {
            get { return (string)GetValue(FilenamePrefixProperty); }
            set { SetValue(FilenamePrefixProperty, value); }
        }

        public static readonly DependencyProperty FilenamePrefixProperty =
           DependencyProperty.Register("FilenamePrefix", typeof(string), typeof(WindowMultiExport), new UIPropertyMetadata("ExportedSurface")
           {

           });

        public bool IsCancelled { get; set; }

        /// <summary>
        /// The three busy-indicator properties carry export state. ExportLayers sets the busy flag
        /// before starting, ProgressChanged updates the text and the value, and RunWorkerCompleted
        /// clears the text and the flag.
        /// </summary>
        public string BusyIndicatorText
        {
            get { return (string)GetValue(BusyIndicatorTextProperty); }
            set { SetValue(BusyIndicatorTextProperty, value); }
        }

        public static readonly DependencyProperty BusyIndicatorTextProperty =
           DependencyProperty.Register("BusyIndicatorText", typeof(string), typeof(WindowMultiExport), new UIPropertyMetadata("Busy...")
               {

               });


        public int BusyIndicatorProgressValue
        {
            get { return (int)GetValue(BusyIndicatorProgressValueProperty); }
            set { SetValue(BusyIndicatorProgressValueProperty, value); }
        }

        public static readonly DependencyProperty BusyIndicatorProgressValueProperty =
           DependencyProperty.Register("BusyIndicatorProgressValue", typeof(int), typeof(WindowMultiExport), new UIPropertyMetadata(0)
               {

               });


        public bool BusyIndicatorIsBusy
        {
            get { return (bool)GetValue(BusyIndicatorIsBusyProperty); }
            set { SetValue(BusyIndicatorIsBusyProperty, value); }
        }

        public static readonly DependencyProperty BusyIndicatorIsBusyProperty =
           DependencyProperty.Register("BusyIndicatorIsBusy", typeof(bool), typeof(WindowMultiExport), new UIPropertyMetadata(false)
               {

               });


        /// <summary>
        /// Every selected layer is written in every selected format. All file work happens in
        /// DoWork, while the UI is touched only from the completed and progress handlers.
        /// </summary>
        private void ExportLayers(List<LayerExportFormats> layersFormatsToExport, ObservableCollection<KeyValuePair<ILayerPreviewInfo, RasterStore>> layers, string targetFolder, string filenamePrefix)
        {
            // Set before anything else so the indicator shows through the coordinate dialog and
            // the export.
            this.BusyIndicatorIsBusy = true;

            // Geographic is kept when no CSV or image format is chosen. The KMZ, ASCII grid, Esri
            // and Surfer writers take no coordinate type, so the question is asked only when its
            // answer is used.
            CoordinateType coordinateType = CoordinateType.Geographic;

            if (
            layersFormatsToExport.Contains(LayerExportFormats.GenericCSV) ||
            layersFormatsToExport.Contains(LayerExportFormats.TIFF) ||
            layersFormatsToExport.Contains(LayerExportFormats.GIF) ||
            layersFormatsToExport.Contains(LayerExportFormats.PNG) ||
            layersFormatsToExport.Contains(LayerExportFormats.JPG) ||
            layersFormatsToExport.Contains(LayerExportFormats.BMP))
            {
                // The dialog is modal and runs here on the UI thread before the worker starts, so
                // one answer is fixed for the whole export and applies to every layer.
                coordinateType = GetCoordinateType();
            }

            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;

            // BackgroundWorker raises RunWorkerCompleted and ProgressChanged on the thread that
            // started it, so these handlers can set dependency properties directly. An exception
            // from outside the Save methods' own try blocks, such as one from SaveKmz, ends the
            // whole loop and arrives here in e.Error. The other Save methods show their own errors
            // and let the loop go on.
            worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        MessageBox.Show("There was a problem exporting." + Environment.NewLine + e.Error.Message);
                    }
                    else
                    {
                        MessageBox.Show("Export complete!");
                    }
                    this.BusyIndicatorText = string.Empty;
                    this.BusyIndicatorIsBusy = false;
                };

            worker.ProgressChanged += (sender, e) =>
                {
                    this.BusyIndicatorProgressValue = e.ProgressPercentage;
                    // UserState is the string built in DoWork's ReportProgress call, so ToString
                    // returns that text.
                    this.BusyIndicatorText = e.UserState.ToString();

                };




            worker.DoWork += (sender, e) =>
                {
                    // Taking the selected layers into a list at start keeps the loop and the total
                    // in step, even if the selection changes while the export runs.
                    var selectedLayers = layers.Where(l => l.Key.IsSelected).ToList();
                    // The loop body runs only for a selected layer, so the total is at least 1
                    // wherever it is divided by. For example, 3 layers and 4 formats give 12
                    // steps.
                    int total = selectedLayers.Count * layersFormatsToExport.Count;
                    int i = 0;

                    foreach (var kvp in (selectedLayers))
                    {
                        var layerName = kvp.Key.LayerName;
                        var rasterStore = kvp.Value;

                        string filename = string.Empty;


                        // Each layer is written in every chosen format, in list order. Each case
                        // builds "<prefix> <layer name><suffix>" inside the target folder, so two
                        // layers that share a LayerName map to the same file names.
                        foreach (var exportAs in layersFormatsToExport)
                        {
                            switch (exportAs)
                            {
                                case LayerExportFormats.KMZ:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + ".kmz");

                                    // The file name uses only the layer name, but the layer label
                                    // inside the KMZ joins the field, layer and season names with
                                    // spaces.
                                    string kmzLayerName = kvp.Key.FieldName + " " + kvp.Key.LayerName + " " + kvp.Key.SeasonName;
                                    SaveKmz(rasterStore, filename, kmzLayerName);
                                    break;

                                case LayerExportFormats.GenericCSV:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + ".csv");
                                    SaveGenericCSV(rasterStore, filename, coordinateType);
                                    break;

                                // Both ASCII grid formats end in .asc; the separate " ASCII Grid"
                                // and " Esri Grid" suffixes keep their files apart.
                                case LayerExportFormats.GenericASCIIGrid:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + " ASCII Grid.asc");
                                    SaveGenericGenericASCIIGrid(rasterStore, filename);
                                    break;

                                case LayerExportFormats.EsriGridUtm:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + " Esri Grid.asc");
                                    SaveEsriGridUtm(rasterStore, filename);
                                    break;

                                case LayerExportFormats.SurferGridUtm:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + " Surfer Grid Utm.grd");
                                    SaveSurferGridUtm(rasterStore, filename);
                                    break;

                                // Uses the same Surfer writer as the UTM case, but asks it for the
                                // Geographic coordinate type.
                                case LayerExportFormats.SurferGridUtmWgs84:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + " Surfer Grid WGS84.grd");
                                    SaveSurferGridUtmWgs84(rasterStore, filename);
                                    break;

                                // All five image formats go through SaveImage, which picks the
                                // encoder from this extension. Each extension written here must
                                // therefore match a case in both SaveImage and SaveImageWorldfile.
                                case LayerExportFormats.TIFF:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + ".tif"); 
                                    SaveImage(rasterStore, filename, coordinateType);
                                    break;

                                case LayerExportFormats.GIF:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + ".gif");
                                    SaveImage(rasterStore, filename, coordinateType);
                                    break;

                                case LayerExportFormats.PNG:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + ".png");
                                    SaveImage(rasterStore, filename, coordinateType);
                                    break;

                                case LayerExportFormats.JPG:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + ".jpg");
                                    SaveImage(rasterStore, filename, coordinateType);
                                    break;

                                case LayerExportFormats.BMP:
                                    filename = Path.Combine(targetFolder, filenamePrefix + " " + layerName + ".bmp");
                                    SaveImage(rasterStore, filename, coordinateType);
                                    break;
                            }
                            // Progress is counted per layer-format pair after its file is written.
                            // For example, step 5 of 12 gives 100 * 5 / 12 = 41.67, floored to 41,
                            // and the last step reports exactly 100. The 100.0 keeps the division
                            // in floating point.
                            i++;
                            double progress = 100.0 * i / total;
                            worker.ReportProgress((int)Math.Floor(progress), "Exporting " + layerName + " " + exportAs.ToString());
                        }
                    }
                };

            // Returns at once, so the window keeps handling input while the worker runs.
            worker.RunWorkerAsync();
        }


        /// <summary>
        /// The dialog's result is not checked; GeographicCoordinateType is read however the dialog
        /// was closed.
        /// </summary>
        private CoordinateType GetCoordinateType()
        {
            var dlg = new ComboBrowser.WindowExportAsLatLonOrUtmDialog();

            // Giving the dialog an owner keeps it above the window that contains this one.
            dlg.Owner = UIHelper.TryFindParent<Window>(this);
            dlg.ShowInTaskbar = false;

            dlg.ShowDialog();
            return dlg.GeographicCoordinateType;
        }


        /// <summary>
        /// There is no try/catch here, so a failure propagates into the worker and ends the
        /// remaining exports.
        /// </summary>
        private void SaveKmz(RasterStore rasterStore, string filename, string kmzLayerName)
        {
            KmzRelated.SaveRasterStoreAsKmz(filename, kmzLayerName, rasterStore);
        }

        private void SaveGenericCSV(RasterStore rasterStore, string filename, CoordinateType coordType)
        {
            try
            {

                // One converter is reused for every cell.
                var coordinateConversion = new CoordinateConversion();
                using (var writer = new StreamWriter(filename))
                {

                    // These receive each conversion's result through ref parameters and are
                    // overwritten for every cell.
                    double LatDest = 0.0;
                    double LonDest = 0.0;

                    var zoneNs = rasterStore.UTMZone.ToString() + rasterStore.UTMNS; // "14N"
                    var values = rasterStore.GetGrid();

                    int ColumnCount = rasterStore.ColumnCount;
                    int RowCount = rasterStore.RowCount;
                    double NullValue = rasterStore.NullValue;

                    for (int I = 0; I < ColumnCount; I++)
                    {
                        for (int J = 0; J < RowCount; J++)
                        {
                            // Double.CompareTo returns 0 for equal values and also treats NaN as
                            // equal to NaN. A NaN null value therefore still filters out empty
                            // cells, which a plain == comparison would not.
                            if (((values[I, J]).CompareTo(NullValue)) != 0)
                            {
                                var utmCoord = RasterMorphs.GetRasterLocation(rasterStore, I, J);
                                // Only CoordinateType.UTM writes projected coordinates unchanged;
                                // every other value, the Geographic default included, takes the
                                // conversion branch.
                                switch (coordType)
                                {
                                    case CoordinateType.UTM:
                                        writer.Write(utmCoord.Y + "," + utmCoord.X + "," + values[I, J] + Environment.NewLine);
                                        break;

                                    default:
                                        coordinateConversion.iUTM2LatLon(
                                            utmCoord.Y,
                                            utmCoord.X,
                                            zoneNs,
                                            ref LatDest,
                                            ref LonDest);

                                        writer.Write(LonDest + "," + LatDest + "," + values[I, J] + Environment.NewLine);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem exporting " + filename + Environment.NewLine + ex.Message);
            }
        }


        /// <summary>
        /// Writes the raw grid with no header: one text line per column index I, holding that
        /// column's RowCount values separated by single spaces. With RowCount 3, column 0 becomes
        /// "v00 v01 v02" followed by a newline. Cells holding NullValue are written as that number
        /// like any other cell.
        /// </summary>
        private void SaveGenericGenericASCIIGrid(RasterStore rasterStore, string filename)
        {
            try
            {
                double[,] values = rasterStore.GetGrid();
                int ColumnCount = rasterStore.ColumnCount;
                int RowCount = rasterStore.RowCount;
                double NullValue = rasterStore.NullValue;

                using (var writer = new StreamWriter(filename))
                {
                    for (int I = 0; I < ColumnCount; I++)
                    {
                        for (int J = 0; J < RowCount; J++)
                        {
                            writer.Write(values[I, J]);
                            // The separator goes between values, and the line ends after the last
                            // one, so no line has a trailing space.
                            if (J < RowCount - 1)
                            {
                                writer.Write(" ");
                            }
                            else
                            {
                                writer.Write(Environment.NewLine);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem exporting " + filename + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// RasterMorphs builds the whole file text from the raster in UTM terms, and it is written
        /// in one call. StreamWriter replaces any existing file of that name.
        /// </summary>
        private void SaveEsriGridUtm(RasterStore rasterStore, string filename)
        {
            try
            {
                var esriGrid = RasterMorphs.GetEsriGridFromRasterStore(rasterStore, ImportCoordinateType.UTM);

                using (StreamWriter writer = new StreamWriter(filename))
                {
                    writer.Write(esriGrid);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem exporting " + filename + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Identical to SaveSurferGridUtmWgs84 except for the ImportCoordinateType passed to the
        /// builder.
        /// </summary>
        private void SaveSurferGridUtm(RasterStore rasterStore, string filename)
        {
            try
            {
                var surferGridUtm = RasterMorphs.GetSurferGridFromRasterStore(rasterStore, ImportCoordinateType.UTM);

                using (StreamWriter writer = new StreamWriter(filename))
                {
                    writer.Write(surferGridUtm);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem exporting " + filename + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Asks the Surfer builder for Geographic coordinates; the rest matches the UTM variant.
        /// </summary>
        private void SaveSurferGridUtmWgs84(RasterStore rasterStore, string filename)
        {
            try
            {
                var surferGridWgs84 = RasterMorphs.GetSurferGridFromRasterStore(rasterStore, ImportCoordinateType.Geographic);

                using (StreamWriter writer = new StreamWriter(filename))
                {
                    writer.Write(surferGridWgs84); 
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem exporting " + filename + Environment.NewLine + ex.Message);
            }
        }
        
        /// <summary>
        /// Renders the raster to a bitmap, encodes it according to the file extension, then writes
        /// the world file once the image stream is closed. Thematic colours are used when
        /// ColorTablesLib reports a valid discrete table; otherwise a continuous colour ramp is
        /// used.
        /// </summary>
        private void SaveImage(RasterStore rasterStore, string filename, CoordinateType coordinateType)
        {
            try
            {
                WriteableBitmap writeableBitmap;
                bool coloursAreThematic = ColorTablesLib.DiscreteColorTablesAreValid(rasterStore);

                if (coloursAreThematic)
                {
                    writeableBitmap = BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore);
                }
                else
                {
                    writeableBitmap = BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore);
                }

                // FileMode.Create replaces an existing image, and FileShare.None blocks other
                // access until the using block ends.
                using (var stream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Lower-casing lets ".PNG" or ".Tif" match the cases below.
                    string extension = System.IO.Path.GetExtension(filename).ToLowerInvariant();

                    System.Windows.Media.Imaging.BitmapEncoder encoder;

                    switch (extension)
                    {
                        case ".gif":
                            encoder = new GifBitmapEncoder();
                            break;

                        case ".png":
                            encoder = new PngBitmapEncoder();
                            break;

                        case ".jpg":
                            // Quality 100 is the top of JpegBitmapEncoder's 1 to 100 range.
                            encoder = new JpegBitmapEncoder();
                            ((JpegBitmapEncoder)encoder).QualityLevel = 100;
                            break;

                        case ".bmp":
                            encoder = new BmpBitmapEncoder();
                            break;

                        case ".tif":
                        case ".tiff":
                            // TIFF output is written uncompressed.
                            encoder = new TiffBitmapEncoder();
                                ((TiffBitmapEncoder)encoder).Compression = TiffCompressOption.None;
                                break;

                        default:
                                MessageBox.Show("Sorry, that file type is not supported!");
                                return;
                    }

                    // Converts to Bgra32 so every encoder receives the same 32-bit pixel format,
                    // whichever BitmapHelpers method produced the bitmap.
                    var source = new FormatConvertedBitmap();

                    source.BeginInit();
                    source.Source = writeableBitmap;
                    source.DestinationFormat = System.Windows.Media.PixelFormats.Bgra32;
                    source.EndInit();

                    // Each file holds one frame.
                    encoder.Frames.Add(BitmapFrame.Create(source));                  
                    encoder.Save(stream);
                }

                // Called after the using block so the image file is closed first; world file
                // errors are reported inside that method.
                SaveImageWorldfile(rasterStore, filename, coordinateType);
                
            }
            catch(Exception ex)
            {
                MessageBox.Show("Looks like there was an error writing this file." + Environment.NewLine + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Writes the six-line world file that places the image on the map. It returns without
        /// writing anything for Geographic.
        /// </summary>
        private void SaveImageWorldfile(RasterStore rasterStore, string filename, CoordinateType coordinateType)
        {
            if(coordinateType == CoordinateType.Geographic)
            {
                //No geographic support at the moment :-(
                return;
            }

            string extension = System.IO.Path.GetExtension(filename).ToLowerInvariant();

            // The sidecar name comes from the image extension, for example "X.png" becomes "X.pgw"
            // and "X.tif" becomes "X.tfw".
            switch (extension)
            {
                case ".gif":
                    filename = Path.ChangeExtension(filename, ".gfw");
                    break;

                case ".png":
                    filename = Path.ChangeExtension(filename, ".pgw");
                    break;

                case ".jpg":
                    filename = Path.ChangeExtension(filename, ".jgw");
                    break;

                case ".bmp":
                    filename = Path.ChangeExtension(filename, ".bpw");
                    break;

                case ".tif":
                case ".tiff":
                    filename = Path.ChangeExtension(filename, ".tfw");
                    break;

                default:
                    MessageBox.Show("Sorry, that file type is not supported!");
                    return;
            }

            // If an old world file cannot be removed, the method stops and tells the user, and the
            // old file stays beside the new image.
            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch(Exception ex)
                {
                    MessageBox.Show("Error: The file " + filename + " already exists and could not be deleted!" + Environment.NewLine + Environment.NewLine +
                        "This may mean that this image will have an incorrect world file associated with it. You should attempt to delete this file manually and then re-export the image." + Environment.NewLine + Environment.NewLine + ex.Message);
                    return;
                }
            }

            var sb = new StringBuilder();
            Size cellSizeM;
            Rect utmEnvelopeM;

            cellSizeM = new Size(rasterStore.CellWidth, rasterStore.CellHeight);
            utmEnvelopeM = rasterStore.Envelope;

            // World file lines in order: pixel width, two rotation terms (0 for a north-up image),
            // pixel height (negative because image rows run downward), then the centre of the
            // top-left pixel. With envelope X 500000, Y 4000000, Height 1000 and 10 m cells, the
            // last two lines are 500005 and 4000995. InvariantCulture keeps '.' as the decimal
            // separator.
            if (coordinateType == CoordinateType.UTM)
            {
                sb.AppendLine(cellSizeM.Width.ToString(CultureInfo.InvariantCulture)); //x size
                sb.AppendLine("0"); //?
                sb.AppendLine("0"); //?
                sb.AppendLine((-1 * cellSizeM.Height).ToString(CultureInfo.InvariantCulture)); //y size
                sb.AppendLine((utmEnvelopeM.X + (cellSizeM.Width / 2)).ToString(CultureInfo.InvariantCulture));
                sb.AppendLine((utmEnvelopeM.Y + utmEnvelopeM.Height - (cellSizeM.Width / 2)).ToString(CultureInfo.InvariantCulture));
            }
            else
            {

                // A zone of -1 stops the method with a message, and no world file is written.
                if (rasterStore.UTMZone == -1)
                {
                    MessageBox.Show("It seems that the bozo who programmed this function neglected to supply a UTM Zone. This is not good as it means you cannot export in geographic coords :-( ");
                    return;
                }

                var conversion = new CoordinateConversion();

                //convert to geographic
                double LatDest1 = 0.0;
                double LonDest1 = 0.0;

                double LatDest2 = 0.0;
                double LonDest2 = 0.0;

                double LatDest3 = 0.0;
                double LonDest3 = 0.0;            

                // Three points are converted: the top-left corner (east, north), the envelope
                // centre (east2, north2), and the centre moved one cell east and one cell north
                // (east3, north3).
                double east =  utmEnvelopeM.X;
                double north = utmEnvelopeM.Y + utmEnvelopeM.Height;

                double east2 = utmEnvelopeM.X + utmEnvelopeM.Width / 2;
                double north2 = utmEnvelopeM.Y + utmEnvelopeM.Height / 2;

                double east3 = east2 + cellSizeM.Width;
                double north3 = north2 + cellSizeM.Height;

                string zoneNS = rasterStore.UTMZone.ToString() + rasterStore.UTMNS;

                // Each call fills the latitude and longitude of one point through its ref
                // parameters.
                conversion.iUTM2LatLon(north2, east2, zoneNS, ref LatDest2, ref LonDest2);

                conversion.iUTM2LatLon(north3, east3, zoneNS, ref LatDest3, ref LonDest3);

                conversion.iUTM2LatLon(north, east, zoneNS, ref LatDest1, ref LonDest1);

                // The differences between the centre and the shifted point give one cell's size in
                // degrees, and Abs keeps both positive. The latitude difference is stored in
                // cellSizeDegreesX and written as the negative y size. The longitude difference is
                // stored in cellSizeDegreesY and written as the x size.
                double cellSizeDegreesX = Math.Abs(LatDest3 - LatDest2);
                double cellSizeDegreesY  = Math.Abs(LonDest3 - LonDest2);

                sb.AppendLine(cellSizeDegreesY.ToString(CultureInfo.InvariantCulture)); //x size
                sb.AppendLine("0"); //?
                sb.AppendLine("0"); //?
                sb.AppendLine((-1 * cellSizeDegreesX).ToString(CultureInfo.InvariantCulture)); //y size
                // Moving the converted top-left corner half a cell right and half a cell down
                // gives the centre of the top-left pixel, as in the last two lines of the UTM
                // branch.
                sb.AppendLine((LonDest1 + cellSizeDegreesY / 2).ToString(CultureInfo.InvariantCulture));
                sb.AppendLine((LatDest1 - cellSizeDegreesX / 2).ToString(CultureInfo.InvariantCulture));
            }

            // Write errors are shown but not rethrown, so the export goes on.
            try { File.WriteAllText(filename, sb.ToString()); }
            catch (Exception ex){ MessageBox.Show("There was an error writing the world file." + Environment.NewLine + ex.Message); }
        }

        /// <summary>
        /// Relies on checkBoxSaveLayerFormat_Checked keeping the list in step with the check boxes.
        /// </summary>
        private bool AtLeastOneExportFormatIsSelected()
        {
            return this.LayersFormatsToExport.Count > 0;
        }

        private bool AtLeastOneLayerIsSelected()
        {
            // Counts the selected keys; Layers must not be null here.
            return this.Layers.Where(l => l.Key.IsSelected).Count() > 0;
        }

        /// <summary>
        /// The value is trimmed before the test, so leading and trailing spaces do not matter here.
        /// An empty or all-space value passes this test and is rejected instead by the Trim length
        /// test in OKCommandCanExecute. ExportLayers uses the untrimmed prefix in file names.
        /// </summary>
        private bool IsValidFilePrefix(string value)
        {
            string filename = value.ToString().Trim();

            bool filenameIsValid = (filename.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);

            return filenameIsValid;
        }


        /// <summary>
        /// Uses the Windows Forms folder browser. TargetFolder changes only on OK, so cancelling
        /// keeps the folder chosen before.
        /// </summary>
        private void buttonChooseTargetFolder_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.TargetFolder = dlg.SelectedPath;
            }
        }        
    }
}
