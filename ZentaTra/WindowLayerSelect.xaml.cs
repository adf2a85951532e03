/*
 * Dialog window around a layer browser control that builds up the list of layers the user has
 * picked. After the window loads, it passes the regex filter, multi-select flag, optional
 * grower/farm/field/season defaults and root folder to the browser. Select and unselect events
 * from the browser add layers to, or remove them from, SelectedMifLayers. The Open command is
 * enabled only while that list is non-empty. Running it raises OnLayerSelectedEvent with the list,
 * clears IsCancelled and closes the window, while Close leaves IsCancelled true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ZentaTra.ComboBrowser;
using MapLib;

namespace ZentaTra
{
    /// <summary>
    /// Interaction logic for WindowLayerSelect.xaml
    /// </summary>
    public partial class WindowLayerSelect : Window
    {
        public delegate void OnLayerSelectedHandler(object sender, List<ILayerPreviewInfo> miflayers);
        public event OnLayerSelectedHandler OnLayerSelectedEvent;

        private string _grower;
        private string _farm;
        private string _field;
        private string _season;

        /// <summary>
        /// WPF shares a reference-type metadata default among every instance, so Loaded gives each
        /// window its own list.
        /// </summary>
        public static readonly DependencyProperty SelectedMifLayersProperty = DependencyProperty.Register("SelectedMifLayers", typeof(List<ILayerPreviewInfo>), typeof(WindowLayerSelect), new UIPropertyMetadata(new List<ILayerPreviewInfo>(), null));
        public List<ILayerPreviewInfo> SelectedMifLayers
        {
            get
            {
                return (List<ILayerPreviewInfo>)GetValue(SelectedMifLayersProperty);
            }
            set
            {
                SetValue(SelectedMifLayersProperty, value);
            }
        }

        public string FilterRegex { get; set; }
        public string RootFolder { get; set; }

        /// <summary>
        /// Stays true unless the Open command runs, so closing the window any other way reads as
        /// cancelled.
        /// </summary>
        private bool _isCancelled = true;
        public bool IsCancelled
        {
            get { return _isCancelled; }
            set { _isCancelled = value; }
        }

        /// <summary>
        /// Empty strings mean no default grower, farm, field or season is passed to the browser.
        /// </summary>
        public WindowLayerSelect(string rootFolder, string filterRegex)
        {
            WindowLayerSelectEx(rootFolder, filterRegex, "", "","","");
        }

        public WindowLayerSelect(string rootFolder, string filterRegex, string grower, string farm, string field, string season)
        {
            WindowLayerSelectEx(rootFolder, filterRegex, grower, farm, field, season);
        }

        /// <summary>
        /// Both constructors go through here, so InitializeComponent runs exactly once. The browser
        /// itself is set up only later, in the Loaded handler.
        /// </summary>
        void WindowLayerSelectEx(string rootFolder, string filterRegex, string grower, string farm, string field, string season)
        {
            InitializeComponent();
            RootFolder = rootFolder;
            FilterRegex = filterRegex;
            _grower = grower;
            _farm = farm;
            _field = field;
            _season = season;
            Loaded += WindowLayerSelect_Loaded;
        }

        /// <summary>
        /// Stamps each layer with the grower and farm currently chosen in the browser. It then adds
        /// the layer unless the list already holds an equal one, so selecting the same layer twice
        /// does not duplicate it.
        /// </summary>
        private void layerBrowser_LayerSelectedEvent(object sender, List<ILayerPreviewInfo> mifLayers)
        {
            if (mifLayers != null)
            {
                foreach (var mifLayer in mifLayers)
                {
                    mifLayer.GrowerName = layerBrowser.SelectedGrower;
                    mifLayer.FarmName = layerBrowser.SelectedFarm;

                    // Add layers to SelectedMifLayers
                    if (SelectedMifLayers == null)
                    {
                        SelectedMifLayers = new List<ILayerPreviewInfo>();
                    }
                    if (!SelectedMifLayers.Contains(mifLayer))
                    {
                        SelectedMifLayers.Add(mifLayer);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the layer only if the list holds one equal to it; an unknown layer is ignored.
        /// </summary>
        private void layerBrowser_LayerUnselectedEvent(object sender, ILayerPreviewInfo mifLayer)
        {
            if (SelectedMifLayers.Contains(mifLayer))
            {
                SelectedMifLayers.Remove(mifLayer);
            }
        }

        /// <summary>
        /// Handlers are attached here rather than in the constructor, so the browser's events reach
        /// this window only after it has loaded.
        /// </summary>
        void WindowLayerSelect_Loaded(object sender, RoutedEventArgs e)
        {
            layerBrowser.LayerSelectedEvent += new ComboBrowser.ComboBrowserOld.LayerSelectedHandler(layerBrowser_LayerSelectedEvent);
            layerBrowser.LayerUnselectedEvent += new ComboBrowser.ComboBrowserOld.LayerUnselectedHandler(layerBrowser_LayerUnselectedEvent);

            layerBrowser.DataLayerRegexPattern = FilterRegex;
            // AllowMultiLayerSelect is read once at load, so changing it afterwards does not reach
            // the browser.
            layerBrowser.AllowMultiLayerSelect = AllowMultiLayerSelect;
            // Defaults are nested: the farm, field and season defaults are applied only when both
            // a grower and a farm were given. The regex and defaults are set before RootFolder, so
            // they are already in place when the root is assigned.
            if (_grower.Length > 0)
            {
                layerBrowser.DefaultGrower = _grower;
                if (_farm.Length > 0)
                {
                    layerBrowser.DefaultFarm = _farm;
                    layerBrowser.DefaultField = _field;
                    layerBrowser.DefaultSeason = _season;
                }
            }

            layerBrowser.RootFolder = RootFolder;
            // Starts each load with an empty selection of its own.
            SelectedMifLayers = new List<ILayerPreviewInfo>();

            // Set the data context for the bindings in the XAML
            DataContext = this;
        }

        #region Event Handling
        private void OpenCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (OnLayerSelectedEvent != null)
            {
                // Passes the live list itself, not a copy, so later changes to it are visible to
                // the handler.
                OnLayerSelectedEvent(this, SelectedMifLayers);
            }
            // Set before Close so that code running once the window has closed sees the selection
            // as accepted.
            IsCancelled = false;
            Close();
        }

        private void OpenCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disables Open until at least one layer has been selected.
            e.CanExecute = (SelectedMifLayers != null && SelectedMifLayers.Count > 0 ? true : false);
        }

        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void CloseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        public static readonly DependencyProperty AllowMultiLayerSelectProperty = DependencyProperty.Register("AllowMultiLayerSelect", typeof(bool), typeof(WindowLayerSelect), new UIPropertyMetadata(false, null));
        public bool AllowMultiLayerSelect
        {
            get
            {
                return (bool)GetValue(AllowMultiLayerSelectProperty);
            }
            set
            {
                SetValue(AllowMultiLayerSelectProperty, value);
            }
        }

        public static readonly DependencyProperty AllowDisplayOfLocationLayersProperty = DependencyProperty.Register("AllowDisplayOfLocationLayers", typeof(bool), typeof(WindowLayerSelect), new UIPropertyMetadata(true, null));
        public bool AllowDisplayOfLocationLayers
        {
            get
            {
                return (bool)GetValue(AllowDisplayOfLocationLayersProperty);
            }
            set
            {
                SetValue(AllowDisplayOfLocationLayersProperty, value);
            }
        }
    }
}
