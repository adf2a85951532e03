/*
 * Hosts a map panel that loads one or more raster layers, draws them as a "base" layer, and
 * overlays a derived "morph" layer built from them. There are three raster stores: raw (as
 * loaded), processed (after smoothing or resampling) and morphed (what the overlay shows).
 * UpdateMorph always works from the processed store when one exists and from the raw store
 * otherwise. The morph is built either inline or on a BackgroundWorker, based on MorphType. Every
 * path ends by assigning MorphedRasterStore, whose change callback redraws the overlay and raises
 * MorphLayerChangedEvent. Dependency-property callbacks push changes to the map, the region
 * selector and listeners, so setting a property is often enough to trigger a redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CommonLib.HelperCode;
using CommonWindows;
using CommonWindows.HelperCode;

using ControlTordaraLayerBrowser;
using ControlRegionSelector;
using ExpressionEvaluation;

using Mapper;
using Mapper.HelperCode;
using MapLib;
using TordaraDdsMifConversions;
using ZentaTra;

namespace ControlMapMorpher
{
    public partial class ctrlMapMorpher : UserControl
    {
        /// <summary>
        /// Signature shared by the three layer-change events. Each event is raised with an empty
        /// EventArgs after the matching store property changes.
        /// </summary>
        public delegate void LayerChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised from the raw-store change callback, including when RemoveLayer clears the raw
        /// store to null.
        /// </summary>
        public event LayerChangedHandler BaseLayerChangedEvent;
        /// <summary>
        /// Raised from the processed-store change callback. The smoothing and resampling handlers
        /// also call that callback directly, so this event can fire twice for one change.
        /// </summary>
        public event LayerChangedHandler ProcessedLayerChangedEvent;
        /// <summary>
        /// Raised after the morph layer has been redrawn or deleted. It fires before NoMorph is
        /// updated, so handlers still see the previous NoMorph value.
        /// </summary>
        public event LayerChangedHandler MorphLayerChangedEvent;
        /// <summary>
        /// Forwarded from the region selector once SelectedBitArray has been copied. Listeners can
        /// therefore read the new selection straight away.
        /// </summary>
        public event EventHandler SelectionChangedEvent;

        /// <summary>
        /// Morph type to restore after zone or class layers forced ViewRawData. It is captured only
        /// when it is null, so the first forced switch is kept. It is never cleared, so every later
        /// non-zone load restores that same type.
        /// </summary>
        MorphTypes? _revertBackToOriginalMorphType = null;

        /// <summary>
        /// Binds the XAML to this control's own dependency properties, gives the region selector
        /// the map to draw on, and subscribes to map mouse events that drive the cursor readout.
        /// </summary>
        public ctrlMapMorpher()
        {
            InitializeComponent();

            // Setting DataContext to the control itself lets the XAML bind directly to properties
            // such as CursorLocation and NoMorph.
            DataContext = this;

            Loaded += ctrlMapMorpher_Loaded;
            // The region selector needs the map control to draw its selections and convert
            // coordinates. It is wired before any layer is loaded.
            this.regionSelectorTool.MapControl = this.mapper;
            this.mapper.OnMouseMoveEvent += new MapControl.OnMouseMoveHandler(mapper_OnMouseMoveEvent);
            this.mapper.OnMouseLeaveEvent += new MapControl.OnMouseLeaveHandler(mapper_OnMouseLeaveEvent);
        }
        #region Sensing mouse action over mapper panel
        /// <summary>
        /// The cursor readout panel sits over the map and would otherwise take these mouse events.
        /// Each handler here re-raises the same event args on the mapper, so panning, zooming and
        /// selecting keep working while the pointer is over the panel.
        /// </summary>
        private void stackPanelMapperCursor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseEnter(object sender, MouseEventArgs e)
        {
            mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseLeave(object sender, MouseEventArgs e)
        {
            mapper.RaiseEvent(e);
        }

        private void stackPanelMapperCursor_MouseMove(object sender, MouseEventArgs e)
        {
            mapper.RaiseEvent(e);
        }
        #endregion
        #region Loaded
        /// <summary>
        /// Subscribed in the constructor. It has no body, so loading the control does nothing
        /// extra.
        /// </summary>
        private void ctrlMapMorpher_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region Handle Selection Change
        /// <summary>
        /// Copies the region selector's current bit array into SelectedBitArray before raising
        /// SelectionChangedEvent. Subscribers then read a value that is already up to date.
        /// </summary>
        private void regionSelectorTool_SelectionChangedEvent(object sender, EventArgs e)
        {
            this.SelectedBitArray = this.regionSelectorTool.SelectedBitArray;
            if (SelectionChangedEvent != null)
            {
                SelectionChangedEvent(this, new EventArgs());
            }
        }
        #endregion

        #region Map
        /// <summary>
        /// Fills the cursor readout for a map point given in real (UTM) coordinates. It hides the
        /// panel when no raw layer is loaded.
        /// </summary>
        public void SetLocationView(Point location)
        {
            if (this.RawRasterStore != null)
            {
                this.stackPanelMapperCursor.Visibility = System.Windows.Visibility.Visible;

                // With ShowCoordsAsUtm off (the default), the point is converted to
                // latitude/longitude. The zone argument is built from the raw store's UTMZone and
                // UTMNS combined with +.
                if (ShowCoordsAsUtm)
                {
                    this.CursorLocation = location;
                }
                else
                {
                    CursorLocation = CommonLib.HelperCode.CoordsConvert.ConvertUtmToLl(location, this.RawRasterStore.UTMZone + this.RawRasterStore.UTMNS);
                }

                // The displayed value comes from the processed store if one exists, otherwise from
                // the raw store. This matches the store that the morph is built from.
                this.CursorRawValue = RasterMorphs.GetRasterDisplayValue((this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore), location);

                // With no morph, the calculated value is cleared so a stale reading is not left on
                // screen.
                if (this.MorphedRasterStore == null)
                {
                    this.CursorCalcValue = string.Empty;
                }
                else
                {
                    this.CursorCalcValue = RasterMorphs.GetRasterDisplayValue(this.MorphedRasterStore, location);
                }
            }
            else
            {
                this.stackPanelMapperCursor.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Map mouse move arrives with both screen and real coordinates. Only the real location is
        /// passed on, because the raster lookups work in map units.
        /// </summary>
        private void mapper_OnMouseMoveEvent(object sender, MapControl.OnMouseMoveEventArgs e)
        {
            if (this.RawRasterStore == null)
            {
                this.stackPanelMapperCursor.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                SetLocationView(e.location_Real);
            }
        }

        /// <summary>
        /// Leaving the map to move onto the readout panel also raises this event. Checking
        /// IsMouseOver keeps the panel visible in that case and hides it only when the pointer has
        /// really left.
        /// </summary>
        private void mapper_OnMouseLeaveEvent(object sender, MouseEventArgs e)
        {
            if (!this.stackPanelMapperCursor.IsMouseOver)
            {
                this.stackPanelMapperCursor.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Lets a host show or hide the readout panel directly. A later mouse move or leave can
        /// change it again.
        /// </summary>
        public void ShowCursorPositionDetails(bool yes)
        {
            if (yes)
            {
                this.stackPanelMapperCursor.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.stackPanelMapperCursor.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        #endregion

        #region Public Properties
        #region controls
        /// <summary>
        /// Exposes the inner map control. The cast is an as-cast, so a non-MapControl would give
        /// null.
        /// </summary>
        public MapControl Map
        {
            get
            {
                return this.mapper as MapControl;
            }
        }

        /// <summary>
        /// Free-text name of this instance, empty by default. Nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty MapMorpherNameProperty =
            DependencyProperty.Register("MapMorpherName", typeof(String), typeof(ctrlMapMorpher), new UIPropertyMetadata(String.Empty));
        public string MapMorpherName
        {
            get { return (string)this.GetValue(MapMorpherNameProperty); }
            set { this.SetValue(MapMorpherNameProperty, value); }
        }
        #endregion

        #region selecting and loading a visualization
        /// <summary>
        /// Regex text passed to the layer selection window as its layer filter. An empty string is
        /// passed through unchanged.
        /// </summary>
        public static readonly DependencyProperty LayerFilterRegexProperty =
            DependencyProperty.Register("LayerFilterRegex", typeof(String), typeof(ctrlMapMorpher), new UIPropertyMetadata(String.Empty));
        public string LayerFilterRegex
        {
            get { return (string)this.GetValue(LayerFilterRegexProperty); }
            set { this.SetValue(LayerFilterRegexProperty, value); }
        }

        /// <summary>
        /// Grower, farm and field names pre-fill the layer selection window. They are updated from
        /// the chosen layers and then written back to Settings after each successful load.
        /// </summary>
        public static readonly DependencyProperty GrowerNameProperty =
            DependencyProperty.Register("GrowerName", typeof(String), typeof(ctrlMapMorpher), new UIPropertyMetadata(String.Empty));
        public string GrowerName
        {
            get { return (string)this.GetValue(GrowerNameProperty); }
            set { this.SetValue(GrowerNameProperty, value); }
        }

        public static readonly DependencyProperty FarmNameProperty =
            DependencyProperty.Register("FarmName", typeof(String), typeof(ctrlMapMorpher), new UIPropertyMetadata(String.Empty));
        public string FarmName
        {
            get { return (string)this.GetValue(FarmNameProperty); }
            set { this.SetValue(FarmNameProperty, value); }
        }

        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register("FieldName", typeof(String), typeof(ctrlMapMorpher), new UIPropertyMetadata(String.Empty));
        public string FieldName
        {
            get { return (string)this.GetValue(FieldNameProperty); }
            set { this.SetValue(FieldNameProperty, value); }
        }

        /// <summary>
        /// Season of the selected layer, or "Multi seasons" when several layers from different
        /// seasons are joined.
        /// </summary>
        public static readonly DependencyProperty SeasonNameProperty =
            DependencyProperty.Register("SeasonName", typeof(String), typeof(ctrlMapMorpher), new UIPropertyMetadata(String.Empty));
        public string SeasonName
        {
            get { return (string)this.GetValue(SeasonNameProperty); }
            set { this.SetValue(SeasonNameProperty, value); }
        }

        /// <summary>
        /// Layer name of the selection, or "Multi layer types". It is also the first part of the
        /// file name when the map snapshot is saved.
        /// </summary>
        public static readonly DependencyProperty LayerNameProperty =
            DependencyProperty.Register("LayerName", typeof(String), typeof(ctrlMapMorpher), new UIPropertyMetadata(String.Empty));
        public string LayerName
        {
            get { return (string)this.GetValue(LayerNameProperty); }
            set { this.SetValue(LayerNameProperty, value); }
        }

        /// <summary>
        /// Shared application settings. They are required before a layer can be selected or
        /// classification defaults built, because both read from Settings without a null check.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(GlobalProperties), typeof(ctrlMapMorpher),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSettingsPropertyChanged)));

        public GlobalProperties Settings
        {
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }
        /// <summary>
        /// Static dependency-property callback that forwards to the instance method on the changed
        /// control.
        /// </summary>
        public static void OnSettingsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ctrlMapMorpher).OnSettingsPropertyChangedEvent();
        }
        /// <summary>
        /// Passes the new settings to the region selector and copies only the non-empty last-used
        /// names. An empty saved value therefore leaves the current name as it is.
        /// </summary>
        private void OnSettingsPropertyChangedEvent()
        {
            // any items that need setting to the changed settings values go here
            this.regionSelectorTool.Settings = Settings;
            if (Settings.LastGrower.Length > 0)
            {
                GrowerName = Settings.LastGrower;
            }
            if (Settings.LastFarm.Length > 0)
            {
                FarmName = Settings.LastFarm;
            }
            if (Settings.LastField.Length > 0)
            {
                FieldName = Settings.LastField;
            }
        }
        #endregion

        #region reclassing..
        /// <summary>
        /// Builds fresh classification settings from the defaults in Settings. The
        /// standard-deviation interval is fixed at 1.0, and one default class count is used for
        /// both equal-area and equal-interval. Class breaks are not set here, so SetupClassBreaks
        /// works them out from the data on next use.
        /// </summary>
        void InitializeLocalClassificationSettings()
        {
            this.LocalClassificationSettings = new ClassificationSettings();

            // SET DEFAULTS
            this.LocalClassificationSettings.ClassificationMethod = Settings.DefaultClassificationMethod;
            this.LocalClassificationSettings.IntervalForStdDev = 1.0;
            this.LocalClassificationSettings.NumClassesForEqualArea = Settings.DefaultNumberOfClasses;
            this.LocalClassificationSettings.NumClassesForEqualInterval = Settings.DefaultNumberOfClasses;
            this.LocalClassificationSettings.RemoveSmallZones = Settings.RemoveSmallZones;
            this.LocalClassificationSettings.MinimumZoneSize = Settings.MinimumZoneSize;
        }

        /// <summary>
        /// Classification state kept across morph rebuilds. The SingleZone and Classified set-up
        /// methods create it when it is null. The classify window's apply and cancel handlers
        /// replace it, and RemoveLayer resets it.
        /// </summary>
        public ClassificationSettings LocalClassificationSettings { get; set; }

        /// <summary>
        /// Zone ranges derived from LocalClassificationSettings on each classified or single-zone
        /// rebuild. The single-zone workers read entry 1 of this list.
        /// </summary>
        public List<Point> ClassifiedZones { get; set; }
        #endregion

        #region raw raster
        /// <summary>
        /// Store exactly as loaded or joined from disk. Its change callback updates the region
        /// selector and raises BaseLayerChangedEvent; it does not redraw the map itself.
        /// </summary>
        public static readonly DependencyProperty RawRasterStoreProperty =
            DependencyProperty.Register("RawRasterStore", typeof(RasterStore), typeof(ctrlMapMorpher),
                 new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnRawChanged)));
        public RasterStore RawRasterStore
        {
            get { return (RasterStore)GetValue(RawRasterStoreProperty); }
            set { SetValue(RawRasterStoreProperty, value); }
        }
        public static void OnRawChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ctrlMapMorpher).OnRawChangedEvent();
        }
        /// <summary>
        /// The region selector always works on the processed store when one exists. A raw change
        /// still re-points it, because the processed store may be null.
        /// </summary>
        private void OnRawChangedEvent()
        {
            this.regionSelectorTool.CurrentRasterStore = this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore;
            if (BaseLayerChangedEvent != null)
            {
                BaseLayerChangedEvent(this, new EventArgs());
            }
        }
        #endregion

        #region processed raster
        /// <summary>
        /// Result of smoothing or resampling. When it is non-null, it replaces the raw store as the
        /// source for the readout, the region selector, classification and morphs.
        /// </summary>
        public static readonly DependencyProperty ProcessedRasterStoreProperty =
            DependencyProperty.Register("ProcessedRasterStore", typeof(RasterStore), typeof(ctrlMapMorpher),
                 new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnProcessedChanged)));
        public RasterStore ProcessedRasterStore
        {
            get { return (RasterStore)GetValue(ProcessedRasterStoreProperty); }
            set { SetValue(ProcessedRasterStoreProperty, value); }
        }
        public static void OnProcessedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ctrlMapMorpher).OnProcessedChangedEvent();
        }
        /// <summary>
        /// Re-points the region selector and notifies listeners. The processing handlers also call
        /// it directly, because WPF skips the property callback when the same reference is assigned
        /// again.
        /// </summary>
        private void OnProcessedChangedEvent()
        {
            this.regionSelectorTool.CurrentRasterStore = this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore;
            if (ProcessedLayerChangedEvent != null)
            {
                ProcessedLayerChangedEvent(this, new EventArgs());
            }
        }
        #endregion

        #region raster to display
        /// <summary>
        /// Store shown as the "morph" overlay. Setting it, even to null, redraws or deletes that
        /// layer through the change callback.
        /// </summary>
        public static readonly DependencyProperty MorphedRasterStoreProperty =
            DependencyProperty.Register("MorphedRasterStore", typeof(RasterStore), typeof(ctrlMapMorpher),
                 new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnMorphChanged)));
        public RasterStore MorphedRasterStore
        {
            get { return (RasterStore)GetValue(MorphedRasterStoreProperty); }
            set { SetValue(MorphedRasterStoreProperty, value); }
        }
        public static void OnMorphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ctrlMapMorpher).OnMorphLayerChangedEvent();
        }
        /// <summary>
        /// Prepares and draws the morph layer. When the store carries a discrete color-table list,
        /// a continuous table is first built from it. The store is also renamed "morph". In
        /// ViewRawData mode this store is the base store object itself, so that object is renamed
        /// and recolored too.
        /// </summary>
        private void OnMorphLayerChangedEvent()
        {
            if (this.MorphedRasterStore != null)
            {
                if (this.MorphedRasterStore.ColorTableList != null && this.MorphedRasterStore.ColorTableList.Count > 0)
                {
                    this.MorphedRasterStore.ContinuousColorTable = ColorTablesLib.CreateContinuousColorTablesFromColorTableList(MorphedRasterStore);
                }

                this.MorphedRasterStore.RasterName = "morph";
            }

            // A null store makes AddRasterToMap delete the "morph" layer, so clearing the morph
            // also removes it from the map.
            AddMorphedRaster();
            if (MorphLayerChangedEvent != null)
            {
                MorphLayerChangedEvent(this, new EventArgs());
            }

            // NoMorph is set last, after listeners have already been told about the layer change.
            this.NoMorph = (this.MorphedRasterStore == null);
        }
        #endregion

        #region No morph
        /// <summary>
        /// True while there is no morph store; the default is true. The formula button uses it to
        /// choose between asking for a formula and clearing one.
        /// </summary>
        public static readonly DependencyProperty NoMorphProperty =
            DependencyProperty.Register("NoMorph", typeof(bool), typeof(ctrlMapMorpher), new UIPropertyMetadata(true));
        public bool NoMorph
        {
            get { return (bool)this.GetValue(NoMorphProperty); }
            set { this.SetValue(NoMorphProperty, value); }
        }
        #endregion

        #region ShowMorph
        /// <summary>
        /// Toggled by the show/hide button. Its callback maps true to opacity 1.0 and false to 0.0
        /// instead of removing the layer.
        /// </summary>
        public static readonly DependencyProperty ShowMorphProperty =
            DependencyProperty.Register("ShowMorph", typeof(bool), typeof(ctrlMapMorpher),
                                        new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnShowMorphChanged)));
        public bool ShowMorph
        {
            get { return (bool)GetValue(ShowMorphProperty); }
            set { SetValue(ShowMorphProperty, value); }
        }
        public static void OnShowMorphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ctrlMapMorpher).ShowHideMorph();
        }
        #endregion

        #region morph opacity
        /// <summary>
        /// Opacity of the "morph" map layer, 1.0 by default. It is applied on every change and
        /// again each time the morph layer is redrawn.
        /// </summary>
        public static readonly DependencyProperty MorphOpacityProperty =
            DependencyProperty.Register("MorphOpacity", typeof(double), typeof(ctrlMapMorpher),
                new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnMorphOpacityChanged)));

        public double MorphOpacity
        {
            get { return (Double)GetValue(MorphOpacityProperty); }
            set { SetValue(MorphOpacityProperty, value); }
        }

        public static void OnMorphOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ctrlMapMorpher).SetMorphOpacity();
        }
        #endregion

        #region Cursor location..
        /// <summary>
        /// When false, the cursor position is shown as latitude/longitude converted from UTM. When
        /// true, the map's UTM point is shown as is.
        /// </summary>
        public static readonly DependencyProperty ShowCoordsAsUtmProperty =
            DependencyProperty.Register("ShowCoordsAsUtm", typeof(bool), typeof(ctrlMapMorpher), new UIPropertyMetadata(false));

        public bool ShowCoordsAsUtm
        {
            get { return (bool)this.GetValue(ShowCoordsAsUtmProperty); }
            set { this.SetValue(ShowCoordsAsUtmProperty, value); }
        }

        /// <summary>
        /// Last cursor position shown in the readout, in whichever coordinate system
        /// ShowCoordsAsUtm selects.
        /// </summary>
        public static readonly DependencyProperty CursorLocationProperty =
            DependencyProperty.Register("CursorLocation", typeof(Point), typeof(ctrlMapMorpher), new UIPropertyMetadata(new Point(0, 0)));

        public Point CursorLocation
        {
            get { return (Point)this.GetValue(CursorLocationProperty); }
            set { this.SetValue(CursorLocationProperty, value); }
        }

        /// <summary>
        /// Formatted value at the cursor, read from the processed store, or from the raw store when
        /// there is no processed store.
        /// </summary>
        public static readonly DependencyProperty CursorRawValueProperty =
             DependencyProperty.Register("CursorRawValue", typeof(string), typeof(ctrlMapMorpher), new UIPropertyMetadata(String.Empty));

        public string CursorRawValue
        {
            get { return (string)this.GetValue(CursorRawValueProperty); }
            set { this.SetValue(CursorRawValueProperty, value); }
        }

        /// <summary>
        /// Formatted morph value at the cursor. It is an empty string whenever there is no morph
        /// store.
        /// </summary>
        public static readonly DependencyProperty CursorCalcValueProperty =
             DependencyProperty.Register("CursorCalcValue", typeof(string), typeof(ctrlMapMorpher), new UIPropertyMetadata(String.Empty));

        public string CursorCalcValue
        {
            get { return (string)this.GetValue(CursorCalcValueProperty); }
            set { this.SetValue(CursorCalcValueProperty, value); }
        }

        /// <summary>
        /// Gives hosts direct access to the readout panel.
        /// </summary>
        public StackPanel StackPanelMapperCursor { get { return stackPanelMapperCursor; } }
        #endregion

        #region Morph Controls
        /// <summary>
        /// Chooses how the morph is built, with ViewRawData as the default. Each change runs
        /// UpdateMorph, which does nothing until a raw store is loaded and the map has at least one
        /// raster layer.
        /// </summary>
        public static readonly DependencyProperty MorphTypeProperty =
            DependencyProperty.Register("MorphType", typeof(MorphTypes), typeof(ctrlMapMorpher),
                new FrameworkPropertyMetadata(MorphTypes.ViewRawData, new PropertyChangedCallback(OnMorphTypeChanged)));
        public MorphTypes MorphType
        {
            get { return (MorphTypes)GetValue(MorphTypeProperty); }
            set { SetValue(MorphTypeProperty, value); }
        }
        /// <summary>
        /// Forwards the change to UpdateMorph on the owning control.
        /// </summary>
        public static void OnMorphTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                (d as ctrlMapMorpher).UpdateMorph();
            }
        }

        /// <summary>
        /// Formula text for the Formula morph type. Bracketed tokens such as [value] or [mean] are
        /// resolved in ApplyFormula. Changing the text rebuilds the morph.
        /// </summary>
        public static readonly DependencyProperty FormulaProperty =
            DependencyProperty.Register("Formula", typeof(string), typeof(ctrlMapMorpher),
                new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnFormulaChanged)));
        public string Formula
        {
            get { return (string)GetValue(FormulaProperty); }
            set { SetValue(FormulaProperty, value); }
        }
        public static void OnFormulaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                (d as ctrlMapMorpher).UpdateMorph();
            }
        }

        /// <summary>
        /// False while the loaded layers are all zone or class layers; the layer-selection handler
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty AllowMorphingProperty =
            DependencyProperty.Register("AllowMorphing", typeof(bool), typeof(ctrlMapMorpher), new UIPropertyMetadata(true));

        public bool AllowMorphing
        {
            get { return (bool)this.GetValue(AllowMorphingProperty); }
            set { this.SetValue(AllowMorphingProperty, value); }
        }
        #endregion
        #region Classification
        /// <summary>
        /// Registered with a default of false and read only through bindings, if at all.
        /// </summary>
        public static readonly DependencyProperty AllowManualClassificationProperty =
            DependencyProperty.Register("AllowManualClassification", typeof(bool), typeof(ctrlMapMorpher), new UIPropertyMetadata(false));

        public bool AllowManualClassification
        {
            get { return (bool)this.GetValue(AllowManualClassificationProperty); }
            set { this.SetValue(AllowManualClassificationProperty, value); }
        }
        /// <summary>
        /// Copied into the classify window before it is shown, to control whether the
        /// classification method can be changed there.
        /// </summary>
        public static readonly DependencyProperty AllowManualChangeOfClassificationMethodProperty =
            DependencyProperty.Register("AllowManualChangeOfClassificationMethod", typeof(bool), typeof(ctrlMapMorpher), new UIPropertyMetadata(true));

        public bool AllowManualChangeOfClassificationMethod
        {
            get { return (bool)this.GetValue(AllowManualChangeOfClassificationMethodProperty); }
            set { this.SetValue(AllowManualChangeOfClassificationMethodProperty, value); }
        }
        /// <summary>
        /// Copied into the classify window, to control whether class breaks can be added or removed
        /// by hand.
        /// </summary>
        public static readonly DependencyProperty AllowManualAdditionAndSubtractionOfClassBreaksProperty =
            DependencyProperty.Register("AllowManualAdditionAndSubtractionOfClassBreaks", typeof(bool), typeof(ctrlMapMorpher), new UIPropertyMetadata(true));

        public bool AllowManualAdditionAndSubtractionOfClassBreaks
        {
            get { return (bool)this.GetValue(AllowManualAdditionAndSubtractionOfClassBreaksProperty); }
            set { this.SetValue(AllowManualAdditionAndSubtractionOfClassBreaksProperty, value); }
        }
        #endregion

        #region Select zones ..
        #region RegionSelectorTool
        /// <summary>
        /// Exposes the embedded region selector. The constructor has already connected it to the
        /// map.
        /// </summary>
        public ctrlRegionSelector RegionSelectorTool { get { return this.regionSelectorTool; } }
        #endregion

        #region AllowRegionSelection
        /// <summary>
        /// Registered with a default of false; no code in this class reads it.
        /// </summary>
        public static readonly DependencyProperty AllowRegionSelectionProperty =
            DependencyProperty.Register("AllowRegionSelection", typeof(bool), typeof(ctrlMapMorpher),
                                        new UIPropertyMetadata(false));
        public bool AllowRegionSelection
        {
            get { return (bool)GetValue(AllowRegionSelectionProperty); }
            set { SetValue(AllowRegionSelectionProperty, value); }
        }
        #endregion

        #region SelectedBitArray
        /// <summary>
        /// Bit mask of the selected region, copied from the region selector on each selection
        /// change. It stays null until the first selection.
        /// </summary>
        public static readonly DependencyProperty SelectedBitArrayProperty =
            DependencyProperty.Register("SelectedBitArray", typeof(BitArray), typeof(ctrlMapMorpher), new UIPropertyMetadata(null));

        public BitArray SelectedBitArray
        {
            get { return (BitArray)GetValue(SelectedBitArrayProperty); }
            set { SetValue(SelectedBitArrayProperty, value); }
        }
        #endregion
        #endregion

        #endregion

        #region Control Event Handlers
        /// <summary>
        /// Maps each toolbar button to a map action. Some buttons change the cursor mode and others
        /// run a one-off command; tool types without a case do nothing.
        /// </summary>
        private void mappertoolbar_ToolClickedEvent(object sender, MapperToolbar.ToolClickEventArgs e)
        {
            switch (e.Tool)
            {
                case MapperToolbar.ToolTypes.PAN:
                    {
                        this.mapper.TypeOfCursor = MappingCursorType.PAN;
                        break;
                    }
                case MapperToolbar.ToolTypes.RECTANGLEZOOMIN:
                    {
                        this.mapper.TypeOfCursor = Mapper.HelperCode.MappingCursorType.ZOOM_IN;
                        break;
                    }
                case MapperToolbar.ToolTypes.RECTANGLEZOOMOUT:
                    {
                        this.mapper.TypeOfCursor = MappingCursorType.ZOOM_OUT;
                        break;
                    }
                case MapperToolbar.ToolTypes.REGION_SELECTOR:
                    {
                        this.mapper.TypeOfCursor = MappingCursorType.SELECT;
                        break;
                    }
                case MapperToolbar.ToolTypes.FULLEXTENT:
                    {
                        this.mapper.ZoomToFullExtent();
                        break;
                    }
                case MapperToolbar.ToolTypes.CENTERZOOM:
                    {
                        // The center-zoom button only toggles the crosshairs on and off.
                        this.mapper.ShowCrosshairs = !this.mapper.ShowCrosshairs;
                        break;
                    }
                case MapperToolbar.ToolTypes.SAVE_IMAGE:
                    {
                        // The snapshot is named from the layer name, a space and the field name.
                        // With multiple fields that becomes "... Multi fields".
                        mapper.SaveGeoreferencedSnapShot(this.LayerName + " " + this.FieldName);
                        break;
                    }
                case MapperToolbar.ToolTypes.GOOGLE_EARTH:
                    {
                        this.mapper.ExportKmz();
                        break;
                    }
                case MapperToolbar.ToolTypes.MEASURE_DISTANCE:
                    {
                        this.mapper.TypeOfCursor = MappingCursorType.MEASURE;
                        break;
                    }
                case MapperToolbar.ToolTypes.SHOWHIDE_LAYERWINDOW:
                    {
                        this.mapper.ToggleLayerWindow();
                        break;
                    }
                case MapperToolbar.ToolTypes.ROTATE_MAP:
                    {
                        // Each click rotates the map by another 90 degrees, with the angle
                        // arithmetic done by UnitConversions.AngleAdd.
                        this.mapper.MapRotation = UnitConversions.AngleAdd(this.mapper.MapRotation, 90);
                        break;
                    }
            }
        }
        #endregion

        #region Layer Selection stuff
        /// <summary>
        /// Works as a toggle. With a layer loaded, it unloads everything. Otherwise it opens the
        /// layer selection window, which calls back into Layer_OnLayerSelectedEvent.
        /// </summary>
        private void buttonSelectLayer_Click(object sender, RoutedEventArgs e)
        {
            if (this.RawRasterStore != null)
            {
                RemoveLayer();
            }
            else
            {
                // cheesy way to work for first time over around saving grower  name customer level bla bla bla...
                if (this.GrowerName.Length == 0 && this.Settings.LastGrower.Length > 0)
                {
                    // Until a grower has been set on this control, the names saved in Settings are
                    // used so the window opens on the last-used grower, farm and field.
                    this.GrowerName = this.Settings.LastGrower;
                    this.FarmName = this.Settings.LastFarm;
                    this.FieldName = this.Settings.LastField;
                }

                // Both constructor calls pass "All seasons" as the season. The second branch
                // passes the saved Settings names, for use when GrowerName is still empty.
                WindowLayerSelect winLayerSelect;
                if (this.GrowerName.Length > 0)
                {
                    winLayerSelect = new WindowLayerSelect(this.Settings.VADataPath, this.LayerFilterRegex, this.GrowerName, this.FarmName, this.FieldName, "All seasons");
                }
                else
                {
                    winLayerSelect = new WindowLayerSelect(this.Settings.VADataPath, this.LayerFilterRegex, this.Settings.LastGrower, this.Settings.LastFarm, this.Settings.LastField, "All seasons");
                }

                // dont allow displays of either customer or location layers
                winLayerSelect.AllowDisplayOfLocationLayers = false;

                // ShowDialog blocks, so the handler runs, and loads the layers, before this method
                // returns.
                winLayerSelect.OnLayerSelectedEvent += new WindowLayerSelect.OnLayerSelectedHandler(Layer_OnLayerSelectedEvent);
                winLayerSelect.AllowMultiLayerSelect = true;
                winLayerSelect.ShowDialog();
            }
        }

        /// <summary>
        /// Loads the chosen layers into the raw store. A single layer is read directly; several
        /// layers are joined into one store, after their resolutions are synchronized if they
        /// differ. It then rebuilds the morph, zooms to full extent and saves the last-used names.
        /// An empty or null list only shows a message.
        /// </summary>
        private void Layer_OnLayerSelectedEvent(object sender, List<ILayerPreviewInfo> layerPreviewInfos)
        {
            if (layerPreviewInfos != null && layerPreviewInfos.Count > 0)
            {
                // check for multi layers on the same field, most of the time this is a bad idea..
                if (layerPreviewInfos.Count > 1)
                {
                    // find the largest number of layers selected from the same field
                    int maxCount = layerPreviewInfos.
                                    GroupBy(lpi => lpi.FieldName).
                                    Select(g => new { Key = g.Key, Count = g.Count() }).
                                    Select(g => g.Count).
                                    Max();

                    if (maxCount > 1)
                    {
                        // Pressing Cancel abandons the whole load, and no names or stores change.
                        MessageBoxResult result = MessageBox.Show("You seem to have selected at least two layers from the same field. A reasonable, yet potentially uninformed, bystander might think this odd, because at least part of one layer will likely overwrite the other. If you know what you are doing then by all means proceed. Otherwise press Cancel and start again.", "eh?", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                    }
                }

                // following settings have to be updated from layer selected just in case you have have not used this control before...
                ILayerPreviewInfo layerPreviewInfo = layerPreviewInfos[layerPreviewInfos.Count - 1];

                // Grower and farm come from the last selected layer. With several layers they are
                // assumed to match, and no check is made.
                this.GrowerName = layerPreviewInfo.GrowerName;
                this.FarmName = layerPreviewInfo.FarmName;

                if (layerPreviewInfos.Count == 1)
                {
                    this.FieldName = layerPreviewInfo.FieldName;
                    this.SeasonName = layerPreviewInfo.SeasonName;
                    this.LayerName = layerPreviewInfo.LayerName;
                }
                else
                {
                    // Each name is reported as "Multi ..." only when the selected layers differ in
                    // it. For example, two layers from one field but two seasons keep the field
                    // name and set "Multi seasons".
                    if (layerPreviewInfos.GroupBy(lpi => lpi.FieldName).Count() > 1)
                    {
                        this.FieldName = "Multi fields";
                    }
                    else
                    {
                        this.FieldName = layerPreviewInfo.FieldName;
                    }

                    if (layerPreviewInfos.GroupBy(lpi => lpi.SeasonName).Count() > 1)
                    {
                        this.SeasonName = "Multi seasons";
                    }
                    else
                    {
                        this.SeasonName = layerPreviewInfo.SeasonName;
                    }

                    if (layerPreviewInfos.GroupBy(lpi => lpi.LayerName).Count() > 1)
                    {
                        this.LayerName = "Multi layer types";
                    }
                    else
                    {
                        this.LayerName = layerPreviewInfo.LayerName;
                    }
                }

                // deal with what morphs can and can't be applied
                // zone data
                int zoneCount = 0;
                // A layer counts as zones or classes when its lowercased name contains "zones" or
                // "classes".
                foreach (ILayerPreviewInfo lpi in layerPreviewInfos)
                {
                    if (lpi.LayerName.ToLowerInvariant().Contains("zones") || lpi.LayerName.ToLowerInvariant().Contains("classes"))
                    {
                        zoneCount++;
                    }
                }
                // Morphing is disabled only when every selected layer is a zone or class layer.
                // One ordinary layer in the mix is enough to allow morphing again and restore the
                // remembered morph type.
                if (zoneCount == layerPreviewInfos.Count)
                {
                    if (this._revertBackToOriginalMorphType == null)
                    {
                        this._revertBackToOriginalMorphType = this.MorphType;
                    }

                    this.AllowMorphing = false;
                    // The MorphType callback calls UpdateMorph here. On this path the raw store is
                    // still null, so nothing is built until the explicit UpdateMorph after
                    // loading.
                    this.MorphType = MorphTypes.ViewRawData;
                }
                else
                {
                    this.AllowMorphing = true;
                    if (_revertBackToOriginalMorphType != null)
                    {
                        this.MorphType = (MorphTypes)this._revertBackToOriginalMorphType;
                    }
                }

                string errorMessage;
                if (layerPreviewInfos.Count == 1)
                {
                    // raw raster
                    this.RawRasterStore = DualReadWrite.GetRasterStore(layerPreviewInfo, out errorMessage);

                    // add the layer to the map
                    this.AddRasterToMap(this.RawRasterStore, "base");
                }
                else
                {
                    // multiple layers
                    Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>> dictPtiRasterStore = new Dictionary<string, KeyValuePair<ILayerPreviewInfo, RasterStore>>(layerPreviewInfos.Count);
                    foreach (ILayerPreviewInfo ilpi in layerPreviewInfos)
                    {
                        // Keyed by file name, underscore and layer index, so for example file "a"
                        // with index 2 gives "a_2". Selecting the same layer twice makes
                        // Dictionary.Add throw.
                        dictPtiRasterStore.Add(ilpi.Filename + "_" + ilpi.LayerIndex, new KeyValuePair<ILayerPreviewInfo, RasterStore>(ilpi, DualReadWrite.GetRasterStore(ilpi, out errorMessage)));
                    }

                    JointLayerInfo jointLayerInfo = RasterMorphs.CreateJointLayerInfo(dictPtiRasterStore);
                    // If no joint layer info can be built, the method stops here. The names have
                    // already been changed, but no raster is loaded.
                    if (jointLayerInfo == null) return;

                    // check whether the resolutions of the layers match
                    int resolutions = RasterMorphs.CountResolutions(dictPtiRasterStore, jointLayerInfo);

                    // if they dont match then synch the layers before joining
                    if (resolutions > 1)
                    {
                        // The resolution helper receives this control, presumably to own any
                        // window it shows, and returns a new dictionary whose stores share a
                        // resolution before the join.
                        dictPtiRasterStore = WindowSynchronizeRasterStoreResolutionsHelper.SynchronizeRasterStoresResolution(dictPtiRasterStore, jointLayerInfo, this);
                    }

                    this.RawRasterStore = RasterMorphs.JoinRasterStores
                                               (
                                               dictPtiRasterStore,
                                               jointLayerInfo
                                               );

                    // add the layer to the map
                    this.AddRasterToMap(this.RawRasterStore, "base");
                }

                // The morph must be built after AddRasterToMap: UpdateMorph does nothing while the
                // map has no raster layers.
                this.UpdateMorph();

                this.mapper.ZoomToFullExtent();

                this.Settings.LastGrower = this.GrowerName;
                this.Settings.LastFarm = this.FarmName;
                this.Settings.LastField = this.FieldName;

                // The names are only pushed to the server pipe when its check returns exactly
                // "Living!".
                if (ClientLib.ServerPipe.CheckServerPipe() == "Living!")
                {
                    ClientLib.ServerPipe.SetLastGrower(this.GrowerName);
                    ClientLib.ServerPipe.SetLastFarm(this.FarmName);
                    ClientLib.ServerPipe.SetLastField(this.FieldName);
                }
            }
            else
            {
                MessageBox.Show("You did not select a layer...");
            }
        }
        #endregion

        #region Map magic stuff
        /// <summary>
        /// Draws a store as the named map layer, replacing any layer of that name, or deletes the
        /// layer when the store is null. The map's UTM zone and hemisphere are taken from the store
        /// first.
        /// </summary>
        private void AddRasterToMap(RasterStore rasterStore, string layername)
        {
            if (rasterStore == null)
            {
                this.mapper.DeleteRasterLayer(layername);
            }
            else
            {
                this.mapper.UTMNS = rasterStore.UTMNS;
                this.mapper.UTMZone = rasterStore.UTMZone;

                // Discrete color tables take priority and give a thematic bitmap. Otherwise an
                // existing continuous table is used. Failing both, a default ramp is built.
                if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore))
                {
                    this.mapper.AddRasterData(layername, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore));
                }
                else if (rasterStore.ContinuousColorTable != null)
                {
                    this.mapper.AddRasterData
                        (
                        layername,
                        rasterStore.Envelope,
                        BitmapHelpers.CreateBitmapUsingContinuousColors
                                                (
                                                rasterStore.GetGrid(),
                                                rasterStore.NullValue,
                                                this.RawRasterStore.ZStatistics,
                                                rasterStore.ContinuousColorTable,
                                                rasterStore.RasterDataType
                                                )
                        );
                }
                else
                {
                    // Colors.Red is (255,0,0); setting R to 160 gives a darker red (160,0,0). Blue
                    // is likewise darkened to (0,0,160). The ramp runs from dark red at the low
                    // end to dark blue at the high end.
                    Color loColor = Colors.Red;
                    loColor.R = 160;

                    Color hiColor = Colors.Blue;
                    hiColor.B = 160;

                    // The generated table is stored on the raster store itself, so later redraws
                    // of the same store take the continuous-table branch.
                    rasterStore.ContinuousColorTable = ColorTablesLib.
                                                          CreateContinuousColorTable
                                                            (
                                                            loColor,
                                                            hiColor,
                                                            rasterStore.ZStatistics.Minimum,
                                                            rasterStore.ZStatistics.Mean,
                                                            rasterStore.ZStatistics.Maximum,
                                                            rasterStore.ZStatistics.StandardDeviation
                                                            );

                    this.mapper.AddRasterData(layername, rasterStore.Envelope, BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore));
                }

                // A new morph layer starts at full opacity on the map. The current MorphOpacity is
                // re-applied so a hidden or faded morph stays that way after a rebuild.
                if (layername == "morph")
                {
                    this.mapper.SetLayerOpacity("morph", this.MorphOpacity);
                }
            }
        }

        private void AddMorphedRaster()
        {
            this.AddRasterToMap(this.MorphedRasterStore, "morph");
        }

        /// <summary>
        /// Rebuilds the morph from the processed store, or from the raw store when there is none.
        /// It does nothing until a raw store is loaded and the map has at least one raster layer.
        /// Called by the MorphType and Formula callbacks and after each load or processing step.
        /// </summary>
        public void UpdateMorph()
        {
            if (this.RawRasterStore != null)
            {
                if (this.mapper.ListOfRasterLayers.Count > 0)
                {
                    this.CreateMorph((this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore));
                }
            }
        }
        /// <summary>
        /// Chooses how to build MorphedRasterStore from MorphType. Raw view and the default case
        /// assign directly. The single-zone and classified types first set up class breaks and zone
        /// ranges, then start a BackgroundWorker that assigns the result when it completes. Formula
        /// also runs on a worker.
        /// </summary>
        private void CreateMorph(RasterStore rasterStore)
        {
            // NOTE:
            // some morpths are modeless (i.e. they finish immediately and it is not nessesary to create a BackgroundWorker to run the process)
            // these are handled here as per usual
            // modal processes are handled in the creation method thusly
            // > CreateMorph(RasterStore rasterStore)
            // - this (CreateMorph) creates anything that is nessesary to either create the 
            //   resulting RasterStore object or valid objects for the modal process
            // - the modal method 
            // >> CreateMorphTypesClassified(RasterStore rasterStore,List<Point> classifiedZones, bool removeSmallZones, double minimumZoneSize)
            #region modeless...
            switch (this.MorphType)
            {
                case MorphTypes.ViewRawData:
                    {
                        // The base store itself becomes the morph, so the overlay shows the same
                        // data as the base layer.
                        this.MorphedRasterStore = rasterStore;
                        break;
                    }
                case MorphTypes.SingleZoneAroundMean:
                    {
                        // Each classification-based case sets up class breaks first, because
                        // SetupClassifiedZones reads them from LocalClassificationSettings.
                        SetupClassBreaksSingleZoneAroundMean(rasterStore);

                        this.ClassifiedZones = ClassificationSettings.SetupClassifiedZones(this.LocalClassificationSettings);

                        this.CreateMorphTypesSingleZone(rasterStore, this.ClassifiedZones);

                        break;
                    }
                case MorphTypes.SingleZoneAroundMode:
                    {
                        SetupClassBreaksSingleZoneAroundMode(rasterStore);

                        this.ClassifiedZones = ClassificationSettings.SetupClassifiedZones(this.LocalClassificationSettings);

                        this.CreateMorphTypesSingleZone(rasterStore, this.ClassifiedZones);

                        break;
                    }
                case MorphTypes.Classified:
                    {
                        SetupClassBreaks(rasterStore);

                        this.ClassifiedZones = ClassificationSettings.SetupClassifiedZones(this.LocalClassificationSettings);

                        CreateMorphTypesClassified
                                            (
                                            rasterStore,
                                            this.ClassifiedZones,
                                            this.LocalClassificationSettings.RemoveSmallZones,
                                            this.LocalClassificationSettings.MinimumZoneSize
                                            );

                        break;
                    }
                case MorphTypes.LowMediumHigh:
                    {
                        // Unlike the other set-up methods, the low/medium/high set-up always
                        // replaces the breaks. This case ignores any breaks from earlier
                        // classification.
                        SetupClassBreaksLowMediumHigh(rasterStore);

                        this.ClassifiedZones = ClassificationSettings.SetupClassifiedZones(this.LocalClassificationSettings);

                        CreateMorphTypesClassified
                                            (
                                            rasterStore,
                                            this.ClassifiedZones,
                                            this.LocalClassificationSettings.RemoveSmallZones,
                                            this.LocalClassificationSettings.MinimumZoneSize
                                            );

                        break;
                    }
                case MorphTypes.Formula:
                    {
                        // The formula button is made visible here. No line in this switch hides it
                        // again.
                        this.buttonFormula.Visibility = System.Windows.Visibility.Visible;
                        if (this.Formula.Length == 0)
                        {
                            // With no formula text, the morph is cleared and nothing is
                            // calculated.
                            this.MorphedRasterStore = null;
                            return;
                        }
                        else
                        {
                            // The formula worker runs asynchronously, so the null on the next line
                            // is set first. The worker's completed handler then assigns the
                            // calculated store, or null if evaluation threw.
                            this.ApplyFormula(rasterStore, this.Formula);
                            this.MorphedRasterStore = null;
                        }

                        break;
                    }

                default:
                    {
                        // Morph types without a case clear the morph, which also deletes the
                        // "morph" map layer.
                        this.MorphedRasterStore = null;
                        break;
                    }
            }
            #endregion
        }
        #region modeless set up methods
        /// <summary>
        /// Builds default class breaks from the data for the Classified morph, only when none
        /// exist. Breaks from an earlier run or from the classify window are kept.
        /// </summary>
        private void SetupClassBreaks(RasterStore rasterStore)
        {
            if (this.LocalClassificationSettings == null)
            {
                InitializeLocalClassificationSettings();
            }

            // if zones have not been loaded grab them from the map...
            if (this.LocalClassificationSettings.ClassBreaks == null)
            {
                // All the stored classification parameters are passed to FindClassBreaks. The
                // chosen method decides which of them matter.
                this.LocalClassificationSettings.ClassBreaks =
                    new ObservableCollection<double>(
                                                    RasterMorphs.FindClassBreaks
                                                        (
                                                        rasterStore,
                                                        this.LocalClassificationSettings.ClassificationMethod,
                                                        this.LocalClassificationSettings.IntervalForStdDev,
                                                        this.LocalClassificationSettings.NumClassesForEqualInterval,
                                                        this.LocalClassificationSettings.NumClassesForEqualArea,
                                                        this.LocalClassificationSettings.DistanceForSetBreaks
                                                        )
                                                    );
            }
        }

        /// <summary>
        /// Sets two breaks at one standard deviation either side of the mean, giving low, medium
        /// and high classes. With mean 50 and SD 10 the breaks are 40 and 60. It always overwrites
        /// the existing breaks and sets the method to SetBreaks.
        /// </summary>
        private void SetupClassBreaksLowMediumHigh(RasterStore rasterStore)
        {
            if (this.LocalClassificationSettings == null)
            {
                InitializeLocalClassificationSettings();
            }

            this.LocalClassificationSettings.ClassificationMethod = ClassificationMethods.SetBreaks;
            this.LocalClassificationSettings.ClassBreaks = new ObservableCollection<double>(
                                                                                           new double[2] { rasterStore.ZStatistics.Mean - rasterStore.ZStatistics.StandardDeviation,
                                                                                                           rasterStore.ZStatistics.Mean + rasterStore.ZStatistics.StandardDeviation }
                                                                                           );
        }
        /// <summary>
        /// Sets breaks half a standard deviation either side of the mean, so with mean 50 and SD 10
        /// they are 45 and 55. They are only set when no breaks exist, but the method is switched
        /// to SetBreaks regardless.
        /// </summary>
        private void SetupClassBreaksSingleZoneAroundMean(RasterStore rasterStore)
        {
            if (this.LocalClassificationSettings == null)
            {
                InitializeLocalClassificationSettings();
            }

            this.LocalClassificationSettings.ClassificationMethod = ClassificationMethods.SetBreaks;

            // if zones have not been loaded grab them from the map...
            if (this.LocalClassificationSettings.ClassBreaks == null)
            {
                this.LocalClassificationSettings.ClassBreaks =
                    new ObservableCollection<double>
                        (
                        new double[2] 
                            { 
                                rasterStore.ZStatistics.Mean - rasterStore.ZStatistics.StandardDeviation / 2.0,
                                rasterStore.ZStatistics.Mean + rasterStore.ZStatistics.StandardDeviation / 2.0
                            }
                        );
            }
        }

        /// <summary>
        /// Like the mean version, but the band is centered on the mode from RasterMorphs.FindMode.
        /// With mode 48 and SD 10 the breaks are 43 and 53. The mode is only computed when breaks
        /// are missing.
        /// </summary>
        private void SetupClassBreaksSingleZoneAroundMode(RasterStore rasterStore)
        {
            if (this.LocalClassificationSettings == null)
            {
                InitializeLocalClassificationSettings();
            }

            this.LocalClassificationSettings.ClassificationMethod = ClassificationMethods.SetBreaks;

            // if zones have not been loaded grab them from the map...
            if (this.LocalClassificationSettings.ClassBreaks == null)
            {
                double mode = RasterMorphs.FindMode(rasterStore);

                this.LocalClassificationSettings.ClassBreaks =
                    new ObservableCollection<double>
                        (
                        new double[2] 
                        { 
                            mode - rasterStore.ZStatistics.StandardDeviation / 2.0,
                            mode + rasterStore.ZStatistics.StandardDeviation / 2.0 
                        }
                        );
            }
        }
        #endregion

        #region modal create morph type methods..
        /// <summary>
        /// Splits the store into the given zone ranges on a BackgroundWorker and optionally merges
        /// zones smaller than the minimum size. While it runs, the mask and progress bar are shown.
        /// The completed handler assigns the result to MorphedRasterStore on the UI thread.
        /// </summary>
        private void CreateMorphTypesClassified
            (
            RasterStore rasterStore,
            List<Point> classifiedZones,
            bool removeSmallZones,
            double minimumZoneSize
            )
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            // The mask is shown before the worker starts and collapsed in the completed handler,
            // so it covers the whole run.
            this.MaskGrid.Visibility = Visibility.Visible;

            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                // classify the raster
                worker.ReportProgress(30, "Creating classes....");
                // The worker uses only its parameters and the source store, and touches no UI
                // element. Progress text goes through ReportProgress, which raises ProgressChanged
                // on the thread that started the worker.
                RasterStore multiZoneRasterStore = RasterMorphs.CreateMultipleZones(rasterStore, classifiedZones);

                // if remove small zones then clump pixels and replace
                if (removeSmallZones)
                {
                    worker.ReportProgress(60, "Clumping zones....");
                    // Small zones are merged by minimum area in acres, with minimumZoneSize as the
                    // cutoff.
                    ZoneConsolidatorOneShot zco =
                        new ZoneConsolidatorOneShot
                            (
                            multiZoneRasterStore,
                            ZoneConsolidationCuttofMethods.MinimumAcres,
                            minimumZoneSize
                            );
                    // The consolidator's status pairs are passed through as a progress percentage
                    // (the key) and a message (the value).
                    zco.StatusEvent += (senderZCO, status) =>
                    {
                        worker.ReportProgress(status.Key, status.Value);
                    };
                    multiZoneRasterStore = zco.ConsolidateImmediate();
                }

                // pass on results to anecilary method..
                if (rasterStore.ColorTableList == null || rasterStore.ColorTableList.Count == 0)
                {
                    e.Result = RasterMorphs.ConvertContinuousColorsToDiscreteColors(multiZoneRasterStore, classifiedZones);
                }
                else
                {
                    e.Result = multiZoneRasterStore;
                }
            };

            worker.ProgressChanged += (sender, e) =>
            {
                this.textBlockProgressLower.Text = e.UserState.ToString();
                // The two fixed messages switch the bar to indeterminate. Consolidator updates
                // carry real percentages and switch it back.
                if (this.textBlockProgressLower.Text == "Creating classes...." || this.textBlockProgressLower.Text == "Clumping zones....")
                {
                    this.pbProgress.IsIndeterminate = true;
                }
                else
                {
                    this.pbProgress.IsIndeterminate = false;
                    this.pbProgress.Value = e.ProgressPercentage;
                }
            };

            // Resets all progress UI whether or not the run succeeded. Only a result that was not
            // cancelled is assigned.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (!e.Cancelled)
                {
                    this.MorphedRasterStore = (RasterStore)e.Result;
                }

                this.pbProgress.Value = 0;
                this.pbProgress.IsIndeterminate = false;
                this.textBlockProgressLower.Text = String.Empty;
                this.MaskGrid.Visibility = Visibility.Collapsed;
            };

            worker.RunWorkerAsync();
        }

        // need this method because we do not know the high and low and ?mean values..
        private void CreateMorphTypesSingleZone(RasterStore rasterStore, List<Point> classifiedZones)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            this.MaskGrid.Visibility = Visibility.Visible;

            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                // Needs at least two entries in classifiedZones; entry 1 carries the band around
                // the mean or mode.
                e.Result = RasterMorphs.CreateSingleZone(rasterStore, classifiedZones[1].X, classifiedZones[1].Y);
            };

            worker.ProgressChanged += (sender, e) =>
            {
                this.textBlockProgressLower.Text = e.UserState.ToString();
                this.pbProgress.IsIndeterminate = false;
                this.pbProgress.Value = e.ProgressPercentage;
            };

            // Assigns the single-zone store unless cancelled, then resets the progress bar, text
            // and mask.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (!e.Cancelled)
                {
                    this.MorphedRasterStore = (RasterStore)e.Result;
                }
                this.pbProgress.Value = 0;
                this.pbProgress.IsIndeterminate = false;
                this.textBlockProgressLower.Text = String.Empty;
                this.MaskGrid.Visibility = Visibility.Collapsed;
            };

            worker.RunWorkerAsync();
        }

        private void CreateMorphTypesSingleZoneAroundMode(RasterStore rasterStore)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            this.MaskGrid.Visibility = Visibility.Visible;

            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                double mode = RasterMorphs.FindMode(rasterStore);

                e.Result = RasterMorphs.CreateSingleZone
                                (
                                rasterStore,
                                Convert.ToDouble(mode) - rasterStore.ZStatistics.StandardDeviation / 2.0,
                                Convert.ToDouble(mode) + rasterStore.ZStatistics.StandardDeviation / 2.0
                                );
            };

            worker.ProgressChanged += (sender, e) =>
            {
                this.textBlockProgressLower.Text = e.UserState.ToString();
                this.pbProgress.IsIndeterminate = false;
                this.pbProgress.Value = e.ProgressPercentage;
            };

            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (!e.Cancelled)
                {
                    this.MorphedRasterStore = (RasterStore)e.Result;
                }
                this.pbProgress.Value = 0;
                this.pbProgress.IsIndeterminate = false;
                this.textBlockProgressLower.Text = String.Empty;
                this.MaskGrid.Visibility = Visibility.Collapsed;
            };

            worker.RunWorkerAsync();
        }

        private void CreateMorphTypesFormula(RasterStore rasterStore)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            this.MaskGrid.Visibility = System.Windows.Visibility.Visible;

            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
            };

            worker.ProgressChanged += (sender, e) =>
            {
                this.textBlockProgressLower.Text = e.UserState.ToString();
                this.pbProgress.IsIndeterminate = false;
                this.pbProgress.Value = e.ProgressPercentage;
            };

            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (!e.Cancelled)
                {
                    this.MorphedRasterStore = (RasterStore)e.Result;
                }
                this.pbProgress.Value = 0;
                this.pbProgress.IsIndeterminate = false;
                this.textBlockProgressLower.Text = String.Empty;
                this.MaskGrid.Visibility = Visibility.Collapsed;
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Resolves the bracketed tokens in the formula, then evaluates it once per non-null cell
        /// on a BackgroundWorker. The result is a new store with the source's envelope, null value,
        /// UTM settings, color table, data index and units. An exception during the work makes the
        /// completed handler set the morph to null.
        /// </summary>
        private void ApplyFormula(RasterStore rasterStore, string formula)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;

            MaskGrid.Visibility = System.Windows.Visibility.Visible;

            worker.RunWorkerCompleted += (sender, e) =>
            {
                // e.Error is checked before e.Result is read, so a bad formula clears the morph
                // instead of failing here.
                this.MorphedRasterStore = e.Error == null ? (RasterStore)e.Result : null;
                MaskGrid.Visibility = System.Windows.Visibility.Collapsed;
            };
            worker.ProgressChanged += (sender, e) =>
            {
                this.pbProgress.Value = e.ProgressPercentage;
                this.textBlockProgressUpper.Text = "Calculating...";
            };

            worker.DoWork += (sender, e) =>
            {
                // The lazy pattern matches each bracketed token on its own. In "[value]*[sd]" it
                // finds "[value]" and "[sd]" rather than one match spanning from the first [ to
                // the last ].
                string pattern = @"\[(.*?)\]";
                MatchCollection matches = Regex.Matches(formula, pattern);

                foreach (Match m in matches)
                {
                    // Strips the leading and trailing bracket: "[Mean]" becomes "Mean", which the
                    // switch then lowercases with invariant culture.
                    string possibleVar = m.Value.Substring(1);
                    possibleVar = possibleVar.Remove(possibleVar.Length - 1);

                    switch (possibleVar.ToLower(CultureInfo.InvariantCulture))
                    {
                        case ("value"):
                            {
                                // [value] becomes the evaluator variable "@(value)", which is
                                // bound to each cell below. For example "[value] - [mean]" with
                                // mean 12.5 becomes "@(value) - 12.5".
                                formula = formula.Replace(m.ToString(), "@(value)");
                                break;
                            }
                        case ("mean"):
                            {
                                // Statistics are formatted with invariant culture, so a decimal
                                // point is always "." whatever the system locale. Replace swaps
                                // every copy of the token at once, so later matches of the same
                                // token find nothing left to replace.
                                formula = formula.Replace(m.ToString(), rasterStore.ZStatistics.Mean.ToString(CultureInfo.InvariantCulture));
                                break;
                            }
                        case ("sd"):
                            {
                                formula = formula.Replace(m.ToString(), rasterStore.ZStatistics.StandardDeviation.ToString(CultureInfo.InvariantCulture));
                                break;
                            }
                        case ("cv"):
                            {
                                formula = formula.Replace(m.ToString(), rasterStore.ZStatistics.CoefficientOfVariance.ToString(CultureInfo.InvariantCulture));
                                break;
                            }
                        case ("range"):
                            {
                                formula = formula.Replace(m.ToString(), rasterStore.ZStatistics.Range.ToString(CultureInfo.InvariantCulture));
                                break;
                            }
                        // Both short and long spellings are accepted for minimum and maximum.
                        // Unknown tokens are left in the formula as written.
                        case ("min"):
                        case ("minimum"):
                            {
                                formula = formula.Replace(m.ToString(), rasterStore.ZStatistics.Minimum.ToString(CultureInfo.InvariantCulture));
                                break;
                            }
                        case ("max"):
                        case ("maximum"):
                            {
                                formula = formula.Replace(m.ToString(), rasterStore.ZStatistics.Maximum.ToString(CultureInfo.InvariantCulture));
                                break;
                            }
                        case ("sum"):
                            {
                                formula = formula.Replace(m.ToString(), rasterStore.ZStatistics.Sum.ToString(CultureInfo.InvariantCulture));
                                break;
                            }
                    }
                }

                int counter = 0;
                double tempCount = 0;

                double[,] grid = rasterStore.GetGrid();

                int colCount = rasterStore.ColumnCount;
                int rowCount = rasterStore.RowCount;
                double nullValue = rasterStore.NullValue;

                int m_finalCount = colCount * rowCount;

                // The output array takes the column count as its first dimension and the row count
                // as its second, the same indexing the loop uses to read the grid.
                double[,] arr = new double[colCount, rowCount];

                // The evaluator is built once from the resolved text. Only the "value" variable
                // changes between cells.
                ExpressionEval ee = new ExpressionEval(formula);

                for (int y = 0; y < colCount; y++)
                {
                    for (int x = 0; x < rowCount; x++)
                    {
                        // Null cells are copied through without evaluation. Double.CompareTo
                        // treats NaN as equal to NaN, so a NaN null value also matches here.
                        if (grid[y, x].CompareTo(nullValue) == 0)
                        {
                            arr[y, x] = nullValue;
                        }
                        else
                        {
                            ee.SetVariable("value", grid[y, x]);
                            arr[y, x] = ee.EvaluateDouble();
                        }

                        // % of worker progress = 100 * totalCountOfEvaluations / totalnumber of pixels
                        tempCount = 100 * ((y * rowCount) + x) / m_finalCount;

                        // Reports only when the truncated percentage passes the counter by more
                        // than one. The counter then rises by a single step, so each report is at
                        // most one point higher than the last.
                        if ((int)tempCount > counter + 1)
                        {
                            counter++;
                            worker.ReportProgress((int)counter);
                        }
                    }
                }

                RasterStore outstore = new RasterStore(rasterStore.RasterDataType, rasterStore.RasterName + " - Calculated Layer");
                outstore.Envelope = rasterStore.Envelope;
                outstore.NullValue = rasterStore.NullValue;
                outstore.UTMNS = rasterStore.UTMNS;
                outstore.UTMZone = rasterStore.UTMZone;
                outstore.SetGrid(arr);
                outstore.ContinuousColorTable = rasterStore.ContinuousColorTable;
                outstore.DataIndex = rasterStore.DataIndex;
                outstore.DataUnits = rasterStore.DataUnits;
                // The color table list is cleared so the morph change callback does not rebuild
                // the continuous table from the source's discrete list.
                outstore.ColorTableList = null;

                e.Result = outstore;
            };

            worker.RunWorkerAsync();
        }
        #endregion

        #endregion

        #region Public Methods
        #region methods for appropriate windows..
        /// <summary>
        /// Unloads everything. Clearing the raw store raises BaseLayerChangedEvent. Clearing the
        /// morph deletes its layer and sets NoMorph. Resetting the classification settings drops
        /// the old class breaks, so the next layer gets fresh ones. Finally every map layer is
        /// removed.
        /// </summary>
        public void RemoveLayer()
        {
            // zero all references to rasters
            this.RawRasterStore = null;
            this.ProcessedRasterStore = null;
            this.MorphedRasterStore = null;

            // reinitialize classification settings
            this.InitializeLocalClassificationSettings();

            // remove from map..
            this.mapper.DeleteAllLayers();
        }
        #endregion
        #region hides/shows
        /// <summary>
        /// Only opacity changes: showing always restores 1.0, so an earlier partial opacity is not
        /// kept across a hide and show.
        /// </summary>
        private void ShowHideMorph()
        {
            if (this.ShowMorph)
            {
                this.MorphOpacity = 1.0;
            }
            else
            {
                this.MorphOpacity = 0.0;
            }
        }

        /// <summary>
        /// Applies the opacity to the map layer named "morph". It runs on every MorphOpacity
        /// change, including before any morph layer exists.
        /// </summary>
        private void SetMorphOpacity()
        {
            mapper.SetLayerOpacity("morph", MorphOpacity);
        }
        #endregion

        #region processing..
        // Processing = Smooth, Resample, Classify
        private void buttonSmoothGrid_Click(object sender, RoutedEventArgs e)
        {
            // The smoothing window starts from the current working store: processed if present,
            // otherwise raw.
            WindowSmooth winSmooth = new WindowSmooth(this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore);
            winSmooth.Owner = CommonLib.HelperCode.UIHelper.TryFindParent<Window>(this);
            winSmooth.SmoothCancelledEvent += new WindowSmooth.SmoothCompleteHandler(window_SmoothCancelledEvent);
            winSmooth.SmoothCompleteEvent += new WindowSmooth.SmoothCompleteHandler(window_SmoothCompleteEvent);
            winSmooth.ShowDialog();
        }

        /// <summary>
        /// On cancel, the window's original store becomes the processed store again, and the base
        /// layer and morph are redrawn from it.
        /// </summary>
        private void window_SmoothCancelledEvent(object sender, EventArgs e)
        {
            WindowSmooth winSmooth = sender as WindowSmooth;
            this.ProcessedRasterStore = winSmooth.OriginalRasterStore;
            // Called explicitly because assigning the same reference skips the property callback.
            // The event therefore fires even when nothing changed, and fires twice when the
            // callback also ran.
            OnProcessedChangedEvent();
            AddRasterToMap(this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore, "base");
            UpdateMorph();
        }

        /// <summary>
        /// Takes the smoothed store from the window, redraws the base layer and rebuilds the morph
        /// from it.
        /// </summary>
        private void window_SmoothCompleteEvent(object sender, EventArgs e)
        {
            // let the main window know of a change in the raster...
            WindowSmooth winSmooth = sender as WindowSmooth;
            this.ProcessedRasterStore = winSmooth.LocalRasterStore;
            OnProcessedChangedEvent();
            AddRasterToMap(this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore, "base");
            UpdateMorph();
        }

        private void buttonResampleGrid_Click(object sender, RoutedEventArgs e)
        {
            WindowResampleRasterStore winResample = new WindowResampleRasterStore(this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore);
            winResample.Owner = CommonLib.HelperCode.UIHelper.TryFindParent<Window>(this);
            // ShowDialog blocks until the window closes, so the result is read straight after. A
            // cancelled resample changes nothing.
            winResample.ShowDialog();

            if (!winResample.IsCancelled)
            {
                this.ProcessedRasterStore = winResample.CurrentRasterStore;
                OnProcessedChangedEvent();
                AddRasterToMap(this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore, "base");
                UpdateMorph();
            }
        }

        private void buttonClassifyGrid_Click(object sender, RoutedEventArgs e)
        {
            // The window gets the current working store and the live classification settings
            // object. Its apply or cancel handler decides what ends up in
            // LocalClassificationSettings.
            WindowClassify winClassify = new WindowClassify(this.ProcessedRasterStore == null ? this.RawRasterStore : this.ProcessedRasterStore, this.LocalClassificationSettings);
            winClassify.AllowManualChangeOfClassificationMethod = this.AllowManualChangeOfClassificationMethod;
            winClassify.AllowManualAdditionAndSubtractionOfClassBreaks = this.AllowManualAdditionAndSubtractionOfClassBreaks;
            winClassify.Owner = CommonLib.HelperCode.UIHelper.TryFindParent<Window>(this);
            winClassify.ApplyClassesEvent += new WindowClassify.ApplyClassesHandler(window_ApplyClassesEvent);
            winClassify.CancelClassesEvent += new WindowClassify.ApplyClassesHandler(window_CancelClassesEvent);
            // The handlers are attached only while the modal window is open, and detached after.
            // Removing them with new delegate instances works because delegates compare equal by
            // target and method.
            winClassify.ShowDialog();
            winClassify.ApplyClassesEvent -= new WindowClassify.ApplyClassesHandler(window_ApplyClassesEvent);
            winClassify.CancelClassesEvent -= new WindowClassify.ApplyClassesHandler(window_CancelClassesEvent);
            winClassify = null;
        }

        /// <summary>
        /// Restores the settings the window started with. If the morph is not already a
        /// classification type, it switches to Classified, and the MorphType callback rebuilds the
        /// morph. Otherwise it rebuilds directly, so exactly one rebuild happens.
        /// </summary>
        private void window_CancelClassesEvent(object sender, EventArgs e)
        {
            WindowClassify winClassify = (WindowClassify)sender;
            winClassify.CancelClassesEvent -= new WindowClassify.ApplyClassesHandler(window_CancelClassesEvent);
            this.LocalClassificationSettings = winClassify.OriginalClassificationSettings;
            if (this.MorphType != MorphTypes.Classified &&
                this.MorphType != MorphTypes.SingleZoneAroundMean &&
                this.MorphType != MorphTypes.SingleZoneAroundMode)
            {
                this.MorphType = MorphTypes.Classified;
            }
            else
            {
                UpdateMorph();
            }
        }

        /// <summary>
        /// Ignores an apply that changed nothing. Otherwise it copies the window's settings into a
        /// new object. The break values go into a new collection, so later edits in the window
        /// cannot change the active breaks. Then the morph is rebuilt in the same way as on cancel.
        /// </summary>
        private void window_ApplyClassesEvent(object sender, EventArgs e)
        {
            WindowClassify winClassify = (WindowClassify)sender;
            if (!ClassificationSettings.ClassificationSettingsAreTheSame(this.LocalClassificationSettings, winClassify.CurrentClassificationSettings))
            {
                this.LocalClassificationSettings = new ClassificationSettings();

                this.LocalClassificationSettings.ClassBreaks = new ObservableCollection<double>();
                foreach (double cb in winClassify.CurrentClassificationSettings.ClassBreaks)
                {
                    double temp = (double)cb;
                    this.LocalClassificationSettings.ClassBreaks.Add(temp);
                }
                this.LocalClassificationSettings.ClassificationMethod = winClassify.CurrentClassificationSettings.ClassificationMethod;
                this.LocalClassificationSettings.IntervalForStdDev = winClassify.CurrentClassificationSettings.IntervalForStdDev;
                this.LocalClassificationSettings.MinimumZoneSize = winClassify.CurrentClassificationSettings.MinimumZoneSize;
                this.LocalClassificationSettings.NumClassesForEqualArea = winClassify.CurrentClassificationSettings.NumClassesForEqualArea;
                this.LocalClassificationSettings.NumClassesForEqualInterval = winClassify.CurrentClassificationSettings.NumClassesForEqualInterval;
                this.LocalClassificationSettings.RemoveSmallZones = winClassify.CurrentClassificationSettings.RemoveSmallZones;

                if (this.MorphType != MorphTypes.Classified &&
                    this.MorphType != MorphTypes.SingleZoneAroundMean &&
                    this.MorphType != MorphTypes.SingleZoneAroundMode)
                {
                    this.MorphType = MorphTypes.Classified;
                }
                else
                {
                    UpdateMorph();
                }
            }
        }
        #endregion

        #region other cool sheit..
        /// <summary>
        /// Flips ShowMorph, whose callback sets MorphOpacity to 1.0 or 0.0.
        /// </summary>
        private void buttonShowHideMorph_Click(object sender, RoutedEventArgs e)
        {
            this.ShowMorph = !this.ShowMorph;
        }

        /// <summary>
        /// Works as a toggle on NoMorph. With no morph showing, it asks for a formula and stores
        /// the trimmed text, which triggers UpdateMorph. Otherwise it clears the formula, which in
        /// Formula mode also clears the morph.
        /// </summary>
        private void buttonFormula_Click(object sender, RoutedEventArgs e)
        {
            if (this.NoMorph)
            {
                // The prompt is pre-filled with the current formula. Pressing cancel leaves
                // Formula unchanged.
                var result = CommonWindows.WindowInput.Show("Enter a formula to apply to the layer", "Fx", this.Formula);
                if (result.OK)
                {
                    result.Text = result.Text.Trim();
                    this.Formula = result.Text;
                }
            }
            else
            {
                this.Formula = String.Empty;
            }
        }
        #endregion
        #endregion
    }
}
