/*
 * A WPF user control that lets the user select cells on the current raster and keeps the map's
 * selection layer, the selected values and their statistics in step with that selection. Picks on
 * the map (rectangle, polygon, magic wand) and menu commands (select all, none, invert, expand,
 * contract, edge buffer, collapse, load) each build a row-major bit array with one bit per grid
 * cell and pass it to ApplyBitArray. ApplyBitArray merges it into SelectedBitArray as a replace,
 * an add (Shift) or a subtract (Ctrl), recomputes the values and statistics, and redraws the rings
 * traced from the bits. Boundary changes reported by the map go through
 * SetSelectionUsingBoundaries, where the _selectedValuesExist flag stops it from recomputing
 * values that ApplyBitArray has just set. The five tool flags are kept mutually exclusive by their
 * change callbacks, and selections are saved as XML ring lists under a folder for each grower and
 * farm.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using CommonLib.HelperCode;
using CommonLib.HelperCode.IO;
using MapLib;
using Mapper;
using Mapper.HelperCode;
using Shapes2DHelper;
using TwoDTree.Double;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace ControlRegionSelector
{
    public partial class ctrlRegionSelector : UserControl
    {
        /// <summary>
        /// These ten static commands are shared by every instance of the control; each has two
        /// instance methods below named after it, a ...CommandHandler that runs it and a
        /// ...CommandCanExecute that decides whether it is enabled.
        /// </summary>
        public static RoutedUICommand SelectAllCommand = new RoutedUICommand("SelectAllCommand", "SelectAllCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand
        public static RoutedUICommand SelectAllIncludingBackgroundCommand = new RoutedUICommand("SelectAllIncludingBackgroundCommand", "SelectAllIncludingBackgroundCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand
        public static RoutedUICommand SelectNoneCommand = new RoutedUICommand("SelectNoneCommand", "SelectNoneCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand
        public static RoutedUICommand SelectInvertCommand = new RoutedUICommand("SelectInvertCommand", "SelectInvertCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand
        public static RoutedUICommand SelectExpandCommand = new RoutedUICommand("SelectExpandCommand", "SelectExpandCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand
        public static RoutedUICommand SelectCollapseBackgroundCommand = new RoutedUICommand("SelectCollapseBackgroundCommand", "SelectCollapseBackgroundCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand
        public static RoutedUICommand SelectContractCommand = new RoutedUICommand("SelectContractCommand", "SelectContractCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand
        public static RoutedUICommand SelectBufferCommand = new RoutedUICommand("SelectBufferCommand", "SelectBufferCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand
        public static RoutedUICommand SelectLoadCommand = new RoutedUICommand("SelectLoadCommand", "SelectLoadCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand
        public static RoutedUICommand SelectSaveCommand = new RoutedUICommand("SelectSaveCommand", "SelectSaveCommand", typeof(ctrlRegionSelector));  //The parameter is the class owner RoutedUiCommand

        /// <summary>
        /// One-shot flag set to true by ApplyBitArray and SelectByMaskGrid after they have filled
        /// ListOfSelectedValues and SelectionStats themselves; the next non-empty call to
        /// SetSelectionUsingBoundaries sees it, resets it to false and keeps those values instead
        /// of rescanning the polygons.
        /// </summary>
        private bool _selectedValuesExist;

        #region main EventHandling

        /// <summary>
        /// Every event in this group is raised with an empty EventArgs, so a listener has to read
        /// the control's properties (CurrentLayerName, the tool flags, ListOfSelectedValues and so
        /// on) to learn what changed.
        /// </summary>
        public event EventHandler CurrentLayerNameChangedEvent;
        public event EventHandler ToolSelected;
        public event EventHandler SelectionChangedEvent;
        /// <summary>
        /// SelectAllEvent, SelectNoneEvent and InvertSelectionEvent fire after their operation even
        /// when no raster store is loaded and the selection was not touched.
        /// </summary>
        public event EventHandler SelectAllEvent;
        public event EventHandler SelectNoneEvent;
        public event EventHandler InvertSelectionEvent;


        #endregion

        #region Dependency Properties

        /// <summary>
        /// Supplies the data folder and the last grower, farm and field names that
        /// SelectionSavingFolder, SaveSelection and ProcessLoadedSelection read, so it must be set
        /// before a selection is saved or loaded.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings",
                                                                                                 typeof(
                                                                                                     GlobalProperties),
                                                                                                 typeof(
                                                                                                     ctrlRegionSelector), new UIPropertyMetadata(null));
        /// <summary>
        /// The map this control drives: it gets cursor changes, the selection layer and the raster
        /// to snap to. Its selection events are hooked in the Loaded handler, so it has to be
        /// assigned before the control loads.
        /// </summary>
        public static readonly DependencyProperty MapControlProperty = DependencyProperty.Register("MapControl",
                                                                                                    typeof(MapControl),
                                                                                                    typeof(ctrlRegionSelector),
                                                                                                    new UIPropertyMetadata(
                                                                                                        null));
        /// <summary>
        /// The raster whose cells are selected. Nearly every selection operation reads its grid,
        /// envelope, cell size, column and row counts and null value, and assigning a non-null
        /// store runs CurrentRasterStorePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentRasterStoreProperty =
          DependencyProperty.Register("CurrentRasterStore", typeof(RasterStore), typeof(ctrlRegionSelector), new FrameworkPropertyMetadata(null,
                                                                                                                                          CurrentRasterStorePropertyChanged));
        /// <summary>
        /// The default empty list is a single instance held in the property metadata, so every
        /// control that never assigns its own list shares it; the change callback picks the current
        /// layer name from whatever list is assigned.
        /// </summary>
        public static readonly DependencyProperty PossibleLayerNamesProperty = DependencyProperty.Register("PossibleLayerNames",
                                                                                                    typeof(List<string>),
                                                                                                    typeof(ctrlRegionSelector),
                                                                                                    new FrameworkPropertyMetadata(new List<string>(),
                                        PossibleLayerNamesPropertyChanged));

        /// <summary>
        /// This is now really the zone/post/etc. name of the current raster store.
        /// </summary>
        public static readonly DependencyProperty CurrentLayerNameProperty = DependencyProperty.Register("CurrentLayerName",
                                                                                                    typeof(string),
                                                                                                    typeof(ctrlRegionSelector),
                                                                                                    new FrameworkPropertyMetadata("", CurrentLayerNamePropertyChanged));
        /// <summary>
        /// Read only by the CanExecute methods: when true, select all, none, invert, load and save
        /// also need a raster store; when false, they are enabled with only the map, or with
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty RasterStoreRequiredProperty =
          DependencyProperty.Register("RasterStoreRequired", typeof(bool), typeof(ctrlRegionSelector), new UIPropertyMetadata(true));
        /// <summary>
        /// Counts of each selected value, rebuilt by ApplyBitArray only when the raster store has a
        /// non-empty DataIndex, and set to null when the selection holds no non-null values.
        /// </summary>
        public static readonly DependencyProperty SelectedValueCountsProperty =
          DependencyProperty.Register("SelectedValueCounts", typeof(Dictionary<double, int>), typeof(ctrlRegionSelector),
                                      new UIPropertyMetadata());
        /// <summary>
        /// Statistics of the selected non-null values; it becomes null when the selection holds no
        /// such values or when ListOfSelectedValues is set to null.
        /// </summary>
        public static readonly DependencyProperty SelectionStatsProperty =
          DependencyProperty.Register("SelectionStats", typeof(DataStatistics), typeof(ctrlRegionSelector), new UIPropertyMetadata());
        /// <summary>
        /// Values of the selected cells. Setting it to null clears the grid indices, the bit array
        /// and the statistics through ListOfSelectedValues_PropertyChanged, so it serves as the
        /// reset switch for the whole selection state.
        /// </summary>
        public static readonly DependencyProperty ListOfSelectedValuesProperty = DependencyProperty.Register("ListOfSelectedValues",
                                                                                                          typeof(List<double>
                                                                                                            ),
                                                                                                          typeof(
                                                                                                            ctrlRegionSelector), new PropertyMetadata(null, ListOfSelectedValues_PropertyChanged));
        /// <summary>
        /// Row-major indices of the selected cells, filled by SetSelectionUsingBoundaries and
        /// SelectByMaskGrid; ApplyBitArray does not update it.
        /// </summary>
        public static readonly DependencyProperty ListOfSelectedGridIndiciesProperty =
          DependencyProperty.Register("ListOfSelectedGridIndicies", typeof(List<uint>), typeof(ctrlRegionSelector), new UIPropertyMetadata());

        /// <summary>
        /// The current selection as one bit per grid cell, indexed row-major as y * columnCount + x
        /// with row 0 at the top of the envelope. It is null until the first selection, and several
        /// methods change this instance in place through BitArray.Not, And and Or.
        /// </summary>
        public static readonly DependencyProperty SelectedBitArrayProperty =
            DependencyProperty.Register("SelectedBitArray", typeof (BitArray), typeof (ctrlRegionSelector),
                                        new UIPropertyMetadata());

        /// <summary>
        /// Value tolerance handed to the flood fill of the magic wand; UpdateTolerances resets it
        /// to a tenth of the raster's standard deviation each time a store is assigned.
        /// </summary>
        public static readonly DependencyProperty MagicWandToleranceProperty =
            DependencyProperty.Register("MagicWandTolerance", typeof(double), typeof(ctrlRegionSelector), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Passed to the flood fill as its contiguity switch for the magic wand.
        /// </summary>
        public static readonly DependencyProperty MagicWandIsContiguousProperty =
            DependencyProperty.Register("MagicWandIsContiguous", typeof(bool), typeof(ctrlRegionSelector), new UIPropertyMetadata(true));

        /// <summary>
        /// The five SelectTool flags are exclusive: turning one on turns the other four off inside
        /// its callback, and turning one off returns the map to the hand cursor.
        /// </summary>
        public static readonly DependencyProperty SelectToolIsRectangleProperty =
            DependencyProperty.Register("SelectToolIsRectangle", typeof(bool), typeof(ctrlRegionSelector), new PropertyMetadata(false, SelectToolIsRectangle_PropertyChanged));

        public static readonly DependencyProperty SelectToolIsCircleProperty =
            DependencyProperty.Register("SelectToolIsCircle", typeof(bool), typeof(ctrlRegionSelector), new PropertyMetadata(false, SelectToolIsCircle_PropertyChanged));

        public static readonly DependencyProperty SelectToolIsPointToPointProperty =
            DependencyProperty.Register("SelectToolIsPointToPoint", typeof(bool), typeof(ctrlRegionSelector), new PropertyMetadata(false, SelectToolIsPointToPoint_PropertyChanged));

        public static readonly DependencyProperty SelectToolIsFreehandProperty =
            DependencyProperty.Register("SelectToolIsFreehand", typeof(bool), typeof(ctrlRegionSelector), new PropertyMetadata(false, SelectToolIsFreehand_PropertyChanged));

        public static readonly DependencyProperty SelectToolIsMagicWandProperty =
            DependencyProperty.Register("SelectToolIsMagicWand", typeof(bool), typeof(ctrlRegionSelector), new PropertyMetadata(false, SelectToolIsMagicWand_PropertyChanged));

        #endregion

        #region main Properties

        public GlobalProperties Settings
        {
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }
        public MapControl MapControl
        {
            get { return (MapControl)GetValue(MapControlProperty); }
            set { SetValue(MapControlProperty, value); }
        }
        public RasterStore CurrentRasterStore
        {
            get { return (RasterStore)GetValue(CurrentRasterStoreProperty); }
            set { SetValue(CurrentRasterStoreProperty, value); }
        }

        /// <summary>
        /// When a non-null store is assigned, resets the magic-wand slider range and tolerance,
        /// refreshes the three distance labels and makes the map snap to the store's raster. A null
        /// store changes none of these, so the labels and map keep their last state. MapControl
        /// must already be set when a non-null store arrives.
        /// </summary>
        public static void CurrentRasterStorePropertyChanged(DependencyObject d,
                                                             DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                ((ctrlRegionSelector)d).UpdateTolerances();
                ((ctrlRegionSelector)d).UpdateDistanceDisplay();  //Recall that the the pixel size is meters here...
                ((ctrlRegionSelector)d).MapControl.RasterToSnapTo = ((RasterStore)e.NewValue).RasterName;
            }
        }
        public List<string> PossibleLayerNames
        {
            get { return (List<string>)GetValue(PossibleLayerNamesProperty); }
            set
            {
                SetValue(PossibleLayerNamesProperty, value);
            }
        }

        /// <summary>
        /// Can exist without a raster store...
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void PossibleLayerNamesPropertyChanged(DependencyObject d,
                                                             DependencyPropertyChangedEventArgs e)
        {
            // Keeps CurrentLayerName in step with the list: null or empty clears it, otherwise the
            // first name is chosen. Because the name property only calls its callback when the
            // value really changes, assigning a list whose first name equals the current one
            // raises no CurrentLayerNameChangedEvent.
            if (e.NewValue == null)
            {
                ((ctrlRegionSelector)d).CurrentLayerName = string.Empty;
            }
            else
            {
                var layerNames = (List<string>)e.NewValue;
                if (layerNames.Count > 0)
                {
                    ((ctrlRegionSelector) d).CurrentLayerName = ((ctrlRegionSelector) d).PossibleLayerNames[0];
                }
                else
                {
                    ((ctrlRegionSelector)d).CurrentLayerName = string.Empty;
                }
            }
        }



        /// <summary>
        /// This is what might end up being used outside to set the current rasterstore.
        /// </summary>
        public string CurrentLayerName
        {
            get { return (string)GetValue(CurrentLayerNameProperty); }
            set { SetValue(CurrentLayerNameProperty, value); }
        }
        /// <summary>
        /// WPF calls this only when the stored string differs from the old one, so each distinct
        /// new name raises CurrentLayerNameChangedEvent exactly once.
        /// </summary>
        public static void CurrentLayerNamePropertyChanged(DependencyObject d,
                                                             DependencyPropertyChangedEventArgs e)
        {
            //This is when the current layer name (later, raster store!) is changing for the control.
            ((ctrlRegionSelector)d).RaiseCurrentLayerNameChangedEvent();
        }

        /// <summary>
        /// Public so outside code can force listeners to re-read CurrentLayerName even when the
        /// value has not changed.
        /// </summary>
        public void RaiseCurrentLayerNameChangedEvent()
        {
            if (CurrentLayerNameChangedEvent != null)
            {
                CurrentLayerNameChangedEvent(this, new EventArgs());
            }
        }
        public bool RasterStoreRequired
        {
            get { return (bool)GetValue(RasterStoreRequiredProperty); }
            set { SetValue(RasterStoreRequiredProperty, value); }
        }
        public Dictionary<double, int> SelectedValueCounts
        {
            get { return (Dictionary<double, int>)GetValue(SelectedValueCountsProperty); }
            set { SetValue(SelectedValueCountsProperty, value); }
        }
        public DataStatistics SelectionStats
        {
            get { return (DataStatistics)GetValue(SelectionStatsProperty); }
            set { SetValue(SelectionStatsProperty, value); }
        }
        public List<double> ListOfSelectedValues
        {
            get { return (List<double>)GetValue(ListOfSelectedValuesProperty); }
            set
            {
                SetValue(ListOfSelectedValuesProperty, value); 
            }
        }

        private static void ListOfSelectedValues_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            // Only a change to null clears the related state; assigning a new list, as
            // ApplyBitArray does, leaves SelectedBitArray, the indices and the statistics alone.
            if (e.NewValue != e.OldValue && e.NewValue==null)
            {
                ((ctrlRegionSelector)dobj).ListOfSelectedGridIndicies = null;
                ((ctrlRegionSelector)dobj).SelectedBitArray = null;
                ((ctrlRegionSelector)dobj).SelectionStats = null;
            }
        }

        public List<uint> ListOfSelectedGridIndicies
        {
            get { return (List<uint>)GetValue(ListOfSelectedGridIndiciesProperty); }
            set { SetValue(ListOfSelectedGridIndiciesProperty, value); }
        }

        public BitArray SelectedBitArray
        {
            get { return (BitArray)GetValue(SelectedBitArrayProperty); }
            set { SetValue(SelectedBitArrayProperty, value); }
        }

        public double MagicWandTolerance
        {
            get { return (double)GetValue(MagicWandToleranceProperty); }
            set { SetValue(MagicWandToleranceProperty, value); }
        }

        public bool MagicWandIsContiguous
        {
            get { return (bool)GetValue(MagicWandIsContiguousProperty); }
            set { SetValue(MagicWandIsContiguousProperty, value); }
        }

        public bool SelectToolIsRectangle
        {
            get { return (bool)GetValue(SelectToolIsRectangleProperty); }
            set
            {
                SetValue(SelectToolIsRectangleProperty, value);
            }
        }

        /// <summary>
        /// Activating this tool runs the other four setters first. Only the tool that was on
        /// changes from true to false, so only its callback runs its off branch (hand cursor,
        /// inspection area layer deleted); the rectangle cursor is then set last, so it is the one
        /// that remains. The tool chooser shows only the active tool's button, and ToolSelected is
        /// raised.
        /// </summary>
        private static void SelectToolIsRectangle_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                // Turning the tool off, either directly or because another tool was chosen, resets
                // the cursor to the hand and removes the map's inspection area layer.
                if ((bool)e.NewValue)
                {
                    ((ctrlRegionSelector)dobj).SelectToolIsCircle = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsPointToPoint = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsFreehand = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsMagicWand = false;

                    ((ctrlRegionSelector)dobj).buttonSelectRectangle.Visibility = Visibility.Visible;
                    ((ctrlRegionSelector)dobj).buttonSelectCircle.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelecPointToPoint.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectFreehand.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectMagicWand.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).RaiseToolSelectedEvent();
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.SelectRectangle;
                }
                else
                {
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.Hand;
                    ((ctrlRegionSelector)dobj).MapControl.DeleteInspectionAreaLayer();
                }
            }
        }
        public bool SelectToolIsCircle
        {
            get { return (bool)GetValue(SelectToolIsCircleProperty); }
            set
            {
                SetValue(SelectToolIsCircleProperty, value);
            }
        }
        /// <summary>
        /// Works like the rectangle callback, but for the circle tool, whose cursor is
        /// SelectCircle.
        /// </summary>
        private static void SelectToolIsCircle_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                if ((bool)e.NewValue)
                {
                    ((ctrlRegionSelector)dobj).SelectToolIsRectangle = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsPointToPoint = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsFreehand = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsMagicWand = false;

                    ((ctrlRegionSelector)dobj).buttonSelectRectangle.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectCircle.Visibility = Visibility.Visible;
                    ((ctrlRegionSelector)dobj).buttonSelecPointToPoint.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectFreehand.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectMagicWand.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).RaiseToolSelectedEvent();
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.SelectCircle;
                }
                else
                {
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.Hand;
                    ((ctrlRegionSelector)dobj).MapControl.DeleteInspectionAreaLayer();
                }
            }
        }
        public bool SelectToolIsPointToPoint
        {
            get { return (bool)GetValue(SelectToolIsPointToPointProperty); }
            set
            {
                SetValue(SelectToolIsPointToPointProperty, value);
            }
        }
        /// <summary>
        /// Works like the rectangle callback, but for the point-to-point tool, whose cursor is
        /// SelectPoint.
        /// </summary>
        private static void SelectToolIsPointToPoint_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                if ((bool)e.NewValue)
                {
                    ((ctrlRegionSelector)dobj).SelectToolIsRectangle = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsCircle = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsFreehand = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsMagicWand = false;

                    ((ctrlRegionSelector)dobj).buttonSelectRectangle.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectCircle.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelecPointToPoint.Visibility = Visibility.Visible;
                    ((ctrlRegionSelector)dobj).buttonSelectFreehand.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectMagicWand.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).RaiseToolSelectedEvent();
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.SelectPoint;
                }
                else
                {
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.Hand;
                    ((ctrlRegionSelector)dobj).MapControl.DeleteInspectionAreaLayer();
                }
            }
        }
        public bool SelectToolIsFreehand
        {
            get { return (bool)GetValue(SelectToolIsFreehandProperty); }
            set
            {
                SetValue(SelectToolIsFreehandProperty, value);
            }
        }
        /// <summary>
        /// Works like the rectangle callback, but for the freehand tool, whose cursor is
        /// SelectFreehand.
        /// </summary>
        private static void SelectToolIsFreehand_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                if ((bool)e.NewValue)
                {
                    ((ctrlRegionSelector)dobj).SelectToolIsRectangle = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsCircle = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsPointToPoint = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsMagicWand = false;

                    ((ctrlRegionSelector)dobj).buttonSelectRectangle.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectCircle.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelecPointToPoint.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectFreehand.Visibility = Visibility.Visible;
                    ((ctrlRegionSelector)dobj).buttonSelectMagicWand.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).RaiseToolSelectedEvent();
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.SelectFreehand;
                }
                else
                {
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.Hand;
                    ((ctrlRegionSelector)dobj).MapControl.DeleteInspectionAreaLayer();
                }
            }
        }
        public bool SelectToolIsMagicWand
        {
            get { return (bool)GetValue(SelectToolIsMagicWandProperty); }
            set
            {
                SetValue(SelectToolIsMagicWandProperty, value);
            }
        }
        /// <summary>
        /// Works like the rectangle callback, but for the magic wand, whose cursor is MagicWand;
        /// its clicks arrive in mapper_MagicWandInitialPointSelectedEvent.
        /// </summary>
        private static void SelectToolIsMagicWand_PropertyChanged(DependencyObject dobj,
            DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                if ((bool)e.NewValue)
                {
                    ((ctrlRegionSelector)dobj).SelectToolIsRectangle = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsCircle = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsPointToPoint = false;
                    ((ctrlRegionSelector)dobj).SelectToolIsFreehand = false;

                    ((ctrlRegionSelector)dobj).buttonSelectRectangle.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectCircle.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelecPointToPoint.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectFreehand.Visibility = Visibility.Collapsed;
                    ((ctrlRegionSelector)dobj).buttonSelectMagicWand.Visibility = Visibility.Visible;
                    ((ctrlRegionSelector)dobj).RaiseToolSelectedEvent();
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.MagicWand;
                }
                else
                {
                    ((ctrlRegionSelector)dobj).MapControl.TypeOfCursor = MappingCursorType.Hand;
                    ((ctrlRegionSelector)dobj).MapControl.DeleteInspectionAreaLayer();
                }
            }
        }

        /// <summary>
        /// Builds VADataPath\LastGrower\LastFarm\Selections from Settings and creates the folder on
        /// each read if it is missing, so callers can use the path for file dialogs at once.
        /// </summary>
        public string SelectionSavingFolder
        {
            get
            {
                string folder = System.IO.Path.Combine(Settings.VADataPath, Settings.LastGrower);
                folder = System.IO.Path.Combine(folder, Settings.LastFarm);
                folder = System.IO.Path.Combine(folder, "Selections");
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                return folder;
            }
        }


        /// <summary>
        /// These read-only accessors expose named menu items and the root grid from the XAML so a
        /// host can rearrange or restyle them.
        /// </summary>
        public MenuItem MenuItemSelections
        {
            get { return menuItemSelections; }
        }
        public MenuItem MenuItemSelectAllIncludingBackground
        {
            get { return menuItemSelectAllIncludingBackground; }
        }
        public MenuItem MenuItemSelectAll
        {
            get { return menuItemSelectAll; }
        }
        public MenuItem MenuItemSelectNone
        {
            get { return menuItemSelectNone; }
        }
        public MenuItem MenuItemSelectInvert
        {
            get { return menuItemInvert; }
        }
        public MenuItem MenuItemSelectExpand
        {
            get { return menuItemExpand; }
        }
        public MenuItem MenuItemSelectContract
        {
            get { return menuItemContract; }
        }
        public MenuItem MenuItemSelectBuffer
        {
            get { return menuItemBuffer; }
        }
        public MenuItem MenuItemCollapseBackground
        {
            get { return menuItemCollapseBackground; }
        }
        public MenuItem MenuItemLoadSelectionFromDisk
        {
            get { return menuItemLoadSelectionFromDisk; }
        }
        public MenuItem MenuItemSaveSelectionToDisk
        {
            get { return menuItemSaveSelectionToDisk; }
        }
        public Grid RootGrid
        {
            get { return rootGrid; }
        }


        #endregion

        /// <summary>
        /// Setting DataContext to the control itself lets the XAML bind straight to its own
        /// dependency properties, such as the tool flags and the magic-wand settings.
        /// </summary>
        public ctrlRegionSelector()
        {
            InitializeComponent();

            // The map events are hooked in the Loaded handler rather than here, because MapControl
            // is normally assigned after construction.
            Loaded += ctrlRegionSelector_Loaded;

            DataContext = this;
        }

        private void ctrlRegionSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the map events are hooked only once, even if the control
            // is unloaded and loaded again.
            Loaded -= ctrlRegionSelector_Loaded;
            if (MapControl != null)
            {
                MapControl.SelectionChangedEvent += mapper_SelectionChangedEvent;
                MapControl.RectangleAreaSelectedEvent += MapControl_RectangleAreaSelectedEvent;
                MapControl.PolygonAreaSelectedEvent += MapControl_PolygonAreaSelectedEvent;
                MapControl.MagicWandInitialPointSelectedEvent += mapper_MagicWandInitialPointSelectedEvent;
            }
            else
            {
                // Without a map none of the selection events are connected, so map picks will have
                // no effect on this control.
                MessageBox.Show("An odd error has occurred. The map control in the region selector is null....");
            }
        }

        /// <summary>
        /// Whenever the map's selection changes, its current rings are read back and run through
        /// SetSelectionUsingBoundaries, which updates the values and raises SelectionChangedEvent.
        /// </summary>
        private void mapper_SelectionChangedEvent(object sender, EventArgs e)
        {
            var boundaries = MapControl.GetSelectionBoundaries();
            SetSelectionUsingBoundaries(boundaries);
        }

        /// <summary>
        /// Unchecks every tool toggle except the given one, which is matched by its Name.
        /// </summary>
        private void ReleaseAllSelectorToolsExcept(ToggleButton toggleButton)
        {
            ReleaseAllSelectorTools(toggleButton.Name);
        }

        /// <summary>
        /// Passes a name no toggle is expected to carry, so every checked toggle is released.
        /// </summary>
        public void ReleaseAllSelectorTools()
        {
            ReleaseAllSelectorTools("No tool has this name");
        }

        /// <summary>
        /// Sets the hand cursor, then unchecks each ToggleButton under stackPanelSelectionButtons
        /// whose Name differs from name. IsChecked.Value requires each toggle to have a definite
        /// checked state, not the indeterminate one.
        /// </summary>
        private void ReleaseAllSelectorTools(string name)
        {
            MapControl.TypeOfCursor = MappingCursorType.Hand;
            var childToggles = UIHelper.FindChildren<ToggleButton>(stackPanelSelectionButtons, child => child.Name != name);
            IEnumerator enumerator = childToggles.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var child = (ToggleButton)enumerator.Current;
                if (child.IsChecked.Value)
                {
                    child.IsChecked = false;
                }
            }
        }

        private void RaiseToolSelectedEvent()
        {
            if (ToolSelected != null)
            {
                ToolSelected(this, new EventArgs());
            }
        }

        /// <summary>
        /// Turns the map rectangle into an inclusive-exclusive range of columns and rows, marks
        /// those cells in a new bit array and applies it. Shift adds and Ctrl subtracts; any other
        /// combination, including Shift and Ctrl together, replaces the selection, since the
        /// comparison is exact.
        /// </summary>
        private void MapControl_RectangleAreaSelectedEvent(object sender, MapControl.OnRectangleAreaSelectedEventArgs e)
        {
            if (CurrentRasterStore != null)
            {
                double[,] grid = CurrentRasterStore.GetGrid();
                // The first grid dimension is taken as the column count, and the bit index below
                // is row * columnCount + column.
                int columnCount = grid.GetLength(0);
                int rowCount = grid.GetLength(1);
                var boundaries = new List<System.Windows.Point>();
                double cellWidth = CurrentRasterStore.CellWidth;
                double cellHeight = CurrentRasterStore.CellHeight;

                // Column offsets count from the envelope's left edge and row offsets count down
                // from its top edge, each rounded to the nearest whole cell by Convert.ToInt32.
                // For example, with an envelope at X=0, Y=0, width 100, height 50 and 10-unit
                // cells (10 columns, 5 rows), a rectangle at X=23, Y=12, width 30, height 20 gives
                // colStart round(2.3)=2 and rowStart round((50-32)/10)=2.
                int colStart = Convert.ToInt32(Math.Max(0d, (e.Rectangle.X - CurrentRasterStore.Envelope.X) / cellWidth));
                int rowStart = Convert.ToInt32(Math.Max(0d, (CurrentRasterStore.Envelope.Y + CurrentRasterStore.Envelope.Height - (e.Rectangle.Y + e.Rectangle.Height)) / cellHeight));
                // The stops are the start plus the rectangle size in cells, capped at the grid
                // size. In the example, colStop = min(10, 2+3) = 5 and rowStop = min(5, 2+2) = 4,
                // so columns 2 to 4 of rows 2 and 3 are selected, starting at index 2*10+2 = 22.
                int colStop = Convert.ToInt32(Math.Min((double)columnCount, colStart + e.Rectangle.Width / cellWidth));
                int rowStop = Convert.ToInt32(Math.Min((double)rowCount, rowStart + e.Rectangle.Height / cellHeight));

                var bitArray = new BitArray(grid.Length);
                for (int y = rowStart; y < rowStop; y++)
				{
                 	int offset = y*columnCount;
                    for (int x = colStart; x < colStop; x++)
                    {
                        bitArray[offset + x] = true;
                    }
				}
                ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, bitArray, e.ModifierKeysKeyDown == ModifierKeys.Shift ? SelectionType.Add : e.ModifierKeysKeyDown == ModifierKeys.Control ? SelectionType.Subtract : SelectionType.Replace);

            }
        }

        /// <summary>
        /// Rasterises a finished polygon or freehand outline with a scanline fill over the current
        /// store and applies it with the same Shift/Ctrl rule as rectangles. A null boundary is
        /// ignored.
        /// </summary>
        private void MapControl_PolygonAreaSelectedEvent(object sender, MapControl.OnPolygonAreaSelectedEventArgs e)
        {
            if (CurrentRasterStore != null)
            {
                if (e.Boundary != null)
                {
                    var bitArray = RasterMorphs.GetPoygonBitArrayByScanline(CurrentRasterStore, e.Boundary);
                    ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, bitArray, e.ModifierKeysKeyDown == ModifierKeys.Shift ? SelectionType.Add : e.ModifierKeysKeyDown == ModifierKeys.Control ? SelectionType.Subtract : SelectionType.Replace);
                }
            }
        }

        /// <summary>
        /// Converts the clicked real-world point to a grid cell and flood-fills from it, using
        /// MagicWandTolerance and MagicWandIsContiguous, into a bit array that is applied with the
        /// usual Shift/Ctrl rule.
        /// </summary>
        private void mapper_MagicWandInitialPointSelectedEvent(object sender, MapControl.OnPointPickedEventArgs e)
        {

            if (CurrentRasterStore != null)
            {
                double[,] grid = CurrentRasterStore.GetGrid();
                Int32Point gridLocation = RasterMorphs.GetGridLocation(CurrentRasterStore.Envelope, CurrentRasterStore.GetGrid(), e.location_Real);
                // Clicks outside the grid, where x is not in 0..columns-1 or y is not in 0..rows-1
                // of the grid's dimensions, are ignored, so the flood fill never starts off the
                // raster.
                if (gridLocation.X >= 0 && gridLocation.X <= grid.GetLength(0)-1 && gridLocation.Y >= 0 && gridLocation.Y <= grid.GetLength(1)-1)
                {
                    BitArray bitArray = GridHelpers.GetSelectedBitArrayUsingFlood(grid, gridLocation, MagicWandTolerance,
                                                                                  MagicWandIsContiguous);
                    ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, bitArray, e.ModifierKeysKeyDown == ModifierKeys.Shift ? SelectionType.Add : e.ModifierKeysKeyDown == ModifierKeys.Control ? SelectionType.Subtract : SelectionType.Replace);
                }
            }

        }
        
        /// <summary>
        /// Collects the non-null values of cells whose real-world centres lie inside any of the
        /// rings. It scans only each ring's bounding box of cells and tests each cell with
        /// PointInPolygon. A cell inside two rings adds its value once per ring.
        /// </summary>
        private List<double> GetSelectedValuesByPointInPolygon(List<List<System.Windows.Point>> listOfSelectionBoundaries)
        {
            double[,] grid = CurrentRasterStore.GetGrid();
            int columnCount = CurrentRasterStore.ColumnCount;
            int rowCount = CurrentRasterStore.RowCount;
            double nullValue = CurrentRasterStore.NullValue;

            var selectedValues = new List<double>();

            foreach (List<System.Windows.Point> boundary in listOfSelectionBoundaries)
            {
                // The bounding box of the ring in world coordinates; the min and max corners are
                // then mapped to grid cells.
                double minX = double.MaxValue;
                double maxX = double.MinValue;
                double minY = double.MaxValue;
                double maxY = double.MinValue;
                foreach (System.Windows.Point point in boundary)
                {
                    minX = Math.Min(point.X, minX);
                    minY = Math.Min(point.Y, minY);
                    maxX = Math.Max(point.X, maxX);
                    maxY = Math.Max(point.Y, maxY);
                }
                // The minimum world Y maps to startPoint and the maximum to endPoint. The y loop
                // below runs from endPoint.Y up to startPoint.Y, so the code expects higher world
                // Y to give a lower row index, matching row 0 at the top of the envelope.
                Int32Point startPoint = RasterMorphs.GetGridLocation(
                    CurrentRasterStore.Envelope, grid, new System.Windows.Point(minX, minY));
                Int32Point endPoint = RasterMorphs.GetGridLocation(
                    CurrentRasterStore.Envelope, grid, new System.Windows.Point(maxX, maxY));
                // Clamps the corners to the grid on the sides the loops depend on: the left
                // column, the right column, the bottom row (the largest index) and the top row
                // (index 0).
                if (startPoint.X < 0)
                {
                    startPoint.X = 0;
                }
                if (endPoint.X > columnCount - 1)
                {
                    endPoint.X = columnCount - 1;
                }
                if (startPoint.Y > rowCount - 1)
                {
                    startPoint.Y = rowCount - 1;
                }
                if (endPoint.Y < 0)
                {
                    endPoint.Y = 0;
                }

                for (int x = startPoint.X; x <= endPoint.X; x++)
                {
                    for (int y = endPoint.Y; y <= startPoint.Y; y++)
                    {
                        System.Windows.Point realLoc = RasterMorphs.GetRasterLocation(CurrentRasterStore, x, y);
                        // Each cell is tested at the world location returned by GetRasterLocation
                        // for its column and row, and null cells are skipped even when they lie
                        // inside.
                        if (PolygonMath.PointInPolygon(boundary, realLoc))
                        {
                            double val = grid[x, y];
                            if (val != nullValue)
                            {
                                selectedValues.Add(grid[x, y]);
                            }
                        }
                    }
                }
            }
            return selectedValues;
            
        }

        /// <summary>
        /// Gathers raster values (despite the list's name) inside stair-step rings by sampling rows
        /// at pixelSize intervals. Only vertical edges produce crossings, so the rings are expected
        /// to consist of axis-aligned steps. Each ring is closed in place by appending its first
        /// point, which changes the caller's list.
        /// </summary>
        private List<double> GetSelectedValuesByScanLine(List<List<System.Windows.Point>> listOfSelectionBoundaries, double pixelSize)
        {
            var listOfGridIndicies = new List<double>();
            double[,] grid = CurrentRasterStore.GetGrid();
            Rect envelope = CurrentRasterStore.Envelope;
            double nullValue = CurrentRasterStore.NullValue;
            
            foreach (List<System.Windows.Point> boundary in listOfSelectionBoundaries)
            {
                // The polygon must be closed...
                if (boundary[boundary.Count - 1] != boundary[0]) boundary.Add(boundary[0]);

                // Each node is a crossing: the key is the Y of a sampled row, the value the X of
                // the vertical edge it crosses.
                List<KeyValuePair<double, double>> nodes = new List<KeyValuePair<double, double>>();
                for (int j = 0; j < boundary.Count - 1; j++)
                {
                    // Horizontal and sloped segments are skipped, since only a segment with equal
                    // X at both ends can be split into row crossings here.
                    if (boundary[j].X == boundary[j + 1].X)
                    {
                        // Vertical segment...
                        int refinedLineCount = Convert.ToInt32(Math.Abs(boundary[j + 1].Y - boundary[j].Y) / pixelSize);
                        int sign = Math.Sign(boundary[j + 1].Y - boundary[j].Y);

                        for (int k = 0; k < refinedLineCount; k++)
                        {
                            // Sample rows fall at the centres of the pixel-sized steps along the
                            // edge. For example, an edge from (5,0) to (5,30) with pixelSize 10
                            // gives round(30/10)=3 nodes at Y 5, 15 and 25; the same edge drawn
                            // downward gives 25, 15 and 5, so both directions hit the same row
                            // centres.
                            double yLocation = boundary[j].Y + sign * k * pixelSize + sign * pixelSize / 2;
                            nodes.Add(new KeyValuePair<double, double>(yLocation, boundary[j].X));
                        }
                    }
                }
                // Order the list by ascending Y...
                var linesYSorted = nodes.GroupBy(nodes1 => nodes1.Key).OrderBy(g => g.Key).Select(g => g.Key).ToList();
                // Now iterate over the lines and compute which grid cell we are on...
                foreach (double lineY in linesYSorted)
                {
                    // All crossings on this row, matched on Y rounded to six decimals, sorted left
                    // to right; consecutive pairs are taken as entering and leaving the ring.
                    List<double> lineXsOrdered = nodes.Where(nodes1 => Math.Round(nodes1.Key, 6) == Math.Round(lineY, 6)).OrderBy(nodes1 => nodes1.Value).Select(nodes1 => nodes1.Value).ToList();
                    // Pairs are read as (k, k+1), so each row must have an even number of
                    // crossings or the index k+1 runs past the list.
                    for (int k = 0; k < lineXsOrdered.Count; k += 2)
                    {
                        // The span between a pair is sampled at pixel centres. For a ring with
                        // vertical edges at X=0 and X=30 and pixelSize 10, each row gives
                        // round(30/10)=3 samples at X 5, 15 and 25, and null values are dropped.
                        int refinedLineCount = Convert.ToInt32((lineXsOrdered[k + 1] - lineXsOrdered[k])/pixelSize);
                        for (int i = 0; i < refinedLineCount; i++)
                        {
                            double value = RasterMorphs.GetRasterValue(grid, envelope, nullValue,
                                                                                      lineXsOrdered[k] + i*pixelSize +
                                                                                      pixelSize/2, lineY);
                            if (value != nullValue)
                            {
                                listOfGridIndicies.Add(value);
                            }
                        }
                    }
                }
            }
            return listOfGridIndicies;
        }
        
        /// <summary>
        /// Turns a selection bit array into the rings drawn on the map. Cells are grouped into
        /// connected clumps inside the bounding window of the set bits. Clumps of unselected cells
        /// that touch the window's edge are treated as outside and skipped; every other clump,
        /// selected areas and enclosed unselected holes alike, is traced into an outer ring. Both
        /// passes run in parallel, so the order of rings in the result is not fixed.
        /// </summary>
        private List<List<System.Windows.Point>> GetBoundariesFromBitArray(RasterStore rasterStore, BitArray bitArray)
        {
            // create a clump id array of the entire rasterstore indicating locations inside/outside the selection window;
            int columnCount = rasterStore.ColumnCount;
            int rowCount = rasterStore.RowCount;
            Dictionary<int, List<int>> adjacencyList;
            // The bounding window of the set bits; the loops below treat colStop and rowStop as
            // inclusive.
            Rect bounds = GridHelpers.BitArrayBounds(bitArray, columnCount, rowCount);
            int colStart =  (int)bounds.X;
            int colStop = (int)bounds.X + (int)bounds.Width;
            int rowStart = (int)bounds.Y; 
            int rowStop = (int)bounds.Y + (int)bounds.Height; 
            // Clump ids cover the whole grid in row-major order, so clumpIdArray[row * columnCount
            // + column] is the clump of that cell.
            int[] clumpIdArray = ZoneClumperUsingBitArrayAndArrays.FindOriginalZonesByScanMethod(columnCount, rowCount, bitArray, bounds, out adjacencyList);

            var listOfClumpIds = new ConcurrentDictionary<int, bool>();
            // First pass: records every clump id seen in the window with false, then flags as true
            // each clump that has an unselected cell lying on the window's border.
            Parallel.For(rowStart, rowStop + 1, y =>
            {
            	int rowOffset = y*columnCount;
                for (int x = colStart; x <= colStop; x++)
                    {
                        int gridOffset = rowOffset + x;
                        int tempClumpId = clumpIdArray[gridOffset];
                        if (!listOfClumpIds.ContainsKey(tempClumpId))
                        {
                            listOfClumpIds.TryAdd(tempClumpId, false);
                        }
                        if (!bitArray[gridOffset])
                        {
                            // An unselected cell on the border links its clump to the space
                            // outside the selection, so that clump is not a hole and gets no ring.
                            if (x == colStart || x == colStop || y == rowStart || y == rowStop)
                            {
                                // Either this point is inside our selection window or it is touching the boundary of our selection window
                                if (!listOfClumpIds[tempClumpId])
                                {
                                    listOfClumpIds[tempClumpId] = true;
                                }
                            }
                        }
                    }
            });
            // Ring lists are added from several threads, so a concurrent bag collects them.
            var boundaries = new ConcurrentBag<List<System.Windows.Point>>();

            // Second pass: each clump still marked false is located within the window, copied into
            // its own small bit array and vectorised.
            Parallel.ForEach(listOfClumpIds, kvp =>
            {
                if (!kvp.Value)
                {
                    int minColumn = int.MaxValue;
                    int maxColumn = int.MinValue;
                    int minRow = int.MaxValue;
                    int maxRow = int.MinValue;
                    bool clumpIsInsideSelection = false;
                    // Rows are scanned top to bottom to find the clump's extent. After the clump
                    // has been seen, the first row without any of its cells ends the scan, so a
                    // clump is expected to span an unbroken run of rows.
                    for (int row = rowStart; row <= rowStop; row++)
                    {
                        int rowOffset = row * columnCount;
                        int columnCountOfOuterIdCells = 0;
                        for (int column = colStart; column <= colStop; column++)
                        {
                            if (clumpIdArray[rowOffset + column] == kvp.Key)
                            {
                                clumpIsInsideSelection = true;
                                columnCountOfOuterIdCells++;
                                minColumn = column < minColumn ? column : minColumn;
                                maxColumn = column > maxColumn ? column : maxColumn;
                                minRow = row < minRow ? row : minRow;
                                maxRow = row > maxRow ? row : maxRow;
                            }
                        }
                        if (clumpIsInsideSelection)
                        {
                            /* There is no space between the window and the outer edges of a clump...see figure 1 below.
                            // An example might be a case where the entire selection extends from the left to the right edge
                            // and the clump of 'outside' cells only has one row...if this rows contains the lowest ID only
                            // (in other words it is completely surrounded by the selection), then there would not be a bounding
                            // box...there would only be a single line extending from one side to the other...
                            // Figure 1 is such an example
                            // === === === === === === === === === === === === === === === === === === === === === === === === ===
                            //  i    i    i    i    i    i    i    i    i    I    I    I    I    I    I    I    I    I    I    i    i
                            //===   === === === === === === === === === ==================================================== ===
                            //                                   /\                                                ==
                            // === ====================================================== === === === === === === === === =====
                            //  i    i    i    i    i    i    i    i    i    I    I    I    I    I    I    I    I    I    I    i    i
                            //----------------------------------------------------------------------------------------------------
                            //  i    i    i    i    i    i    i    i    i    I    I    I    I    I    I    U    I    I    I    i    i
                            //---------------------------------------------------------------------|PROBLEM|-----------------------
                            // === === === === === === ======================================================= === === === ===
                            //  i    i    i    i    i    i    i    i    i    I    I    I    I     i     i     i    i    i    i    i
                            //===   === === === === === ====================================================== === === ===   ===
                            */
                            if (columnCountOfOuterIdCells == 0) break;
                        }
                    }
                    // The clump's world envelope starts minColumn cells from the left; its Y is
                    // the bottom of the block, since rows count down from the top. With an
                    // envelope at Y=0, height 50, 10-unit cells, minRow 1 and 2 rows, Y = 50 - (10
                    // + 20) = 20 and the height is 20, covering world Y 20 to 40.
                    int numColumns = maxColumn + 1 - minColumn;
                    int numRows = maxRow + 1 - minRow;
                    
                    // Assuming this consistancy with the ll corner to ul corner of top left rastercell...
                    Rect envelope = new Rect(rasterStore.Envelope.X + minColumn*rasterStore.CellWidth,
                                             rasterStore.Envelope.Y + rasterStore.Envelope.Height - (minRow*rasterStore.CellHeight + numRows*rasterStore.CellHeight),
                                             numColumns * rasterStore.CellWidth,
                                             numRows * rasterStore.CellHeight);
                    
                    // A row-major mask of size numColumns by numRows with the clump's cells set,
                    // indexed as (row - minRow) * numColumns + (column - minColumn).
                    var tempBitArray = new BitArray(numColumns*numRows);
                    for (int column = minColumn; column <= maxColumn; column++)
                    {
                        for (int row = minRow; row <= maxRow; row++)
                        {
                            if (clumpIdArray[row*columnCount + column] == kvp.Key)
                            {
                                tempBitArray[(row - minRow)*numColumns + column - minColumn] = true;
                            }
                        }
                    }
                    // The outer ring is traced from the mask in world units, and points lying on a
                    // straight run are then dropped, so only corner points remain.
                    List<System.Windows.Point> boundary = BitArrayVectorizer.GetClumpOuterRing(envelope, rasterStore.CellWidth, tempBitArray, numColumns, numRows);
                    boundary = LineSimplifier.RemoveColinearPointsFromRing(boundary);

                    boundaries.Add(boundary);
                }
            });

            return boundaries.ToList();
        }

        /// <summary>
        /// Lists the cells carrying a given clump id in a 2-D id array scanned column by column.
        /// After the first hit, the first column with no hit ends the scan, so the clump is
        /// expected to occupy an unbroken run of columns; rowHasGrid tracks the current x column.
        /// </summary>
        private List<CommonLib.HelperCode.Int32Point> GetListOfGridCellsFromClumpIdArrayWhereIdIs(uint[,] clumpIdArray, uint id)
        {
            bool foundOne = false;
            List<Int32Point> gridCells = new List<Int32Point>();
            int columnCount = clumpIdArray.GetLength(0);
            int rowCount = clumpIdArray.GetLength(1);
            for (int x = 0; x < columnCount; x++)
            {
                bool rowHasGrid = false;
                for (int y = 0; y < rowCount; y++)
                {
                    if (clumpIdArray[x, y] == id)
                    {
                        gridCells.Add(new CommonLib.HelperCode.Int32Point(x, y));
                        foundOne = true;
                        rowHasGrid = true;
                    }
                }
                if (foundOne && !rowHasGrid) break;
            }
            return gridCells;
        }

        /// <summary>
        /// Returns the outer ring of one clump, followed by rings for clumps enclosed in it.
        /// listOfGridIndicies is the very list stored in clumpMembers, so the RemoveAll below also
        /// changes the dictionary's entry for this clump.
        /// </summary>
        private List<List<System.Windows.Point>> GetZoneBoundaries(RasterStore rasterStore, Dictionary<uint, List<uint>> clumpMembers, uint[,] clumpIdArray, uint clumpIdOfInterest, out List<uint> listOfGridIndicies)
        {
            listOfGridIndicies = clumpMembers[clumpIdOfInterest];
            var listOfGridCells = new List<Int32Point>(listOfGridIndicies.Count);
            foreach(uint i in listOfGridIndicies)
            {
                listOfGridCells.Add(GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(rasterStore.ColumnCount,
                                                                                        rasterStore.RowCount, i));
            }

            // Try first to find the outer ring...
            List<System.Windows.Point> boundary = ClumpVectorizer.GetClumpOuterRing(rasterStore, listOfGridCells);
            // The first ring in the result is always this simplified outer ring; hole rings are
            // appended after it.
            boundary = LineSimplifier.RemoveColinearPointsFromRing(boundary);

            var enclosedClump = new List<List<System.Windows.Point>>() {boundary};

            // A hole is suspected when the ring's area exceeds the clump's cell count times the
            // current store's cell height squared. For example, a 5 by 5 ring of 10-unit cells has
            // area 2500, but a clump of 24 cells accounts for only 2400, so the search for an
            // inner clump runs.
            double polygonArea = PolygonMath.PolygonArea(boundary);
            // Figure out if there is an inner zone clump represented by a hole in this clump...
            if (polygonArea > (listOfGridIndicies.Count*Math.Pow(CurrentRasterStore.CellHeight, 2)))
            {
                // How do we pick which pixel to use as a startpoint for searching for the inner boundary?  We can get possibilities,
                // but need to test them...
                List<CommonLib.HelperCode.Int32Point> potentials = ClumpVectorizer.GetInternalPixelPosibilities(clumpIdArray, listOfGridIndicies);
                // we now need to see if this point is contained by the boundary...
                List<uint> alreadyEncountered = new List<uint>();
                // Candidate inner pixels are reduced to one per distinct clump id, so each
                // enclosed clump is traced only once.
                List<CommonLib.HelperCode.Int32Point> actualOnes = new List<CommonLib.HelperCode.Int32Point>();
                foreach (CommonLib.HelperCode.Int32Point point in potentials)
                {
                    uint clumpId = clumpIdArray[point.X, point.Y];
                    if (!alreadyEncountered.Contains(clumpId))
                    {
                        // The clump has not been encountered, we can select it...
                        alreadyEncountered.Add(clumpId);
                        actualOnes.Add(point);
                    }
                }

                List<CommonLib.HelperCode.Int32Point> actualOnes2 = new List<CommonLib.HelperCode.Int32Point>();
                // A single candidate is accepted without a test; with several, only those whose
                // cell location falls inside the outer ring are kept.
                if (actualOnes.Count == 1)
                {
                    actualOnes2 = actualOnes;
                }
                else
                {
                    foreach(CommonLib.HelperCode.Int32Point point in actualOnes)
                    {
                        System.Windows.Point pointInRealWorld = RasterMorphs.GetRasterLocation(rasterStore, point.X, point.Y);
                        if(PolygonMath.PointInPolygon(boundary, pointInRealWorld))
                        {
                            actualOnes2.Add(point);
                        }
                    }
                }

                // Each accepted inner clump is traced by the dictionary overload of
                // GetZoneBoundary and appended as a further ring.
                foreach (CommonLib.HelperCode.Int32Point point in actualOnes2)
                {
                    List<uint> gridIndiciesInsideBoundary = new List<uint>();
                    enclosedClump.Add(GetZoneBoundary(rasterStore, clumpMembers, clumpIdArray, clumpIdArray[point.X, point.Y], out gridIndiciesInsideBoundary ));
                    var setToRemove = new HashSet<uint>(gridIndiciesInsideBoundary);
                    // Any of the inner clump's indices are dropped from this clump's index list,
                    // so the returned indices cover only the zone and not its holes.
                    listOfGridIndicies.RemoveAll(x => setToRemove.Contains(x));
                }
            }
                
            return enclosedClump;
        }

        /// <summary>
        /// Scans the whole 2-D id array, marks each cell with the given id in a new row-major bit
        /// array as well as in a cell list, and traces and simplifies that clump's outer ring. No
        /// hole handling is done here.
        /// </summary>
        private List<System.Windows.Point> GetZoneBoundary(RasterStore rasterStore, uint[,] clumpIdArray, uint clumpIdOfInterest, out BitArray bitArray)
        {
            int columnCount = clumpIdArray.GetLength(0);
            int rowCount = clumpIdArray.GetLength(1);
            bitArray = new BitArray(clumpIdArray.Length);
            List<Int32Point> listOfGridCells = new List<Int32Point>();
            for (int x = 0; x < columnCount; x++)
            {
                for (int y = 0; y < rowCount; y++)
                {
                    if (clumpIdArray[x, y] == clumpIdOfInterest)
                    {
                        listOfGridCells.Add(new Int32Point(x, y));
                        // The bit index comes from GridHelpers' row-major conversion with the id
                        // array's first dimension as the column count.
                        bitArray.Set((int)GridHelpers.GetRowMajorOrderIndexWithoutBoundsChecks(columnCount, x, y), true);
                    }
                }
            }
            // Try first to find the outer ring...
            List<System.Windows.Point> boundary = ClumpVectorizer.GetClumpOuterRing(rasterStore, listOfGridCells);
            boundary = LineSimplifier.RemoveColinearPointsFromRing(boundary);
            return boundary;
        }
        /// <summary>
        /// Like GetZoneBoundaries but without the hole search: it returns only the simplified outer
        /// ring, and the out list is the clump's own list inside clumpMembers.
        /// </summary>
        private List<System.Windows.Point> GetZoneBoundary(RasterStore rasterStore, Dictionary<uint, List<uint>> clumpMembers, uint[,] clumpIdArray, uint clumpIdOfInterest, out List<uint> listOfGridIndicies)
        {
            listOfGridIndicies = clumpMembers[clumpIdOfInterest];
            var listOfGridCells = new List<Int32Point>(listOfGridIndicies.Count);
            foreach (uint i in listOfGridIndicies)
            {
                listOfGridCells.Add(GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(rasterStore.ColumnCount,
                                                                                        rasterStore.RowCount, i));
            }

            // Try first to find the outer ring...
            List<System.Windows.Point> boundary = ClumpVectorizer.GetClumpOuterRing(rasterStore, listOfGridCells);
            boundary = LineSimplifier.RemoveColinearPointsFromRing(boundary);
            return boundary;

        }

        /// <summary>
        /// Selects the cells that CreateSingleZone accepts between the store's own minimum and
        /// maximum Z statistics, replacing any current selection. The dimensions come from
        /// CurrentRasterStore, so the given store is expected to be the current one.
        /// </summary>
        public void SelectAll(RasterStore rasterStore)
        {
            if (rasterStore != null)
            {
                BitArray selectAll = GridHelpers.CreateSingleZone(rasterStore.GetGrid(),
                                                                  rasterStore.ZStatistics.Minimum,
                                                                  rasterStore.ZStatistics.Maximum);
                ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, selectAll, SelectionType.Replace);
            }
            // Listeners are told even when rasterStore was null and nothing changed.
            if(SelectAllEvent!=null)
            {
                SelectAllEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Marks every cell, including null background cells, and replaces the selection. Null
        /// cells still add no values, because ApplyBitArray filters them out.
        /// </summary>
        private void SelectAllIncludingBackground()
        {
            if (CurrentRasterStore != null)
            {
                var bitArray = new BitArray(CurrentRasterStore.GetGrid().Length);
                bitArray.SetAll(true);
                ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, bitArray, SelectionType.Replace);
            }
        }

        /// <summary>
        /// Replaces the selection with an all-false array, which empties the values, sets the
        /// statistics and counts to null and redraws the map from an empty selection.
        /// </summary>
        public void SelectNone()
        {
            if (CurrentRasterStore != null)
            {
                BitArray selectNone = new BitArray(CurrentRasterStore.GetGrid().Length);
                selectNone.SetAll(false);
                ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, selectNone, SelectionType.Replace);
            }
            if (SelectNoneEvent != null)
            {
                SelectNoneEvent(this, new EventArgs());
            }
        }

        // ReSharper disable UnusedMember.Local
        private void SelectByMaskGrid(RasterStore rasterStore, double[,] grid)
        {
            // Setting the values to null first clears the bit array, indices and statistics
            // through the property callback; this path never rebuilds SelectedBitArray.
            ListOfSelectedValues = null;
            ListOfSelectedGridIndicies = new List<uint>();
            // The mask grid is placed into a copy of the store, and the cells with values between
            // 0.5 and 1.5, in effect those marked 1, become a single zone.
            RasterStore prunedMask = RasterMorphs.CloneRasterStore(rasterStore);
            prunedMask.SetGrid(grid); // removed zeros
            prunedMask = RasterMorphs.CreateSingleZone(prunedMask, .5, 1.5);

            // Store from native field operations - depends on current rasterstore (rate zones, posts, etc)
            // and creates it's own clumpings out of that raster store...  Does not use theoretical areas.
            Dictionary<uint, List<uint>> clumpMembers;
            // Clumps the zone grid; clumpMembers maps each clump id to its row-major cell indices.
            uint[,] clumpIdArray = ZoneClumper.FindOriginalZonesByScanMethod(prunedMask, out clumpMembers);
            var listOfGeometryAndCreationParms = new List<List<System.Windows.Point>>();
            var clumpedIdsAlreadyDrawn = new List<uint>();
            double[,] tempGrid = prunedMask.GetGrid();
            double nullValue = prunedMask.NullValue;
            foreach(uint tempClumpId in clumpMembers.Keys)
            {
                // We need to avoid multiple clumps of the same zone - i.e. 0 located
                // on the edges of a field in multiple clumps...
                // some maps have discrete value zones stacked/restacked (typically around
                // the outside of the field).  If you have multiple copies of the same zone
                // id attempting to use voronoi-based boundary routine, it fails.  
                // Causes a failure in the voronoi algorithm
                if (!clumpedIdsAlreadyDrawn.Contains(tempClumpId))
                {
                    // The clump has not been encountered, we can select it...
                    Int32Point tempPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(rasterStore.ColumnCount, rasterStore.RowCount,
                                                                                                clumpMembers[tempClumpId][0]);
                    // The clump's value is read from its first member, and clumps lying on null
                    // cells are skipped so those areas stay unselected.
                    double value = tempGrid[tempPoint.X, tempPoint.Y];
                    // Actually, I need to not draw it if the value of the zone id is null (will just leave that part
                    // of the field unselected).
                    if (value != nullValue)
                    {
                        List<uint> selectedGridIndicies;
                        // Adds the clump's outer ring and any hole rings to the drawing list, and
                        // its indices, minus the holes, to the selected indices.
                        listOfGeometryAndCreationParms.AddRange(GetZoneBoundaries(prunedMask, clumpMembers, clumpIdArray, tempClumpId, out selectedGridIndicies));
                        ListOfSelectedGridIndicies.AddRange(selectedGridIndicies);
                    }
                }

            }

            var listofClumpPoints = new List<Int32Point>(ListOfSelectedGridIndicies.Count);
            foreach (uint i in ListOfSelectedGridIndicies)
            {
                listofClumpPoints.Add(GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(rasterStore.ColumnCount,
                                                                                        rasterStore.RowCount, i));
            }

            var temporaryList = new List<double>();
            double[,] tempGrid2 = rasterStore.GetGrid();
            foreach (Int32Point point in listofClumpPoints)
            {
                // Values are taken from the original store's grid, not from the zone grid, and
                // null cells are dropped.
                if (tempGrid2[point.X, point.Y] != CurrentRasterStore.NullValue)
                {
                    temporaryList.Add(tempGrid2[point.X, point.Y]);
                }
            }
            // The values were cleared at the top of this method, so in this flow the new list is
            // assigned rather than appended.
            if (ListOfSelectedValues == null)
            {
                ListOfSelectedValues = temporaryList;
            }
            else
            {
                ListOfSelectedValues.AddRange(temporaryList);
            }
            // Set before the map is updated, so a selection change reported back by the map keeps
            // these values rather than rescanning.
            _selectedValuesExist = true;
            if (ListOfSelectedValues.Count > 0)
            {
                SelectionStats = StatsHelpers.GetStatisticsFromList(ListOfSelectedValues);
            }
            else
            {
                SelectionStats = null;
            }
            MapControl.SetSelectionLayer(listOfGeometryAndCreationParms);
        }
        // ReSharper restore UnusedMember.Local

        private void InvertSelection()
        {
            // Flips the selection: with no selection yet, the inverse is every cell, background
            // included; otherwise every bit is negated and reapplied. InvertSelectionEvent is
            // raised even without a raster store.
            if (CurrentRasterStore != null)
            {
                if(SelectedBitArray == null)
                {
                    SelectAllIncludingBackground();
                }
                else
                {
                    // BitArray.Not inverts this instance in place and returns it, so the stored
                    // selection object itself is changed before ApplyBitArray sees it.
                    SelectedBitArray = SelectedBitArray.Not();
                    ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, SelectedBitArray, SelectionType.Replace);
                }
            }
            if(InvertSelectionEvent!=null)
            {
                InvertSelectionEvent(this, new EventArgs());
            } 
        }

        public void SelectAllCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            SelectAll(CurrentRasterStore);
        }

        public void SelectAllCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when no raster store is required or one is loaded; with no store, the
            // handler only raises SelectAllEvent.
            e.CanExecute = !RasterStoreRequired || CurrentRasterStore != null;
        }
        
        public void SelectAllIncludingBackgroundCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            SelectAllIncludingBackground();
        }

        /// <summary>
        /// Needs a store regardless of RasterStoreRequired, because the method sizes its bit array
        /// from the store's grid.
        /// </summary>
        public void SelectAllIncludingBackgroundCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentRasterStore != null;
        }

        public void SelectNoneCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            SelectNone();
        }

        public void SelectNoneCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // When a store is required, clearing also needs a map that already shows a selection
            // layer; otherwise it is always enabled.
            e.CanExecute = RasterStoreRequired ? CurrentRasterStore != null && MapControl != null && MapControl.SelectionLayerExists() : true;
        }

        public void SelectInvertCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            InvertSelection();
        }

        /// <summary>
        /// Inverting with no selection selects everything, so only a store is needed, and only when
        /// one is required.
        /// </summary>
        public void SelectInvertCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = RasterStoreRequired ? CurrentRasterStore != null : true;
        }
        
        public void SelectExpandCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            ExpandSelection();
        }

        /// <summary>
        /// Expand, contract and collapse all read SelectedBitArray, so they are enabled only once
        /// the map shows a selection layer.
        /// </summary>
        public void SelectExpandCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentRasterStore != null && MapControl != null && MapControl.SelectionLayerExists();
        }

        public void SelectContractCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The slider value is truncated to a whole number of pixels before the selection is
            // contracted.
            ContractSelection((int)sliderContract.Value);
        }

        public void SelectContractCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentRasterStore != null && MapControl != null && MapControl.SelectionLayerExists();
        }

        public void SelectBufferCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            SelectLayerEdgeBuffer((int)sliderBuffer.Value);
        }

        /// <summary>
        /// The buffer starts from SelectAll, so no existing selection is needed, only a store and a
        /// map.
        /// </summary>
        public void SelectBufferCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentRasterStore != null && MapControl != null;
        }
        
        public void SelectCollapseBackgroundCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            CollapseSelectionToField();
        }

        public void SelectCollapseBackgroundCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentRasterStore != null && MapControl != null && MapControl.SelectionLayerExists();
        }
        public void SelectLoadCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            LoadSelection();
        }

        /// <summary>
        /// Loading needs a map, and also a store when one is required, since the rings are
        /// rasterised on the current store.
        /// </summary>
        public void SelectLoadCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = RasterStoreRequired ? (CurrentRasterStore != null && MapControl != null) : MapControl != null;
        }

        public void SelectSaveCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            SaveSelection();
        }

        /// <summary>
        /// Saving needs a visible selection layer, plus a store when one is required.
        /// </summary>
        public void SelectSaveCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = RasterStoreRequired ? (CurrentRasterStore != null && MapControl != null && MapControl.SelectionLayerExists()) : (MapControl != null && MapControl.SelectionLayerExists());
        }

        /// <summary>
        /// A left click on the tool chooser opens its context menu directly below it.
        /// </summary>
        private void gridChooseSelectionTool_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            gridChooseSelectionTool.ContextMenu.PlacementTarget = gridChooseSelectionTool;
            gridChooseSelectionTool.ContextMenu.Placement = PlacementMode.Bottom;
            gridChooseSelectionTool.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Grows the selection by the expand slider's number of cells in every direction. The work
        /// is done on a copy, and each cell is judged against the original selection only, so
        /// growth does not spread from newly added cells within the same call.
        /// </summary>
        private void ExpandSelection()
        {
            var tempBitArray = (BitArray) SelectedBitArray.Clone();
            int observationsToAdd = (int) sliderExpand.Value;
            int columnCount = CurrentRasterStore.ColumnCount;
            int rowCount = CurrentRasterStore.RowCount;
            // Set bits are counted by enumerating the BitArray as bools; if every cell is already
            // selected, there is nothing to grow into and the method stops.
            int selectionCount = tempBitArray.Cast<bool>().Where(m => m).Count();
            if (selectionCount == columnCount * rowCount)
            {
                MessageBox.Show("There is no room to expand!");
                return;
            }
            // The tree holds the selected cells that are not isolated, so single stray cells do
            // not seed any growth.
            var tree = new TwoDTree<double>();
            for (int i = 0; i < tempBitArray.Length; i++)
            {
                if (tempBitArray[i])
                {
                    Int32Point currentPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, (uint)i);
                    // Only add it if it is not an isolate...
                    if (!GridHelpers.BitArrayIndexIsIsolated(tempBitArray, columnCount, rowCount, i))
                    {
                        tree.Insert(currentPoint.X, currentPoint.Y, 1);
                    }
                }
            }
            for (int i = 0; i < tempBitArray.Length; i++)
            {
                if (!tempBitArray[i])
                {
                    Int32Point currentPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, (uint)i);
                    // An unselected cell becomes selected when any seed lies in the box from x-n
                    // to x+n and y-n to y+n. For example, with n = 2, cell (10,4) queries (8,2) to
                    // (12,6).
                    double[] pointsInRange = tree.Range(currentPoint.X - observationsToAdd, currentPoint.Y - observationsToAdd, currentPoint.X + observationsToAdd, currentPoint.Y + observationsToAdd);
                    if (pointsInRange.Length > 0)
                    {
                        tempBitArray[i] = true;
                    }
                    else
                    {
                        tempBitArray[i] = false;
                    }
                }
            }

            ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, tempBitArray, SelectionType.Replace);
        }


        /// <summary>
        /// Refreshes all three distance labels, which depend on the current store's cell width.
        /// </summary>
        private void UpdateDistanceDisplay()
        {
            UpdateExpandDistanceDisplay();
            UpdateContractDistanceDisplay();
            UpdateBufferDistanceDisplay();
        }

        /// <summary>
        /// Shows the contract distance as the slider value times the cell width converted from
        /// metres to the chosen length unit, then the unit and the pixel count. For example, 3
        /// pixels of 2 m cells give 6 m in the chosen unit, printed with one decimal and followed
        /// by " (3 pixels)".
        /// </summary>
        private void UpdateContractDistanceDisplay()
        {
            double newContractionValue = sliderContract.Value;
            // The null check covers calls made before the text block exists, such as a
            // ValueChanged raised while the XAML is still loading.
            if (textBlockContract != null)
            {
                if (CurrentRasterStore == null)
                {
                    textBlockContract.Text = string.Empty;
                }
                else
                {
                    textBlockContract.Text =
                        (newContractionValue*Units.Meters2ChosenLengthUnits(CurrentRasterStore.CellWidth)).ToString("F1") +
                        Units.CurrentLengthUnitAbbreviation() + " (" + newContractionValue + " pixels)";
                }
            }
        }
        /// <summary>
        /// Same format as the contract label, using the expand slider.
        /// </summary>
        private void UpdateExpandDistanceDisplay()
        {
            double newExpansionValue = sliderExpand.Value;
            if (textBlockExpand != null)
            {
                if (CurrentRasterStore == null)
                {
                    textBlockExpand.Text = string.Empty;
                }
                else
                {
                    textBlockExpand.Text =
                        (newExpansionValue * Units.Meters2ChosenLengthUnits(CurrentRasterStore.CellWidth)).ToString("F1") +
                        Units.CurrentLengthUnitAbbreviation() + " (" + newExpansionValue + " pixels)";
                }
            }
        }
        /// <summary>
        /// Same format as the contract label, using the buffer slider.
        /// </summary>
        private void UpdateBufferDistanceDisplay()
        {
            double newBufferValue = sliderBuffer.Value;
            if (textBlockBuffer != null)
            {
                if (CurrentRasterStore == null)
                {
                    textBlockBuffer.Text = string.Empty;
                }
                else
                {
                    textBlockBuffer.Text =
                        (newBufferValue * Units.Meters2ChosenLengthUnits(CurrentRasterStore.CellWidth)).ToString("F1") +
                        Units.CurrentLengthUnitAbbreviation() + " (" + newBufferValue + " pixels)";
                }
            }
        }

        /// <summary>
        /// Each slider only refreshes its own label; the selection changes only when the matching
        /// command runs.
        /// </summary>
        private void sliderContract_ValueChanged(object sender,
                                                 RoutedPropertyChangedEventArgs<double> e)
        {   
            UpdateContractDistanceDisplay();
        }

        private void sliderExpand_ValueChanged(object sender,
                                                 RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateExpandDistanceDisplay();
        }

        private void sliderBuffer_ValueChanged(object sender,
                                                 RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateBufferDistanceDisplay();
        }

        /// <summary>
        /// How a new bit array is combined with the current selection; the map handlers choose Add
        /// for Shift, Subtract for Ctrl and Replace otherwise.
        /// </summary>
        private enum SelectionType { Replace, Add, Subtract}
        /// <summary>
        /// The single place where a bit array becomes the selection: it combines the array, traces
        /// rings from the result, recollects non-null values and statistics, and pushes the rings
        /// to the map. columnCount and rowCount are used to turn bit indices back into grid cells.
        /// </summary>
        private void ApplyBitArray(int columnCount, int rowCount, BitArray bitArray, SelectionType selectionType)
        {
            Console.WriteLine("selectionType = " + selectionType);
            switch(selectionType)
            {
                // The given array becomes the selection itself, not a copy, so later in-place
                // changes to SelectedBitArray also change the caller's array.
                case SelectionType.Replace:
                    SelectedBitArray = bitArray;                        //Everything in the bit array is selected
                    break;
                // Or writes the union into the existing selection instance. For example, 1100 or
                // 0110 gives 1110.
                case SelectionType.Add:
                    SelectedBitArray = SelectedBitArray == null ? bitArray : SelectedBitArray.Or(bitArray);   //Everything in the bit array is added to existing selection.
                    break;
                // Subtracting from an empty selection does nothing and skips the whole refresh.
                case SelectionType.Subtract:
                    if (SelectedBitArray == null) return;
                    // Not flips the incoming array in place, then And keeps only the selected
                    // cells outside it. For example, 1100 with 0110 gives 1100 and 1001, which is
                    // 1000.
                    SelectedBitArray = SelectedBitArray.And(bitArray.Not());                                //Everything not in the bit array is kept
                    break;
                default:
                    throw new ArgumentOutOfRangeException("selectionType");
            }
            // Rings are traced from the whole combined selection, not from the incoming piece, so
            // the drawing matches the result.
            var selectionBoundaries = GetBoundariesFromBitArray(CurrentRasterStore, SelectedBitArray);
            var selectedValues = new List<double>();
            var grid = CurrentRasterStore.GetGrid();
            // Walks every set bit, turns its index into a cell and keeps the value when it is not
            // the store's null value.
            for (int i = 0; i < SelectedBitArray.Length; i++)
            {
                if (SelectedBitArray.Get(i))
                {
                    Int32Point xy = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, (uint) i);
                    if (grid[xy.X, xy.Y] != CurrentRasterStore.NullValue)
                    {
                        selectedValues.Add(grid[xy.X, xy.Y]);
                    }
                }
            }
            // Assigning a non-null list does not trigger the reset in
            // ListOfSelectedValues_PropertyChanged, so the bit array set above survives.
            ListOfSelectedValues = selectedValues;
            _selectedValuesExist = true;
            if (ListOfSelectedValues.Count > 0)
            {
                SelectionStats = StatsHelpers.GetStatisticsFromList(ListOfSelectedValues);
                // Value counts are only rebuilt when the store has a non-empty DataIndex;
                // otherwise SelectedValueCounts keeps its previous content.
                if (CurrentRasterStore.DataIndex != null && CurrentRasterStore.DataIndex.Count > 0)
                {
                    SelectedValueCounts = StatsHelpers.GetValueCounts(ListOfSelectedValues);
                }
            }
            else
            {
                SelectionStats = null;
                SelectedValueCounts = null;
            }
            // The flag is set before this call, so if the map reports the new layer through its
            // SelectionChangedEvent, SetSelectionUsingBoundaries keeps these values instead of
            // rescanning.
            MapControl.SetSelectionLayer(selectionBoundaries);
        }

        /// <summary>
        /// Counts the set bits and writes the total to the console.
        /// </summary>
        private void CountBitArrayOn(BitArray bitArray)
        {
            int count = 0;
            for (int i = 0; i < bitArray.Count; i++)
            {
                if (bitArray[i])
                {
                    count ++;
                }
            }
            Console.WriteLine("bitArrayCount: " + count);
        }

        /// <summary>
        /// Builds a band along the field edge that is bufferAmount cells wide: select the data
        /// cells, shrink them by bufferAmount, invert to get everything outside the shrunken core,
        /// and remove the background. Each step passes through ApplyBitArray, so the map is redrawn
        /// four times.
        /// </summary>
        private void SelectLayerEdgeBuffer(int bufferAmount)
        {
            // Start with fillign up the layer...
            SelectAll(CurrentRasterStore);
            // ContractSelection first checks the map's selection boundaries, which the SelectAll
            // call has just set.
            ContractSelection(bufferAmount);
            
            // Then collapse the filled up layer (must come after the SelectAll!)...
            InvertSelection();
            
            // Now remove all the background so that the edges of the resulting selection exclude the outside of the field...
            CollapseSelectionToField();
        }

        /// <summary>
        /// Keeps only the selected cells that are not background, replacing the selection.
        /// </summary>
        private void CollapseSelectionToField()
        {
            BitArray backgroundBitArray = RasterMorphs.GetBackgroundBitArray(CurrentRasterStore);
            // And and Not work in place, so both the stored selection and the background array are
            // changed by this line.
            BitArray collaposedBitArray = SelectedBitArray.And(backgroundBitArray.Not());
            ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, collaposedBitArray, SelectionType.Replace);
        }

        /// <summary>
        /// Shrinks the selection by contractAmount cells from any unselected cell and from the grid
        /// edge. Like ExpandSelection, it works on a copy and tests against the original state, so
        /// a single call does not cascade.
        /// </summary>
        private void ContractSelection(int contractAmount)
        {
            // The map's rings, not the bit array, decide whether there is anything to contract.
            if(MapControl.GetSelectionBoundaries().Count == 0)
            {
                MessageBox.Show("There are no selected areas!");
                return;
            }
            var tempBitArray = (BitArray) SelectedBitArray.Clone();
            int columnCount = CurrentRasterStore.ColumnCount;
            int rowCount = CurrentRasterStore.RowCount;
            // The tree holds the unselected cells that are not isolated, so single-cell holes do
            // not eat into the selection around them.
            var tree = new TwoDTree<double>();
            for (int i = 0; i < tempBitArray.Length; i++)
            {
                if (!tempBitArray[i])
                {
                    Int32Point currentPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, (uint)i);
                    // Only add it if it is not an isolate...
                    if (!GridHelpers.BitArrayIndexIsIsolated(tempBitArray, columnCount, rowCount, i))
                    {
                        tree.Insert(currentPoint.X, currentPoint.Y, 1);
                    }
                }
            }
            // A frame of points one cell outside the grid on all four sides makes the grid border
            // act like unselected space, so selections touching the edge shrink from it too.
            for (int i = 0; i < columnCount; i++)
            {
                tree.Insert(i, -1, 1);
                tree.Insert(i, rowCount, 1);
            }
            for (int i = 0; i < rowCount; i++)
            {
                tree.Insert(-1, i, 1);
                tree.Insert(columnCount, i, 1);
            }
            for (int i = 0; i < tempBitArray.Length; i++)
            {
                if (tempBitArray[i])
                {
                    Int32Point currentPoint = GridHelpers.GetRowMajorOrderPointWithoutBoundsChecks(columnCount, rowCount, (uint)i);
                    // A selected cell is dropped when any tree point lies within contractAmount in
                    // both x and y. For example, with contractAmount 1, cell (0,5) finds the frame
                    // point (-1,5) and is deselected.
                    double[] pointsInRange = tree.Range(currentPoint.X - contractAmount, currentPoint.Y - contractAmount, currentPoint.X + contractAmount, currentPoint.Y + contractAmount);
                    if (pointsInRange.Length > 0)
                    {
                        tempBitArray[i] = false;
                    }
                    else
                    {
                        tempBitArray[i] = true;
                    }
                }
            }

            ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, tempBitArray, SelectionType.Replace);
        }

        /// <summary>
        /// Saves the current selection as XML rings together with the context needed to check it
        /// when it is loaded again. It does nothing without a store or a bit array.
        /// </summary>
        private void SaveSelection()
        {
            if (CurrentRasterStore == null || SelectedBitArray == null)
            {
                return;
            }
            int cellCount = SelectedBitArray.Cast<bool>().Where(m => m).Count();

            // The area is the selected cell count times the cell area, converted to the chosen
            // area unit and rounded to two decimals, with halves rounded away from zero. For
            // example, 250 cells of 10 by 10 m give 25,000 square metres before conversion.
            string area = Math.Round(Units.SquareMeters2ChosenAreaUnits(cellCount * CurrentRasterStore.CellHeight * CurrentRasterStore.CellWidth), 2, MidpointRounding.AwayFromZero) + " " + Units.CurrentAreaUnitAbbreviation();
            string currentLayerName = CurrentLayerName.Length == 0 ? string.Empty : " " + CurrentLayerName;
            // The suggested name is the last field, the layer name when there is one, and the
            // area, saved in SelectionSavingFolder.
            string fileName = FileIoHelpers.GetFilenameToSaveTo(Settings.LastField + currentLayerName +  " " + area, ".selection", "Selections (*.selection)|*.selection", SelectionSavingFolder);
            
            // An empty name means the dialog was cancelled.
            if(fileName.Length > 0)
            {
                // IsStairStep is set to true because the rings come from cell edges, which
                // ProcessLoadedSelection requires. The rings are traced afresh from the bit array,
                // and the cell width is stored as the pixel size.
                var selectionDefinition = new SelectionDefinition
                                          {
                                              Grower = Settings.LastGrower,
                                              Farm = Settings.LastFarm,
                                              Field = Settings.LastField,
                                              UtmZone = CurrentRasterStore.UTMZone,
                                              UtmNS = CurrentRasterStore.UTMNS,
                                              PixelSize = CurrentRasterStore.CellWidth,
                                              IsStairStep = true,
                                              SelectionBoundaries = GetBoundariesFromBitArray(CurrentRasterStore, SelectedBitArray)
                                          };

                string xmlString = FileIoHelpers.SerializeToString(selectionDefinition);
                FileIoHelpers.SaveFile(fileName, xmlString);
                MessageBox.Show("Saved to " + fileName + "!");
            }
        }

        
        /// <summary>
        /// Lets the user pick a .selection file, deserialises it and hands it to
        /// ProcessLoadedSelection. Shift or Ctrl held while loading adds to or subtracts from the
        /// current selection.
        /// </summary>
        private void LoadSelection()
        {
            // Loading without Shift or Ctrl replaces an existing selection, so the user is
            // reminded and may cancel.
            if(MapControl.SelectionLayerExists() && Keyboard.Modifiers != ModifierKeys.Shift && Keyboard.Modifiers != ModifierKeys.Control)
            {
                if(MessageBox.Show("You already have a selection present." + Environment.NewLine + Environment.NewLine + "If you mean to add (subtract) to (from) the selection you should hold down the SHIFT (CTRL) key while loading.", "A reminder...", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            string fileName = FileIoHelpers.GetFilenameToOpen("", ".selection", "Selections (*.selection)|*.selection", SelectionSavingFolder);
            
            if(fileName.Length > 0)
            {
                var xmlSerializzer = new XmlSerializer(typeof(SelectionDefinition));
                try
                {
                    // Missing or zero-length files are reported rather than handed to the
                    // serializer.
                    if(System.IO.File.Exists(fileName) && new System.IO.FileInfo(fileName).Length > 0)
                    {
                        using(var reader = new System.IO.StreamReader(fileName))
                        {
                            SelectionDefinition selectionDefinition;
                            // A document that does not deserialise to a SelectionDefinition is
                            // skipped without any message.
                            selectionDefinition = xmlSerializzer.Deserialize(reader) as SelectionDefinition;
                            if (selectionDefinition != null)
                            {
                                // Any exception thrown while reading or processing, including one
                                // from ProcessLoadedSelection, surfaces through the catch below as
                                // a message box.
                                ProcessLoadedSelection(selectionDefinition);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Rur-roh! The saved selection file was either empty or did not exist???");
                    }
                }
                catch(Exception e)
                {
                    MessageBox.Show("Error reading saved selection: " + System.Environment.NewLine + e.Message);
                }
            }
        }

        private void ProcessLoadedSelection(SelectionDefinition selectionDefinition)
        {
            // Hard checks come first: the file must be stair-step and must match the current
            // store's UTM hemisphere and zone, and it must hold at least one ring. Any failure
            // stops the load with a message.
            if(!selectionDefinition.IsStairStep)
            {
                MessageBox.Show("Hmmm. There is a problem with the saved selection (not stairstep). I can't process it I don't think...");
                return;
            }
            if(selectionDefinition.UtmNS == null || selectionDefinition.UtmNS != CurrentRasterStore.UTMNS)
            {
                MessageBox.Show("Hmmm. There is a problem with the saved selection (incorrect UTM Hemisphere). I can't process it I don't think...");
                return;
            }
            if(selectionDefinition.UtmZone != CurrentRasterStore.UTMZone)
            {
                MessageBox.Show("Hmmm. There is a problem with the saved selection (incorrect UTM Zone). I can't process it I don't think...");
                return;
            }
            if(selectionDefinition.SelectionBoundaries == null || selectionDefinition.SelectionBoundaries.Count < 1)
            {
                MessageBox.Show("Hmmm. There is a problem with the saved selection (no boundaries). I can't process it I don't think...");
                return;
            }
            // Grower, farm and field mismatches are only warnings; the user can choose to continue
            // with each one.
            if(selectionDefinition.Grower == null || selectionDefinition.Grower != Settings.LastGrower )
            {
                if(MessageBox.Show("The grower recorded in this saved selection does not match the current grower. Continue?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            if(selectionDefinition.Farm == null || selectionDefinition.Farm != Settings.LastFarm )
            {
                if(MessageBox.Show("The farm recorded in this saved selection does not match the current farm. Continue?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            if(selectionDefinition.Field == null || selectionDefinition.Field != Settings.LastField )
            {
                if(MessageBox.Show("The field recorded in this saved selection does not match the current field. Continue?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
            }
            int count = 0;
            BitArray bitArray = null;
            // Each ring is rasterised on the current store and the results are combined with Or
            // into one array; Or works in place on the first ring's array.
            foreach(var selectionBoundary in selectionDefinition.SelectionBoundaries)
            {
                if (count == 0)
                {
                    bitArray = RasterMorphs.GetPoygonBitArrayByScanline(CurrentRasterStore, selectionBoundary);
                }
                else
                {
                    bitArray = bitArray.Or(RasterMorphs.GetPoygonBitArrayByScanline(CurrentRasterStore, selectionBoundary));
                }
                count++;
            }
            // The modifier keys are read here, after every dialog has closed, so Shift or Ctrl
            // must still be held when the selection is applied.
            ApplyBitArray(CurrentRasterStore.ColumnCount, CurrentRasterStore.RowCount, bitArray, 
                Keyboard.Modifiers == ModifierKeys.Shift ? SelectionType.Add : Keyboard.Modifiers == ModifierKeys.Control ? SelectionType.Subtract : SelectionType.Replace); 
        }

        /// <summary>
        /// Updates the values and statistics from map rings and raises SelectionChangedEvent. With
        /// no rings, the whole selection state is cleared through ListOfSelectedValues; otherwise
        /// the values are rebuilt unless ApplyBitArray or SelectByMaskGrid has just set them.
        /// </summary>
        private void SetSelectionUsingBoundaries(List<List<System.Windows.Point>> listOfSelectionBoundaries)
        {
            if (listOfSelectionBoundaries.Count == 0)
            {
                ListOfSelectedValues = null;
            }
            else
            {
                // The flag covers one update only: it is reset here so the next ring change from
                // the map is scanned again.
                if (_selectedValuesExist)
                {
                    _selectedValuesExist = false;
                }
                else
                {
                    // The gridIndicies will allow for selections of grid indicies vs. values...
                    ListOfSelectedGridIndicies = RasterMorphs.GetGridIndiciesWithinPolygonsByScanLine(CurrentRasterStore,
                                                                                                     listOfSelectionBoundaries);
                    // Values come from the indices found by the scanline and may include null
                    // cells; only the statistics below exclude them.
                    ListOfSelectedValues = RasterMorphs.GetValuesFromGridIndicies(CurrentRasterStore, ListOfSelectedGridIndicies);
                    if (ListOfSelectedValues.Count > 0)
                    {
                        // If every selected cell is null, the filtered list passed to the
                        // statistics helper is empty.
                        SelectionStats = StatsHelpers.GetStatisticsFromList(ListOfSelectedValues.Where(x => x != CurrentRasterStore.NullValue).ToList());
                    }
                    else
                    {
                        SelectionStats = null;
                    }
                }
            }
            // Raised on every path, including the cleared and the skipped cases.
            if(SelectionChangedEvent!=null)
            {
                SelectionChangedEvent(this, new EventArgs());
            }
        }

        private void UpdateTolerances()
        {
            // The tolerance slider runs up to ten standard deviations of the raster's values, and
            // the tolerance starts at a tenth of one. For example, a deviation of 4 gives a
            // maximum of 40 and a starting tolerance of 0.4.
            sliderWandTolerance.Maximum = CurrentRasterStore.ZStatistics.StandardDeviation*10;
            MagicWandTolerance = CurrentRasterStore.ZStatistics.StandardDeviation / 10;
        }

    }
}
