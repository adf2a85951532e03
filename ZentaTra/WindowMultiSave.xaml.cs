/*
 * A dialog that writes the selected entries of a caller-supplied collection of layer previews and
 * rasters to disk under RootFolder\GrowerName\FarmName\IMAGE. The caller sets Layers and the
 * naming properties. OK runs SaveSelectedLayers, which checks the selection and makes sure the
 * folder exists. It then writes either one multi-channel file for all selected layers or one
 * single-channel file per layer, before the window closes. Separately, the two season properties
 * share a change path that, while SynchronizeSeasons is true, copies SynchronizedSeason into the
 * SeasonName of every layer, selected or not.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MapLib;
using System.IO;

namespace ZentaTra
{
    /// <summary>
    /// Interaction logic for WindowMultiSave.xaml
    /// </summary>
    public partial class WindowMultiSave : Window
    {
        public WindowMultiSave(string nameOfCreatingModule)
        {
            InitializeComponent();
            NameOfCreatingModule = nameOfCreatingModule;
            this.Loaded += new RoutedEventHandler(WindowMultiSave_Loaded);
        }

        void WindowMultiSave_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext is set only once the window has loaded, so bindings resolve against
            // this window's own properties from then on.
            this.DataContext = this;
        }

        private void checkBoxSaveToOneFile_Click(object sender, RoutedEventArgs e)
        {

        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The window closes after every outcome of the save, including the early returns after
            // a warning, so a rejected save requires the dialog to be opened again.
            SaveSelectedLayers();
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonSynchronizeToCurrentYear_Click(object sender, RoutedEventArgs e)
        {
            // This goes through the SynchronizedSeason change callback, so layers are updated only
            // when SynchronizeSeasons is on and the year differs from the current value; WPF
            // raises no change callback when the new value equals the old one.
            SynchronizedSeason = DateTime.Now.Year.ToString();
        }

        #region Dependency Properties

        public static readonly DependencyProperty GrowerNameProperty =
                    DependencyProperty.Register("GrowerName", typeof(string), typeof(WindowMultiSave),
                    new UIPropertyMetadata(string.Empty));
        public string GrowerName
        {
            get { return (string)GetValue(GrowerNameProperty); }
            set { SetValue(GrowerNameProperty, value); }
        }

        public static readonly DependencyProperty FarmNameProperty =
                   DependencyProperty.Register("FarmName", typeof(string), typeof(WindowMultiSave),
                   new UIPropertyMetadata(string.Empty));
        public string FarmName
        {
            get { return (string)GetValue(FarmNameProperty); }
            set { SetValue(FarmNameProperty, value); }
        }

        public static readonly DependencyProperty FieldNameProperty =
                   DependencyProperty.Register("FieldName", typeof(string), typeof(WindowMultiSave),
                   new UIPropertyMetadata(string.Empty));
        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        public static readonly DependencyProperty RootFolderProperty =
                                    DependencyProperty.Register("RootFolder", typeof(string), typeof(WindowMultiSave),
                                    new UIPropertyMetadata(string.Empty));
        public string RootFolder
        {
            get { return (string)GetValue(RootFolderProperty); }
            set { SetValue(RootFolderProperty, value); }
        }

        public static readonly DependencyProperty LayersProperty =
                                            DependencyProperty.Register("Layers", typeof(ObservableCollection<KeyValuePair<ILayerPreviewInfo, RasterStore>>),
                                            typeof(WindowMultiSave),
                                            new UIPropertyMetadata(null));
        /// <summary>
        /// Starts as null. It must be assigned before OK is pressed or seasons are synchronized,
        /// because both of those loops enumerate it directly.
        /// </summary>
        public ObservableCollection<KeyValuePair<ILayerPreviewInfo, RasterStore>> Layers
        {
            get { return (ObservableCollection<KeyValuePair<ILayerPreviewInfo, RasterStore>>)GetValue(LayersProperty); }
            set { SetValue(LayersProperty, value); }
        }


        public static readonly DependencyProperty SynchronizeSeasonsProperty =
            DependencyProperty.Register("SynchronizeSeasons", typeof(bool), typeof(WindowMultiSave),
                new FrameworkPropertyMetadata(false,
                    OnSynchronizeSeasonsPropertyChanged));
        public bool SynchronizeSeasons
        {
            get { return (bool)GetValue(SynchronizeSeasonsProperty); }
            set { SetValue(SynchronizeSeasonsProperty, value); }
        }
        /// <summary>
        /// Turning synchronization on copies the current SynchronizedSeason at once. Turning it off
        /// calls the same method, which then does nothing, so layers keep the season already copied
        /// to them.
        /// </summary>
        public static void OnSynchronizeSeasonsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowMultiSave)d).SetSynchronizedSeason();
        }

        public static readonly DependencyProperty SynchronizedSeasonProperty =
                        DependencyProperty.Register("SynchronizedSeason",
                        typeof(string), typeof(WindowMultiSave),
                        new FrameworkPropertyMetadata(
                            "",
                            OnSynchronizedSeasonPropertyChanged));
        public string SynchronizedSeason
        {
            get { return (string)GetValue(SynchronizedSeasonProperty); }
            set { SetValue(SynchronizedSeasonProperty, value); }
        }
        public static void OnSynchronizedSeasonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowMultiSave)d).SetSynchronizedSeason();
        }


        /// <summary>
        /// A plain CLR property, not a dependency property; it is passed only to single-channel
        /// file creation.
        /// </summary>
        public string NameOfCreatingModule { get; set; }

        #endregion Dependency Properties

        #region Utilities

        private void SaveSelectedLayers()
        {
            // Selected layers are counted first because the count decides which save mode runs;
            // with none selected, nothing is written.
            int layerCount = 0;
            foreach (KeyValuePair<ILayerPreviewInfo, RasterStore> o in Layers)
            {
                if (o.Key.IsSelected)
                    layerCount++;
            }
            if (layerCount == 0)
            {
                MessageBox.Show("You goose. You don't have any layers selected.");
                return;
            }
            // Per-layer names are needed whenever the single-file mode will run: when only one
            // layer is selected, or when the checkbox is unchecked or indeterminate (IsChecked ==
            // true treats null as false). DateTime.Now is read once for each layer, so layers
            // named across a second boundary get different timestamps.
            if (!(layerCount > 1 && this.checkBoxSaveToOneFile.IsChecked == true))
            {
                //build file names for single data layers
                foreach (KeyValuePair<ILayerPreviewInfo, RasterStore> o in Layers)
                {
                    if (o.Key.IsSelected)
                    {
                        o.Key.Filename = FieldName + "_" + o.Key.LayerName + " Surface Created " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".DDS_MIF";
                        // The name is assigned before this check, so layers earlier in the
                        // collection keep their new Filename when a later one stops the save. The
                        // return comes before the folder check, so no file is written.
                        if (o.Key.LayerName.Length == 0)
                        {
                            MessageBox.Show("You are missing a layer name");
                            return;
                        }
                    }
                }
            }

            // Each part is joined with backslashes exactly as given.
            string targetPath = RootFolder + "\\" + GrowerName + "\\" + FarmName + "\\" + "IMAGE";
            if (!Directory.Exists(targetPath))
            {
                // Answering No, or a failed CreateDirectory, ends the save with nothing written.
                if (MessageBox.Show("The following location does not exist. Do you want to create it now?",
                        "Saving issue...", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        Directory.CreateDirectory(targetPath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Sorry. The directory " + targetPath + " could not be created. Nothing was saved." + Environment.NewLine + ex.Message);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Ok. Nothing was saved.");
                    return;
                }
            }

            if (layerCount > 1 && checkBoxSaveToOneFile.IsChecked == true)
            {
                // Parallel lists with one entry per selected layer in collection order, so index i
                // in each list describes the same raster; the loads and area-per-load entries are
                // empty strings.
                List<RasterStore> selectedLayers = new List<RasterStore>();
                List<string> fields = new List<string>();
                List<string> loads = new List<string>();
                List<string> areaPerLoads = new List<string>();
                List<string> layerNames = new List<string>();
                List<string> seasonNames = new List<string>();
                foreach (KeyValuePair<ILayerPreviewInfo, RasterStore> o in Layers)
                {
                    if (o.Key.IsSelected)
                    {
                        selectedLayers.Add(o.Value);
                        fields.Add(FieldName);
                        loads.Add("");
                        areaPerLoads.Add("");
                        layerNames.Add(o.Key.LayerName);
                        seasonNames.Add(o.Key.SeasonName);
                    }
                }

                // In this mode the layers' own Filename values are not used; the single file is
                // named after FieldName alone, with one timestamp.
                string fileName = "MultiLayer Surface for " + FieldName + " Created " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".DDS_MIF";
                CreateNewMultiChannelFile.Create(Path.Combine(targetPath, fileName), selectedLayers, fields, loads, areaPerLoads, layerNames, seasonNames,
                    "Surfactant", "");
                MessageBox.Show("MultiLayer Surface for " + FieldName + " exported!" + Environment.NewLine + Path.Combine(targetPath, fileName));
            }
            else
            {
                List<string> savedLayerNames = new List<string>();
                foreach (KeyValuePair<ILayerPreviewInfo, RasterStore> o in Layers)
                {
                    if (o.Key.IsSelected)
                    {
                        // Each layer uses the Filename set by the naming loop above. Files are
                        // written one at a time, so if a Create call throws, the files written
                        // before it remain on disk.
                        CreateNewSingleChannelFile.Create(Path.Combine(targetPath, o.Key.Filename), o.Value, FieldName, o.Key.LayerName, o.Key.SeasonName, NameOfCreatingModule);
                        savedLayerNames.Add(o.Key.LayerName);
                    }
                }

                StringBuilder sb = new StringBuilder();
                foreach (string layerName in savedLayerNames)
                {
                    sb.AppendLine(layerName);
                }
                MessageBox.Show("Layers exported!" + Environment.NewLine + sb.ToString());
            }
        }

        private void SetSynchronizedSeason()
        {
            if (SynchronizeSeasons)
            {
                // Overwrites whatever season each layer held before.
                foreach (KeyValuePair<ILayerPreviewInfo, RasterStore> ls in Layers)
                {
                    ls.Key.SeasonName = SynchronizedSeason;
                }
            }
        }

        #endregion Utilities
    }
}
