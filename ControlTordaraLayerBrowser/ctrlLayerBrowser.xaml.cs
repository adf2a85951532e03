/*
 * A WPF user control that finds raster ("data") and vector ("location") layer files under a root
 * folder laid out as grower and farm subfolders, filters them by field, season and layer type,
 * tracks which ones are selected, and exports them from context menus. Setting RootFolder runs
 * FindAllGrowers, then FindAllFarms, then SetupSelectedFarm, whose background workers fill
 * AllDataLayers and AllVectorLayers. Each of those assignments rebuilds the filter lists. Filter
 * changes then cascade, guarded by _allowCascadingSelections, into the visible DataLayers and
 * VectorLayers. Selection is kept in SelectedDataLayers, SelectedVectorLayers and each layer's
 * IsSelected flag, and is reported through LayerSelectedEvent and LayerUnselectedEvent.
 */
namespace ControlTordaraLayerBrowser {
	using CommonLib.HelperCode;
	using CommonWindows;
	using ZentaTra;
	using ZentaTra.ComboBrowser;
	using KmzLib;
	using MapLib;
	using Microsoft.Win32;
	using TalveTor.HelperCode;
	using TordaraDdsMifConversions;
	using VelroRa.HelperCode;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	/// <summary>
	/// Interaction logic for ctrlLayerBrowser.xaml
	/// </summary>
	public partial class ctrlLayerBrowser : UserControl {
		#region command definitions ///////////////////////
		/// <summary>
		/// The routed commands are static, so one instance serves every copy of the control. Each
		/// command gets its behaviour from the matching ...CommandHandler and ...CommandCanExecute
		/// pair in the CommandHandlers region.
		/// </summary>
		public static RoutedUICommand DataLayerSelectAllCommand = new RoutedUICommand("DataLayerSelectAllCommand", "DataLayerSelectAllCommand", typeof(ctrlLayerBrowser));
		public static RoutedUICommand DataLayerSelectNoneCommand = new RoutedUICommand("DataLayerSelectNoneCommand", "DataLayerSelectNoneCommand", typeof(ctrlLayerBrowser));
		public static RoutedUICommand VectorLayerSelectAllCommand = new RoutedUICommand("VectorLayerSelectAllCommand", "VectorLayerSelectAllCommand", typeof(ctrlLayerBrowser));
		public static RoutedUICommand VectorLayerSelectNoneCommand = new RoutedUICommand("VectorLayerSelectNoneCommand", "VectorLayerSelectNoneCommand", typeof(ctrlLayerBrowser));
		public static RoutedUICommand SortByLayerNameCommand = new RoutedUICommand("SortByLayerNameCommand", "SortByLayerNameCommand", typeof(ctrlLayerBrowser));
		public static RoutedUICommand SortByFieldNameCommand = new RoutedUICommand("SortByFieldNameCommand", "SortByFieldNameCommand", typeof(ctrlLayerBrowser));
		#endregion

		/// <summary>
		/// Callers of this delegate sometimes get a one-element list and sometimes the control's
		/// own SelectedDataLayers or SelectedVectorLayers instance. A subscriber that keeps the
		/// list therefore sees later additions and removals, and must not change it.
		/// </summary>
		public delegate void LayerSelectedHandler(object sender, List<ILayerPreviewInfo> mifLayers);
		public delegate void LayerUnselectedHandler(object sender, ILayerPreviewInfo layerPreviewInfo);
		public delegate void SelectedLayerTypeChangedHandler(object sender, EventArgs e);

		/// <summary>
		/// This event is raised when there is one or more map layers that need to be displayed. 
		/// </summary>
		public event LayerSelectedHandler LayerSelectedEvent;
		/// <summary>
		/// Raised when a map layer has been unchecked. 
		/// </summary>
		public event LayerUnselectedHandler LayerUnselectedEvent;
		/// <summary>
		/// Raised when the user changes the layer type from 'survey' to 'rx' or vice versa 
		/// </summary>
		public event SelectedLayerTypeChangedHandler SelectedLayerTypeChangedEvent;

		/// <summary>
		/// These remembered choices are applied whenever the grower, farm and field lists are
		/// rebuilt, and RefreshList copies the current selections into them. A null grower or farm
		/// means "take the first entry".
		/// </summary>
		private string _defaultRootFolder;
		private string _defaultGrower;
		private string _defaultFarm;
		private string _defaultField;
		private string _defaultSeason;
		private string _defaultDataLayerType;
		private string _defaultVectorLayerType;

		/// <summary>
		/// These sentinel strings are inserted at the top of the filter lists and compared by value
		/// everywhere. A layer whose own FieldName or SeasonName equals the sentinel therefore
		/// matches every field or season filter in ShowDataLayers and ShowVectorLayers.
		/// </summary>
		private string _allFieldsString = "All fields";
		private string _allSeasonsString = "All seasons";
		private string _allDataLayerTypesString = "All layer types";
		private string _allVectorLayerTypesString = "All locations";
		/// <summary>
		/// Re-entrancy guard for the filter cascade. While one OnSelected...Changed method is
		/// assigning the other Selected... properties, their change callbacks reach the other
		/// cascade methods, which see false and return at once. The flag is set back to true only
		/// when the running cascade ends.
		/// </summary>
		private bool _allowCascadingSelections = true;

		#region Constructors

		/// <summary>
		/// The registered metadata defaults for these properties are single object instances that
		/// every control would share. SetCurrentValue gives each control its own selection lists
		/// and busy status without replacing a local value, so Add and Remove on one control never
		/// reach another.
		/// </summary>
		public ctrlLayerBrowser() {
			this.InitializeComponent();
			this.SetCurrentValue(SelectedDataLayersProperty, new List<ILayerPreviewInfo>());
			this.SetCurrentValue(SelectedVectorLayersProperty, new List<ILayerPreviewInfo>());
			this.SetCurrentValue(BusyIndicationStatusProperty, new BusyStatus());
			this.Loaded += new RoutedEventHandler(ctrlLayerBrowser_Loaded);
		}

		#endregion

		/// <summary>
		/// Runs only once, because it unsubscribes itself first. It opens tab 0 when only raster
		/// layers are allowed and tab 1 when only location layers are allowed. When both or neither
		/// are allowed, the tab chosen in the markup stays.
		/// </summary>
		void ctrlLayerBrowser_Loaded(object sender, RoutedEventArgs e) {
			this.Loaded -= ctrlLayerBrowser_Loaded;
			if (!this.AllowDisplayOfLocationLayers && this.AllowDisplayOfRasterLayers) {
				this.tabControlLayers.SelectedIndex = 0;
			} else if (this.AllowDisplayOfLocationLayers && !this.AllowDisplayOfRasterLayers) {
				this.tabControlLayers.SelectedIndex = 1;
			}
			// Bindings inside rootGrid then resolve against this control's properties.
			this.rootGrid.DataContext = this;
		}

		#region UIEvents
		/// <summary>
		/// Clicking anywhere on an item's grid selects that row in the list box. The code walks up
		/// to the containing ListBoxItem, whose DataContext must be an ILayerPreviewInfo or the
		/// cast throws.
		/// </summary>
		private void gridDataSelection_MouseDown(object sender, MouseButtonEventArgs e) {
			var item = UIHelper.TryFindParent<ListBoxItem>((Grid)sender);
			this.listBoxDataLayers.SelectedItem = (ILayerPreviewInfo)item.DataContext;
		}

		private void gridVectorSelection_MouseDown(object sender, MouseButtonEventArgs e) {
			var item = UIHelper.TryFindParent<ListBoxItem>((Grid)sender);
			this.listBoxVectorLayers.SelectedItem = (ILayerPreviewInfo)item.DataContext;
		}

		private void cmenuLayerOptions_Opened(object sender, RoutedEventArgs e) {
			Console.Beep();
		}

		private void cmenuShowLayer_Loaded(object sender, RoutedEventArgs e) {

		}

		/// <summary>
		/// Builds the preview image for the layer whose row opened the menu. The button handlers
		/// set the menu's DataContext to the row's ListBoxItem, which reaches this item as its new
		/// DataContext. The item stays disabled until the bitmap arrives, and only an exact
		/// TordaraLayerPreviewInfo row starts a build.
		/// </summary>
		private void cmenuShowLayer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			Console.WriteLine(e.NewValue.ToString());
			MenuItem menuItem = (MenuItem)(sender);
			menuItem.IsEnabled = false;
			if (e.NewValue.GetType() == typeof(ListBoxItem)) {
				ListBoxItem listBoxItem = (ListBoxItem)e.NewValue;
				if (listBoxItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || listBoxItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
					var spImagePreviewWaiting = UIHelper.FindChild<StackPanel>(menuItem, "stackPanelImagePreviewWaiting");
					spImagePreviewWaiting.Visibility = System.Windows.Visibility.Visible;
					var layerPreviewInfo = (ILayerPreviewInfo)(listBoxItem.DataContext);
					// The raster is read and rendered off the UI thread. RunWorkerCompleted runs
					// back on the thread that called RunWorkerAsync, so it may touch the menu's
					// controls directly.
					BackgroundWorker worker = new BackgroundWorker();
					worker.WorkerReportsProgress = false;
					worker.RunWorkerCompleted += (s, ea) => {
						spImagePreviewWaiting.Visibility = System.Windows.Visibility.Collapsed;
						var imagePreview = UIHelper.FindChild<Image>(menuItem, "imagePreviewLayer");
						// A null result, from a raster that could not be read, clears the preview
						// image and still re-enables the item.
						imagePreview.Source = ((WriteableBitmap)ea.Result);
						menuItem.IsEnabled = true;
						return;

					};
					worker.DoWork += (s, ea) => {
						string errorMessage;
						WriteableBitmap wbImage = null;
						RasterStore rasterStore = DualReadWrite.GetRasterStore(layerPreviewInfo, out errorMessage);
						if (rasterStore != null) {
							// Valid discrete colour tables mean a thematic raster rendered with
							// fixed colours per value; any other raster gets a continuous colour
							// ramp. CopyLayerToClipboard, SaveImage and SaveAsciiArt make the same
							// choice.
							if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore)) {
								wbImage = BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore);
							} else {
								wbImage = BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore);
							}
							// A WriteableBitmap created on the worker thread can be used on the UI
							// thread only once frozen. Without this, setting Image.Source in
							// RunWorkerCompleted would throw a cross-thread exception.
							wbImage.Freeze();
						}
						ea.Result = wbImage;
						return;
					};
					worker.RunWorkerAsync();
				}
			}
		}

		/// <summary>
		/// Opens the button's own context menu 20 units to the right and points its DataContext at
		/// the enclosing ListBoxItem. Every vector menu handler below unwraps that item to reach
		/// the layer.
		/// </summary>
		private void buttonVectorLayerOptions_Click(object sender, RoutedEventArgs e) {
			Button button = (Button)sender;
			ListBoxItem item = UIHelper.TryFindParent<ListBoxItem>((DependencyObject)sender);
			ContextMenu cm = button.ContextMenu;
			cm.HorizontalOffset = 20;
			cm.IsOpen = true;
			cm.DataContext = item;
		}

		/// <summary>
		/// Every menu handler starts with the same two-way lookup. If the menu item inherited the
		/// layer itself as DataContext it is used directly, otherwise the DataContext is the
		/// ListBoxItem set by the options button and the layer is its DataContext. This handler
		/// then treats the layer as a PctvLayerPreviewInfo, so other layer types throw here.
		/// </summary>
		private void cmenuShowVectorLabels_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(PctvLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			((PctvLayerPreviewInfo)currentLayer).ShowLabels = (bool)menuItem.IsChecked;
			if (!currentLayer.IsSelected) {
				this.SelectVectorLayer(currentLayer);
			}
			// A one-element list asks subscribers to redraw just this layer. A layer that was not
			// selected therefore produces two selection events, one with all selected vector
			// layers and then this one.
			this.RaiseSelectedLayerEvent(new List<ILayerPreviewInfo>() { currentLayer });
		}

		/// <summary>
		/// Lets the user pick which attribute is drawn as the label. The names come from the
		/// layer's file, and an empty list ends in a message without changing anything. Choosing an
		/// attribute also selects the layer and forces labels on, so the choice is visible at once.
		/// </summary>
		private void cmenuSelectAttributeToUseAsLabel_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(PctvLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			List<string> attributeNames = PctvRead.ReadAllAttributeNamesFromFile(currentLayer.Filename);
			if (attributeNames.Count > 0) {
				WindowSelectSingleItemFromList wnd = new WindowSelectSingleItemFromList(attributeNames);

				wnd.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
				wnd.ShowDialog();
				if (!wnd.IsCancelled) {
					// Selection happens before SelectedAttribute is assigned. The event raised by
					// SelectVectorLayer therefore carries the old attribute, and the final
					// RaiseSelectedLayerEvent delivers the new one.
					if (!currentLayer.IsSelected) {
						this.SelectVectorLayer(currentLayer);
					}
					((PctvLayerPreviewInfo)currentLayer).SelectedAttribute = wnd.ListSelection;
					if (!((PctvLayerPreviewInfo)currentLayer).ShowLabels) {
						((PctvLayerPreviewInfo)currentLayer).ShowLabels = true;
					}
					this.RaiseSelectedLayerEvent(new List<ILayerPreviewInfo>() { currentLayer });
				}
			} else {
				MessageBox.Show("There are no attributes available to display as labels in this layer!");
			}
		}

		/// <summary>
		/// Toggles colour-scaled point drawing from the menu item's check state. A colour scale
		/// needs at least one attribute, so with none the check mark is taken back and nothing on
		/// the layer changes.
		/// </summary>
		private void cmenuApplyColorScaleToPoints_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(PctvLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			List<string> attributeNames = PctvRead.ReadAllAttributeNamesFromFile(currentLayer.Filename);
			if (attributeNames.Count > 0) {
				((PctvLayerPreviewInfo)currentLayer).UseColorScale = (bool)menuItem.IsChecked;
				if (!currentLayer.IsSelected) {
					this.SelectVectorLayer(currentLayer);
				}
				this.RaiseSelectedLayerEvent(new List<ILayerPreviewInfo>() { currentLayer });
			} else {
				// Resetting IsChecked keeps the menu's tick in step with the layer's unchanged
				// UseColorScale value.
				menuItem.IsChecked = false;
				MessageBox.Show("This layer has no attributes available to use in a color scale!");
			}
		}

		/// <summary>
		/// Same flow as the label attribute picker, applied to the colour-scale attribute. A
		/// confirmed choice also turns UseColorScale on and selects the layer before the redraw
		/// event.
		/// </summary>
		private void cmenuSelectAttributeToUseForColorScale_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(PctvLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			List<string> attributeNames = PctvRead.ReadAllAttributeNamesFromFile(currentLayer.Filename);
			if (attributeNames.Count > 0) {
				WindowSelectSingleItemFromList wnd = new WindowSelectSingleItemFromList(attributeNames);

				wnd.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
				wnd.ShowDialog();
				if (!wnd.IsCancelled) {
					if (!currentLayer.IsSelected) {
						this.SelectVectorLayer(currentLayer);
					}
					((PctvLayerPreviewInfo)currentLayer).ColorScaleAttribute = wnd.ListSelection;
					if (!((PctvLayerPreviewInfo)currentLayer).UseColorScale) {
						((PctvLayerPreviewInfo)currentLayer).UseColorScale = true;
					}
					this.RaiseSelectedLayerEvent(new List<ILayerPreviewInfo>() { currentLayer });
				}
			} else {
				MessageBox.Show("This layer has no attributes available to use in a color scale!");
			}
		}

		/// <summary>
		/// Exports a vector layer to KML. PctvRead.GetAttributeNames is given the layer's grower,
		/// farm, field, season and name to list attributes offered as labels. Cancelling, or a
		/// layer with no attributes, passes an empty attribute name to ExportPlacemarks.
		/// </summary>
		private void cmenuSaveVectorLayerAsKml_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(PctvLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			List<string> attributeNamesOnly = PctvRead.GetAttributeNames(currentLayer.Filename, currentLayer.GrowerName, currentLayer.FarmName, currentLayer.FieldName, currentLayer.SeasonName, currentLayer.LayerName);
			var attributeNamed = string.Empty;
			if (attributeNamesOnly.Count > 0) {
				var wnd = new WindowSelectSingleItemFromList(attributeNamesOnly) {
					SelectionWindowTitle = string.Concat("Would you like to use any of the following as labels?"),
				};
				wnd.ShowDialog();
				if (!wnd.IsCancelled) {
					attributeNamed = wnd.ListSelection;
				}
			}
			// Suggested file name: field, display name and, when chosen, the attribute, separated
			// by spaces. For example field "North", display name "Soil", attribute "pH" gives
			// "North Soil pH".
			var fileName = string.Concat(currentLayer.FieldName, " ", currentLayer.LayerDisplayName);
			if (attributeNamed.Length > 0) {
				fileName = string.Concat(fileName, " ", attributeNamed);
			}
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "KML files (*.KML)|*.KML";
			dlg.RestoreDirectory = true;
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.FileName = fileName;
			if (dlg.ShowDialog() == true) {
				fileName = dlg.FileName;
				var output = PctvWrite.ExportPlacemarks(fileName, currentLayer.Filename, currentLayer.GrowerName, currentLayer.FarmName, currentLayer.FieldName, currentLayer.SeasonName, currentLayer.LayerName, attributeNamed, "kml");
				// ExportPlacemarks returns an empty string on success and message text otherwise,
				// so the string's length alone decides which message is shown.
				if (output.Length == 0) {
					MessageBox.Show("Layer exported!");
				} else {
					MessageBox.Show(string.Concat("There was a problem with the export:", Environment.NewLine, Environment.NewLine, output));
				}
			}
		}

		/// <summary>
		/// Writes the layer's KML to a temporary file and opens it with the application Windows
		/// associates with .kml. The whole sequence, including the attribute prompt, sits in one
		/// try so any failure ends in a message box rather than an unhandled exception.
		/// </summary>
		private void cmenuOpenVectorLayerInGE_Click(object sender, RoutedEventArgs e) {
			try {
				MenuItem menuItem = (MenuItem)(e.Source);
				ILayerPreviewInfo currentLayer = null;
				if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(PctvLayerPreviewInfo)) {
					currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
				} else {
					var listBoxItem = (ListBoxItem)(menuItem.DataContext);
					currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
				}
				string tempImageFolder = Path.Combine(Path.GetTempPath(), "WelriTixTemp");
				if (!Directory.Exists(tempImageFolder)) {
					Directory.CreateDirectory(tempImageFolder);
				}
				// A new GUID name for every export keeps repeated opens from overwriting a file
				// the viewer may still hold open.
				string tempFilename = Path.Combine(tempImageFolder, Guid.NewGuid().ToString() + ".kml");
				List<string> attributeNamesOnly = PctvRead.GetAttributeNames(currentLayer.Filename, currentLayer.GrowerName, currentLayer.FarmName, currentLayer.FieldName, currentLayer.SeasonName, currentLayer.LayerName);
				var attributeNamed = string.Empty;
				if (attributeNamesOnly.Count > 0) {
					var wnd = new WindowSelectSingleItemFromList(attributeNamesOnly) {
						SelectionWindowTitle = string.Concat("Would you like to use any of the following as labels?"),
					};
					wnd.ShowDialog();
					if (!wnd.IsCancelled) {
						attributeNamed = wnd.ListSelection;
					}
				}
				var output = PctvWrite.ExportPlacemarks(tempFilename, currentLayer.Filename, currentLayer.GrowerName, currentLayer.FarmName, currentLayer.FieldName, currentLayer.SeasonName, currentLayer.LayerName, attributeNamed, "kml");
				if (output.Length == 0) {
					// UseShellExecute makes Windows pick the program from the file extension
					// instead of treating the path as an executable.
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tempFilename) { UseShellExecute = true });
				} else {
					MessageBox.Show(string.Concat("There was a problem with the export:", Environment.NewLine, Environment.NewLine, output));
				}
			} catch (Exception ex) {
				MessageBox.Show(string.Concat("There appears to have been a little problem with the export:", Environment.NewLine, Environment.NewLine, ex.Message));
			}
		}

		private void cmenuDeleteVectorLayer_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(PctvLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			this.DeleteVectorLayer(currentLayer);

		}

		/// <summary>
		/// Only "Yes" proceeds; both "No" and "Cancel" leave everything untouched. A file holding
		/// more than one layer object is not deleted and only a message is shown. In both branches
		/// the layer is then removed from the selection and the browser lists, and
		/// LayerUnselectedEvent is raised so the host stops drawing it.
		/// </summary>
		private void DeleteVectorLayer(ILayerPreviewInfo layerPreviewInfo) {
			// check to see if the user really wants to do this
			if (MessageBox.Show(string.Concat("Do you really want to erase the location layer ", layerPreviewInfo.LayerName, " from your local hard drive?"), "Caution, you're erasing data permanently!", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
				if (File.Exists(layerPreviewInfo.Filename)) {
					// remove it from the selection list if it is in it...
					if (this.SelectedVectorLayers.Contains(layerPreviewInfo)) {
						this.SelectedVectorLayers.Remove(layerPreviewInfo);
					}
					int layerCount = PctvRead.GetNumberOfLayerObjectsInFile(layerPreviewInfo.Filename);
					if (layerCount <= 1) {
						File.Delete(layerPreviewInfo.Filename);
					} else {
						MessageBox.Show("Ooops... It appears that Gateway is not yet sufficiently evolved to delete location layers out of files that have multiple layers in them!");
					}
					this.RaiseUnselectedLayerEvent(layerPreviewInfo);
					//remove it from the available list of layers
					this.VectorLayers.Remove(layerPreviewInfo);
					this.AllVectorLayers.Remove(layerPreviewInfo);
					// When the current location filter shows nothing after the removal, the filter
					// goes back to "All locations". That assignment fires
					// SelectedVectorLayerType_PropertyChanged, which runs the cascade and
					// repopulates VectorLayers.
					if (this.VectorLayers.Count == 0) {
						// set the layer type to (all)
						this.SelectedVectorLayerType = _allVectorLayerTypesString;
					}
				} else {
					MessageBox.Show(string.Concat("That's odd. It appears that the file " + layerPreviewInfo.Filename + " has already been erased..."));
				}
			}
		}

		/// <summary>
		/// Same as the vector options button, except the menu is placed relative to the whole
		/// control rather than the button.
		/// </summary>
		private void buttonDataLayerOptions_Click(object sender, RoutedEventArgs e) {
			// set the datacontext of the contextMenu to match the click of the button
			Button button = (Button)sender;
			ListBoxItem item = UIHelper.TryFindParent<ListBoxItem>((DependencyObject)sender);
			ContextMenu cm = button.ContextMenu;
			cm.PlacementTarget = this;
			cm.IsOpen = true;
			cm.DataContext = item;
		}

		/// <summary>
		/// Deletes one raster layer. A file whose count is exactly one is removed from disk;
		/// otherwise DualReadWrite.DeleteLayer removes only that channel. The renumbering loop then
		/// keeps the remaining LayerIndex values in step with the rewritten file.
		/// </summary>
		private void DeleteDataLayer(ILayerPreviewInfo layerPreviewInfo) {
			// check to see if the user really wants to do this
			if (MessageBox.Show(string.Concat("Do you really want to erase the data layer ", layerPreviewInfo.LayerName, " from your local hard drive?"), "Caution, you're erasing data permanently!", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
				if (File.Exists(layerPreviewInfo.Filename)) {
					// remove it from the selection list if it is in it...
					if (this.SelectedDataLayers.Contains(layerPreviewInfo)) {
						this.SelectedDataLayers.Remove(layerPreviewInfo);
					}
					int layerCount = DualReadWrite.GetLayerCount(layerPreviewInfo.Filename);
					if (layerCount == 1) {
						File.Delete(layerPreviewInfo.Filename);
					} else {
						DualReadWrite.DeleteLayer(layerPreviewInfo.Filename, layerPreviewInfo.LayerIndex);
						// if the file isn't deleted, it means that there is more than one layer... 
						// we have to modify the indices as found in layerPreviewInfo.LayerIndex of all greater layers in layerPreviewInfo.Filename by subtracting 1
						foreach (ILayerPreviewInfo lpi in this.AllDataLayers) {
							if (lpi.Filename == layerPreviewInfo.Filename && lpi.LayerIndex > layerPreviewInfo.LayerIndex) {
								lpi.LayerIndex = lpi.LayerIndex - 1;
							}
						}
					}
					this.RaiseUnselectedLayerEvent(layerPreviewInfo);
					//remove it from the available list of layers
					this.DataLayers.Remove(layerPreviewInfo);
					this.AllDataLayers.Remove(layerPreviewInfo);
					// As with vector layers, an emptied filtered list resets the type filter to
					// "All layer types", and the cascade that follows rebuilds the visible list.
					if (this.DataLayers.Count == 0) {
						// set the layer type to (all)
						this.SelectedDataLayerType = _allDataLayerTypesString;
					}
				} else {
					MessageBox.Show(string.Concat("That's odd. It appears that the file " + layerPreviewInfo.Filename + " has already been erased..."));
				}
			}
		}

		private void cmenuDeleteDataLayer_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			this.DeleteDataLayer(currentLayer);
		}

		/// <summary>
		/// Copies one raster channel into a new single-channel DDS_MIF file. RasterName becomes the
		/// source path, an underscore and the channel index, so channel 2 of a file gets a name
		/// ending in "_2".
		/// </summary>
		private void cmenuSaveLayerAsDdsMif_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			string fileName = currentLayer.FieldName + " " + currentLayer.LayerName;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "DDS_MIF files (*.DDS_MIF)|*.DDS_MIF";
			dlg.RestoreDirectory = true;
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.FileName = fileName;
			if (dlg.ShowDialog() == true) {
				fileName = dlg.FileName;
				string dialogTitle;
				RasterStore rasterStore = DualReadWrite.GetRasterStore(currentLayer, out dialogTitle);
				rasterStore.RasterName = currentLayer.Filename + "_" + currentLayer.LayerIndex.ToString();
				CreateNewSingleChannelFile.Create(fileName, rasterStore, currentLayer.FieldName, currentLayer.LayerName, currentLayer.SeasonName, "VA Gateway");
				MessageBox.Show("Layer exported!");
			}
		}

		/// <summary>
		/// Writes one CSV line per raster cell that holds data: two coordinate columns followed by
		/// the value, or by the value's name when the user asks for names. The header checkbox is
		/// looked up inside the clicked menu item itself. The coordinate dialog runs after the file
		/// is chosen, and any result other than UTM takes the latitude/longitude branch.
		/// </summary>
		private void cmenuExportLayerAsCSV_Click(object sender, RoutedEventArgs e) {
			CoordinateConversion cc = new CoordinateConversion();
			MenuItem menuItem = (MenuItem)(e.Source);
			CheckBox cb = UIHelper.FindChild<CheckBox>(menuItem, "checkBoxIncludeCsvHeaders");
			bool includeHeaders = cb.IsChecked == true;
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			string fileName = "Exported CSV Points " + currentLayer.LayerName;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "CSV files (*.CSV)|*.CSV|TXT files (*.TXT)|*.TXT|All files (*.*)|*.*";
			dlg.RestoreDirectory = true;
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.FileName = fileName;
			if (dlg.ShowDialog() == true) {
				fileName = dlg.FileName;
				// set up the header
				var ownerWindow = UIHelper.TryFindParent<Window>(this);
				var dlgUtmOrLl = new WindowExportAsLatLonOrUtmDialog();
				dlgUtmOrLl.Owner = ownerWindow;
				dlgUtmOrLl.ShowInTaskbar = false;
				dlgUtmOrLl.ShowDialog();
				CoordinateType coordinateType = dlgUtmOrLl.GeographicCoordinateType;
				string csvHeaderString = (coordinateType == CoordinateType.UTM ? "\"UTM Easting\",\"UTM Northing\",\"" + currentLayer.LayerName + "\"" : "\"Longitude\",\"Latitude\",\"" + currentLayer.LayerName + "\"");

				string errorMessage;
				// get the raster we are exporting..
				RasterStore exportRasterStore = DualReadWrite.GetRasterStore(currentLayer, out errorMessage);
				exportRasterStore.RasterName = currentLayer.Filename + "_" + currentLayer.LayerIndex.ToString();

				bool exportAsName = false;
				// DataIndex maps names to numeric values; this dictionary inverts it so each cell
				// value can be looked up as a name. When two names share a value, the first one
				// met keeps it.
				Dictionary<double, string> dataIndexDictionary = new Dictionary<double, string>();
				if (exportRasterStore.DataIndex != null && exportRasterStore.DataIndex.Count > 0) {
					if (MessageBox.Show("The layer you are exporting has it's values indexed to names." + System.Environment.NewLine +
						"If you would like to export the names, choose 'Yes'." + System.Environment.NewLine +
						"If you want to export the raw index values, choose 'No'.", "Export names?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
						exportAsName = true;
						foreach (string k in exportRasterStore.DataIndex.Keys) {
							if (!dataIndexDictionary.ContainsKey(exportRasterStore.DataIndex[k])) {
								dataIndexDictionary.Add(exportRasterStore.DataIndex[k], k);
							}
						}
					}
				}
				try {
					long count = 0;
					using (StreamWriter sw = new StreamWriter(fileName)) {
						if (includeHeaders) {
							sw.Write(string.Concat(csvHeaderString, Environment.NewLine));
						}
						double lat = 0.0;
						double lon = 0.0;
						// Zone label for the UTM-to-geographic conversion, built from the number
						// and hemisphere, so zone 14 with hemisphere "N" gives "14N".
						string utmNsZone = string.Concat(exportRasterStore.UTMZone.ToString(),exportRasterStore.UTMNS);
						double[,] grid = exportRasterStore.GetGrid();
						int w = exportRasterStore.ColumnCount;
						int h = exportRasterStore.RowCount;
						double noData = exportRasterStore.NullValue;
						// iterate through columns, then rows, writing every cell that holds data
						for (int i = 0; i < w; i++) {
							for (int j = 0; j < h; j++) {
								// CompareTo is used instead of == because double.CompareTo treats
								// two NaN values as equal. A NaN null value is therefore still
								// recognised and skipped.
								if (grid[i, j].CompareTo(noData) != 0) {
									count++;
									var transformedLocation = RasterMorphs.GetRasterLocation(exportRasterStore, i, j);
									switch (coordinateType) {
										case CoordinateType.UTM: // 1
											if (exportAsName) {
												// In name mode every exported value must be in the
												// inverted index; a value with no name makes the
												// dictionary lookup throw, and the catch below
												// reports it.
												sw.Write(string.Concat(transformedLocation.Y.ToString(), ",", transformedLocation.X.ToString(), ",\"", dataIndexDictionary[grid[i, j]], "\"", Environment.NewLine));
											} else {
												sw.Write(string.Concat(transformedLocation.Y.ToString(), ",", transformedLocation.X.ToString(), ",", grid[i, j].ToString(), Environment.NewLine));
											}
											break;
										case CoordinateType.LatLon: // 0
										default: // default assume it is case CoordinateType.latLon
											cc.iUTM2LatLon(transformedLocation.Y, transformedLocation.X, utmNsZone, ref lon, ref lat);
											if (exportAsName) {
												sw.Write(string.Concat(lat.ToString(), ",", lon.ToString(), ",\"", dataIndexDictionary[grid[i, j]], "\"", Environment.NewLine));
											} else {
												sw.Write(string.Concat(lat.ToString(), ",", lon.ToString(), ",", grid[i, j].ToString(), Environment.NewLine));
											}
											break;
									}
								}
							}
						}
					}
					// The count covers only the non-null cells written, not the grid size.
					MessageBox.Show(string.Concat(count.ToString(), " CSV points exported!"));
				} catch (Exception ex) {
					MessageBox.Show(string.Concat("Looks like there was an error writing this file.", Environment.NewLine, Environment.NewLine, ex.Message));
				}
			}
		}

		/// <summary>
		/// Dumps the whole grid as plain space-separated text with no header. Null cells are
		/// written as they are. The outer loop runs over columns, so each output line holds one
		/// column's h values; a grid with w = 3 and h = 2 gives three lines of two numbers.
		/// </summary>
		private void cmenuExportLayerAsGenericASCII_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			string fileName = "Exported ASCII grid " + currentLayer.LayerName;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "ASC files (*.ASC)|*.ASC|TXT files (*.TXT)|*.TXT|All files (*.*)|*.*";
			dlg.RestoreDirectory = true;
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.FileName = fileName;
			if (dlg.ShowDialog() == true) {
				fileName = dlg.FileName;
				string dialogTitle;
				RasterStore rasterStore = DualReadWrite.GetRasterStore(currentLayer, out dialogTitle);
				rasterStore.RasterName = currentLayer.Filename + "_" + currentLayer.LayerIndex.ToString();
				try {
					double[,] dataGrid = rasterStore.GetGrid();
					int w = rasterStore.ColumnCount;
					int h = rasterStore.RowCount;
					using (StreamWriter sw = new StreamWriter(fileName)) {
						for (int i = 0; i < w; i++) {
							for (int j = 0; j < h; j++) {
								sw.Write(dataGrid[i, j]);
								if (j < h - 1) {
									sw.Write(" ");
								} else {
									sw.Write(Environment.NewLine);
								}
							}
						}
					}
					MessageBox.Show("ASCII grid exported!");
				} catch (Exception ex) {
					MessageBox.Show("Looks like there was an error writing this file." + Environment.NewLine + Environment.NewLine +ex.Message);
				}
			}
		}

		/// <summary>
		/// This and the next two handlers only resolve the layer and hand it to the matching
		/// ExportLayerAs... routine, which owns the file dialog and the writing.
		/// </summary>
		private void cmenuExportLayerAsEsriGridUtm_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			ExportLayerAsEsriUtmGrid(currentLayer);
		}

		private void cmenuExportLayerAsSurferGridUtm_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			ExportLayerAsSurferGridUtm(currentLayer);
		}

		private void cmenuExportLayerAsSurferGridUtmWgs84_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			ExportLayerAsSurferGridUtmWgs84(currentLayer);
		}

		/// <summary>
		/// Despite the menu name, clicking this item renders the layer and puts the image on the
		/// clipboard; the preview itself is built in cmenuShowLayer_DataContextChanged.
		/// </summary>
		private void cmenuShowLayer_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			CopyLayerToClipboard(currentLayer);
		}

		/// <summary>
		/// The six image handlers from here down differ only in the routine they call. Each one
		/// ends in ExportLayerAsImage with its own file type label and extension.
		/// </summary>
		private void cmenuExportLayerAsTIFF_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			ExportLayerAsTIFF(currentLayer);
		}

		private void cmenuExportLayerAsGIF_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			ExportLayerAsGIF(currentLayer);
		}

		private void cmenuExportLayerAsPNG_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			ExportLayerAsPNG(currentLayer);
		}

		private void cmenuExportLayerAsJPG_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			ExportLayerAsJPG(currentLayer);
		}

		private void cmenuExportLayerAsBMP_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			ExportLayerAsBMP(currentLayer);
		}

		private void cmenuExportLayerAsAsciiArt_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			ExportLayerAsAsciiArt(currentLayer);
		}

		/// <summary>
		/// Saves the raster as a KMZ. The overlay name joins field, layer and season with spaces,
		/// and the raster is passed to KmzRelated.SaveRasterStoreAsKmz without a RasterName being
		/// set.
		/// </summary>
		private void cmenuSaveLayerAsKmz_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			string fileName = currentLayer.FieldName + " " + currentLayer.LayerName;
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.Filter = "KMZ files (*.KMZ)|*.KMZ";
			dlg.RestoreDirectory = true;
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.FileName = fileName;
			if (dlg.ShowDialog() == true) {
				fileName = dlg.FileName;
				string dialogTitle;
				RasterStore rasterStore = DualReadWrite.GetRasterStore(currentLayer, out dialogTitle);
				//save in the default model-view for now...
				KmzRelated.SaveRasterStoreAsKmz(fileName, currentLayer.FieldName + " " + currentLayer.LayerName + " " + currentLayer.SeasonName, rasterStore);
				MessageBox.Show("Layer exported!");
			}
		}

		/// <summary>
		/// KMZ counterpart of the vector open command. The overlay is written to a new GUID-named
		/// file in the shared temporary folder and handed to the shell, which opens it with the
		/// program associated with .kmz.
		/// </summary>
		void cmenuOpenLayerInGE_Click(object sender, RoutedEventArgs e) {
			MenuItem menuItem = (MenuItem)(e.Source);
			ILayerPreviewInfo currentLayer = null;
			if (menuItem.DataContext.GetType() == typeof(ILayerPreviewInfo) || menuItem.DataContext.GetType() == typeof(TordaraLayerPreviewInfo)) {
				currentLayer = (ILayerPreviewInfo)(menuItem.DataContext);
			} else {
				var listBoxItem = (ListBoxItem)(menuItem.DataContext);
				currentLayer = (ILayerPreviewInfo)(listBoxItem.DataContext);
			}
			string tempImageFolder = Path.Combine(Path.GetTempPath(), "WelriTixTemp");
			if (!Directory.Exists(tempImageFolder)) {
				Directory.CreateDirectory(tempImageFolder);
			}
			string tempFilename = Path.Combine(tempImageFolder, Guid.NewGuid().ToString() + ".kmz");
			string errorMessage;
			RasterStore rasterStore = DualReadWrite.GetRasterStore(currentLayer, out errorMessage);
			//save in the default model-view for now...
			KmzRelated.SaveRasterStoreAsKmz(tempFilename, currentLayer.FieldName + " " + currentLayer.LayerName + " " + currentLayer.SeasonName, rasterStore);
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tempFilename) { UseShellExecute = true });
		}

		/// <summary>
		/// The unselect event is raised even when the layer was not in SelectedDataLayers, so
		/// subscribers can receive it for a layer they never drew.
		/// </summary>
		private void checkBoxDataLayer_Unchecked(object sender, RoutedEventArgs e) {
			CheckBox cb = (CheckBox)(sender);
			var item = UIHelper.TryFindParent<ListBoxItem>((DependencyObject)cb);
			ILayerPreviewInfo currentLayerItem = (ILayerPreviewInfo)item.DataContext;
			if (this.SelectedDataLayers.Contains(currentLayerItem)) {
				this.SelectedDataLayers.Remove(currentLayerItem);
			}
			this.RaiseUnselectedLayerEvent(currentLayerItem);
		}

		/// <summary>
		/// In single-select mode, other visible layers are cleared first. Each cleared flag reaches
		/// DataLayer_PropertyChanged, which removes that layer from the selection and raises its
		/// unselect event. The Contains test matters because DataLayer_PropertyChanged may already
		/// have added this layer when its flag changed; it keeps the layer from being added twice
		/// and the selection event from being raised twice.
		/// </summary>
		private void checkBoxDataLayer_Checked(object sender, RoutedEventArgs e) {
			CheckBox cb = (CheckBox)(sender);
			var item = UIHelper.TryFindParent<ListBoxItem>((DependencyObject)cb);
			ILayerPreviewInfo currentLayerItem = (ILayerPreviewInfo)item.DataContext;
			if (!this.AllowMultiLayerSelect) {
				foreach (ILayerPreviewInfo lpi in this.DataLayers) {
					if (lpi.IsSelected && currentLayerItem != lpi) {
						lpi.IsSelected = false;
					}
				}
			}
			if (!this.SelectedDataLayers.Contains(currentLayerItem)) {
				this.SelectedDataLayers.Add(currentLayerItem);
				this.RaiseSelectedLayerEvent(this.SelectedDataLayers);
			}
		}

		private void checkBoxVectorLayer_Unchecked(object sender, RoutedEventArgs e) {
			CheckBox cb = (CheckBox)(sender);
			var item = UIHelper.TryFindParent<ListBoxItem>((DependencyObject)cb);
			ILayerPreviewInfo currentLayerItem = (ILayerPreviewInfo)item.DataContext;
			if (this.SelectedVectorLayers.Contains(currentLayerItem)) {
				this.SelectedVectorLayers.Remove(currentLayerItem);
			}
			this.RaiseUnselectedLayerEvent(currentLayerItem);
		}

		/// <summary>
		/// Vector layers have no IsSelected listener in this control, so the checkbox drives
		/// selection directly through SelectVectorLayer.
		/// </summary>
		private void checkBoxVectorLayer_Checked(object sender, RoutedEventArgs e) {
			CheckBox cb = (CheckBox)(sender);
			var item = UIHelper.TryFindParent<ListBoxItem>((DependencyObject)cb);
			ILayerPreviewInfo currentLayerItem = (ILayerPreviewInfo)item.DataContext;
			this.SelectVectorLayer(currentLayerItem);
		}
		#endregion
		#region CommandHandlers
		/// <summary>
		/// Sets IsSelected on every visible data layer. Each change goes through
		/// DataLayer_PropertyChanged, so N layers raise N selection events. The list grows by one
		/// each time and, being the same instance, ends with all N layers. The cursor change and
		/// disabling only cover this synchronous loop.
		/// </summary>
		private void DataLayerSelectAllCommandHandler(object sender, ExecutedRoutedEventArgs e) {
			if (this.SuppressSelectAllWarning || MessageBox.Show("Selecting all layers at once can cause your computer to have serious memory issues." + Environment.NewLine +
				"Program crashing and other less than amusing behavior may ensue." + Environment.NewLine +
				"But what the heck, you only live once. Shall we proceed?", "Drill baby, drill!", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
				this.Cursor = System.Windows.Input.Cursors.Wait;
				this.IsEnabled = false;
				foreach (ILayerPreviewInfo lpi in this.DataLayers) {
					if (!lpi.IsSelected) {
						lpi.IsSelected = true;
					}
				}
				this.Cursor = System.Windows.Input.Cursors.Arrow;
				this.IsEnabled = true;
			}
		}

		/// <summary>
		/// Enabled only in multi-select mode, with at least one visible layer and at least one of
		/// them not yet selected.
		/// </summary>
		private void DataLayerSelectAllCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			var numSelected = this.DataLayers.Where(l => l.IsSelected).Count();
			e.CanExecute = this.AllowMultiLayerSelect && this.DataLayers != null && this.DataLayers.Count > 0 && numSelected < this.DataLayers.Count;
		}

		/// <summary>
		/// Clears flags on every loaded data layer, including those hidden by the current filters.
		/// Each change reaches DataLayer_PropertyChanged, which removes the layer and raises its
		/// unselect event.
		/// </summary>
		private void DataLayerSelectNoneCommandHandler(object sender, ExecutedRoutedEventArgs e) {
			foreach (ILayerPreviewInfo lpi in this.AllDataLayers) {
				if (lpi.IsSelected) {
					lpi.IsSelected = false;
				}
			}
		}

		private void DataLayerSelectNoneCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = this.AllowMultiLayerSelect && this.AllDataLayers != null && this.AllDataLayers.Count > 0 && this.AllDataLayers.Where(l => l.IsSelected).Count() > 0;
		}

		/// <summary>
		/// Unlike the data command, this walks AllVectorLayers, so hidden vector layers are flagged
		/// too. The loop itself only sets flags; it neither adds to SelectedVectorLayers nor raises
		/// events.
		/// </summary>
		private void VectorLayerSelectAllCommandHandler(object sender, ExecutedRoutedEventArgs e) {
			if (this.SuppressSelectAllWarning || MessageBox.Show("Selecting all layers at once can cause your computer to have serious memory issues." + Environment.NewLine +
				"Program crashing and other less than amusing behavior may ensue." + Environment.NewLine +
				"But what the heck, you only live once. Shall we proceed?", "Drill baby, drill!", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
				this.Cursor = System.Windows.Input.Cursors.Wait;
				this.IsEnabled = false;
				foreach (ILayerPreviewInfo lpi in this.AllVectorLayers) {
					if (!lpi.IsSelected) {
						lpi.IsSelected = true;
					}
				}
				this.Cursor = System.Windows.Input.Cursors.Arrow;
				this.IsEnabled = true;
			}
		}

		private void VectorLayerSelectAllCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			var numSelected = this.AllVectorLayers.Where(l => l.IsSelected).Count();
			e.CanExecute = this.AllowMultiLayerSelect && this.AllVectorLayers != null && this.AllVectorLayers.Count > 0 && numSelected < this.AllVectorLayers.Count;
		}

		private void VectorLayerSelectNoneCommandHandler(object sender, ExecutedRoutedEventArgs e) {
			foreach (ILayerPreviewInfo lpi in this.AllVectorLayers) {
				if (lpi.IsSelected) {
					lpi.IsSelected = false;
				}
			}
		}

		private void VectorLayerSelectNoneCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = this.AllowMultiLayerSelect && this.AllVectorLayers != null && this.AllVectorLayers.Count > 0 && this.AllVectorLayers.Where(l => l.IsSelected).Count() > 0;
		}

		/// <summary>
		/// Replaces AllDataLayers with a sorted copy instead of sorting in place. The new reference
		/// fires AllDataLayers_PropertyChanged, which rebuilds the field, season and type lists,
		/// resets the filters and reattaches IsSelected listeners. OrderBy is stable, so layers
		/// with equal names keep their relative order.
		/// </summary>
		private void SortByLayerNameCommandHandler(object sender, ExecutedRoutedEventArgs e) {
			this.AllDataLayers = new ObservableCollection<ILayerPreviewInfo>(this.AllDataLayers.OrderBy(l => l.LayerName));
		}

		/// <summary>
		/// Sorting is offered only while both the field and the type filters show "all". In that
		/// state DataLayers reflects AllDataLayers closely enough for the new order to show.
		/// </summary>
		private void SortByLayerNameCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = this.DataLayerTypes != null && this.SelectedField == _allFieldsString && this.SelectedDataLayerType == _allDataLayerTypesString;
		}

		private void SortByFieldNameCommandHandler(object sender, ExecutedRoutedEventArgs e) {
			this.AllDataLayers = new ObservableCollection<ILayerPreviewInfo>(this.AllDataLayers.OrderBy(l => l.FieldName));
		}

		private void SortByFieldNameCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = this.Fields != null && this.SelectedField == _allFieldsString && this.SelectedDataLayerType == _allDataLayerTypesString;
		}
		#endregion
		#region DependencyProperties ///////////////////////////////////////////////

		public bool ShowVertical {
			get { return (bool)this.GetValue(ShowVerticalProperty); }
			set { this.SetValue(ShowVerticalProperty, value); }
		}
		/// <summary>
		/// The default of true means the stacked layout; changing the value calls
		/// ShowVerticalChanged to rearrange the grids.
		/// </summary>
		public static readonly DependencyProperty ShowVerticalProperty = DependencyProperty.Register("ShowVertical", typeof(bool), typeof(ctrlLayerBrowser), new PropertyMetadata(true, new PropertyChangedCallback(ShowVertical_PropertyChanged)));
		private static void ShowVertical_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			if (e.NewValue != e.OldValue) {
				((ctrlLayerBrowser)dobj).ShowVerticalChanged();
			}
		}

		/// <summary>
		/// Picks which raster file extension SetupSelectedFarm searches for and which document type
		/// FindAllDataLayers accepts. There is no change callback, so a new value takes effect at
		/// the next farm setup.
		/// </summary>
		public TordaraTypes TordaraType {
			get { return (TordaraTypes)GetValue(TordaraTypeProperty); }
			set { SetValue(TordaraTypeProperty, value); }
		}
		public static readonly DependencyProperty TordaraTypeProperty = DependencyProperty.Register(
			"TordaraType", typeof(TordaraTypes), typeof(ctrlLayerBrowser), new UIPropertyMetadata(TordaraTypes.BRIROREN_IMAGE));

		public bool NightVision {
			get { return (bool)GetValue(NightVisionProperty); }
			set { SetValue(NightVisionProperty, value); }
		}
		public static readonly DependencyProperty NightVisionProperty = DependencyProperty.Register(
			"NightVision", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		public double IconSize {
			get { return (double)GetValue(IconSizeProperty); }
			set { SetValue(IconSizeProperty, value); }
		}
		public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register(
			"IconSize", typeof(double), typeof(ctrlLayerBrowser), new UIPropertyMetadata(16.0));

		/// <summary>
		/// When true, both select-all commands skip the memory warning and run at once.
		/// </summary>
		public bool SuppressSelectAllWarning {
			get { return (bool)GetValue(SuppressSelectAllWarningProperty); }
			set { SetValue(SuppressSelectAllWarningProperty, value); }
		}
		public static readonly DependencyProperty SuppressSelectAllWarningProperty = DependencyProperty.Register(
			"SuppressSelectAllWarning", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		/// <summary>
		/// This should be used when retrieving a list of layers for the purpose of export so that the exact wording of the 
		/// value is assured. As a simple example, a datalayertype of 'Survey' is arguably not the best interpretation of the 
		/// meaning of a 'Survey'. 
		/// </summary>
		public string AllDataLayerTypesString {
			get {
				return _allDataLayerTypesString;
			}
		}
		/// <summary>
		/// This should be used when retrieving a list of layers for the purpose of export so that the exact wording of the 
		/// value is assured. As a simple example, a datalayertype of 'Survey' is arguably not the best interpretation of the 
		/// meaning of a 'Survey'. 
		/// </summary>
		public string AllVectorLayerTypesString {
			get {
				return _allVectorLayerTypesString;
			}
		}

		public bool AllowCSVPointExport {
			get { return (bool)GetValue(AllowCSVPointExportProperty); }
			set { SetValue(AllowCSVPointExportProperty, value); }
		}
		public static readonly DependencyProperty AllowCSVPointExportProperty = DependencyProperty.Register(
			"AllowCSVPointExport", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		public bool AllowASCIIGridExport {
			get { return (bool)GetValue(AllowASCIIGridExportProperty); }
			set { SetValue(AllowASCIIGridExportProperty, value); }
		}
		public static readonly DependencyProperty AllowASCIIGridExportProperty = DependencyProperty.Register(
			"AllowASCIIGridExport", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		public bool AllowEsriUtmGridExport {
			get { return (bool)GetValue(AllowEsriUtmGridExportProperty); }
			set { SetValue(AllowEsriUtmGridExportProperty, value); }
		}
		public static readonly DependencyProperty AllowEsriUtmGridExportProperty = DependencyProperty.Register(
			"AllowEsriUtmGridExport", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		public bool AllowSurferUtmGridExport {
			get { return (bool)GetValue(AllowSurferUtmGridExportProperty); }
			set { SetValue(AllowSurferUtmGridExportProperty, value); }
		}
		public static readonly DependencyProperty AllowSurferUtmGridExportProperty = DependencyProperty.Register(
			"AllowSurferUtmGridExport", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		public bool AllowSurferWgs84GridExport {
			get { return (bool)GetValue(AllowSurferWgs84GridExportProperty); }
			set { SetValue(AllowSurferWgs84GridExportProperty, value); }
		}
		public static readonly DependencyProperty AllowSurferWgs84GridExportProperty = DependencyProperty.Register(
			"AllowSurferWgs84GridExport", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		public bool AllowImageFormatExport {
			get { return (bool)GetValue(AllowImageFormatExportProperty); }
			set { SetValue(AllowImageFormatExportProperty, value); }
		}
		public static readonly DependencyProperty AllowImageFormatExportProperty = DependencyProperty.Register(
			"AllowImageFormatExport", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(true));

		/// <summary>
		/// When false, selecting a data or vector layer clears the other visible layers' flags, and
		/// all four select-all/none commands report CanExecute false.
		/// </summary>
		public bool AllowMultiLayerSelect {
			get { return (bool)GetValue(AllowMultiLayerSelectProperty); }
			set { SetValue(AllowMultiLayerSelectProperty, value); }
		}
		public static readonly DependencyProperty AllowMultiLayerSelectProperty = DependencyProperty.Register(
			"AllowMultiLayerSelect", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		/// <summary>
		/// This flag and AllowDisplayOfRasterLayers decide which farm subfolders SetupSelectedFarm
		/// scans and which tab Loaded opens.
		/// </summary>
		public bool AllowDisplayOfLocationLayers {
			get { return (bool)GetValue(AllowDisplayOfLocationLayersProperty); }
			set { SetValue(AllowDisplayOfLocationLayersProperty, value); }
		}
		public static readonly DependencyProperty AllowDisplayOfLocationLayersProperty = DependencyProperty.Register(
			"AllowDisplayOfLocationLayers", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(true));

		public bool AllowDisplayOfRasterLayers {
			get { return (bool)GetValue(AllowDisplayOfRasterLayersProperty); }
			set { SetValue(AllowDisplayOfRasterLayersProperty, value); }
		}
		public static readonly DependencyProperty AllowDisplayOfRasterLayersProperty = DependencyProperty.Register(
			"AllowDisplayOfRasterLayers", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(true));

		/// <summary>
		/// Applied while vector files load: only layers whose VectorType is "Point" are kept. This
		/// flag wins over DisplayOnlyBoundaryLayers when both are true. FindAllVectorLayers reads
		/// both values on the UI thread before the worker starts, so changes during a load wait for
		/// the next one.
		/// </summary>
		public bool DisplayOnlyPointLocationLayers {
			get { return (bool)GetValue(DisplayOnlyPointLocationLayersProperty); }
			set { SetValue(DisplayOnlyPointLocationLayersProperty, value); }
		}
		public static readonly DependencyProperty DisplayOnlyPointLocationLayersProperty = DependencyProperty.Register(
			"DisplayOnlyPointLocationLayers", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		public bool DisplayOnlyBoundaryLayers {
			get { return (bool)GetValue(DisplayOnlyBoundaryLayersProperty); }
			set { SetValue(DisplayOnlyBoundaryLayersProperty, value); }
		}
		public static readonly DependencyProperty DisplayOnlyBoundaryLayersProperty = DependencyProperty.Register(
			"DisplayOnlyBoundaryLayers", typeof(bool), typeof(ctrlLayerBrowser), new UIPropertyMetadata(false));

		public string DefaultRootFolder {
			get {
				return this._defaultRootFolder;
			}
			set {
				this._defaultRootFolder = value;
			}
		}

		public string DefaultGrower {
			get {
				return this._defaultGrower;
			}
			set {
				this._defaultGrower = value;
			}
		}

		public string DefaultFarm {
			get {
				return this._defaultFarm;
			}
			set {
				this._defaultFarm = value;
			}
		}

		/// <summary>
		/// This getter and the next three never return null, because a null backing value is
		/// replaced by the matching "all" sentinel on first read. DefaultGrower and DefaultFarm
		/// have no such fallback.
		/// </summary>
		public string DefaultField {
			get {
				if (this._defaultField == null) {
					this._defaultField = _allFieldsString;
				}
				return this._defaultField;
			}
			set {
				this._defaultField = value;
			}
		}

		public string DefaultSeason {
			get {
				if (this._defaultSeason == null) {
					this._defaultSeason = _allSeasonsString;
				}
				return this._defaultSeason;
			}
			set {
				this._defaultSeason = value;
			}
		}

		public string DefaultDataLayerType {
			get {
				if (this._defaultDataLayerType == null) {
					this._defaultDataLayerType = _allDataLayerTypesString;
				}
				return this._defaultDataLayerType;
			}
			set {
				this._defaultDataLayerType = value;
			}
		}

		public string DefaultVectorLayerType {
			get {
				if (this._defaultVectorLayerType == null) {
					this._defaultVectorLayerType = _allVectorLayerTypesString;
				}
				return this._defaultVectorLayerType;
			}
			set {
				this._defaultVectorLayerType = value;
			}
		}

		public string RootFolder {
			get { return (string)GetValue(RootFolderProperty); }
			set { SetValue(RootFolderProperty, value); }
		}
		public static readonly DependencyProperty RootFolderProperty = DependencyProperty.Register(
			"RootFolder", typeof(string), typeof(ctrlLayerBrowser), new PropertyMetadata(
				"", new PropertyChangedCallback(RootFolder_PropertyChanged)), null);
		/// <summary>
		/// A folder that does not exist only produces a message; the grower list and the layers
		/// keep their previous contents. A valid folder starts the whole grower, farm and layer
		/// load chain.
		/// </summary>
		private static void RootFolder_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			if (!Directory.Exists(e.NewValue.ToString())) {
				System.Windows.MessageBox.Show(string.Concat("Your designated data folder ('", e.NewValue.ToString(), "') does not seem to exist. Please close this module, check your settings, and try again..."), "Oh dear, this is awkward...", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
			} else {
				((ctrlLayerBrowser)dobj).FindAllGrowers(e.NewValue.ToString());
			}
		}

		/// <summary>
		/// The metadata default collections are shared by every control, but the code here always
		/// assigns a new collection to Growers, Farms, Fields, Seasons and both type lists rather
		/// than adding to the current one.
		/// </summary>
		public ObservableCollection<string> Growers {
			get { return (ObservableCollection<string>)GetValue(GrowersProperty); }
			set { SetValue(GrowersProperty, value); }
		}
		public static readonly DependencyProperty GrowersProperty = DependencyProperty.Register(
			"Growers", typeof(ObservableCollection<string>), typeof(ctrlLayerBrowser), new UIPropertyMetadata(new ObservableCollection<string>()));

		public ObservableCollection<string> Farms {
			get { return (ObservableCollection<string>)GetValue(FarmsProperty); }
			set { SetValue(FarmsProperty, value); }
		}
		public static readonly DependencyProperty FarmsProperty = DependencyProperty.Register(
			"Farms", typeof(ObservableCollection<string>), typeof(ctrlLayerBrowser), new UIPropertyMetadata(new ObservableCollection<string>()));

		public ObservableCollection<string> Fields {
			get { return (ObservableCollection<string>)GetValue(FieldsProperty); }
			set { SetValue(FieldsProperty, value); }
		}
		public static readonly DependencyProperty FieldsProperty = DependencyProperty.Register(
			"Fields", typeof(ObservableCollection<string>), typeof(ctrlLayerBrowser), new UIPropertyMetadata(new ObservableCollection<string>()));

		public ObservableCollection<string> Seasons {
			get { return (ObservableCollection<string>)GetValue(SeasonsProperty); }
			set { SetValue(SeasonsProperty, value); }
		}
		public static readonly DependencyProperty SeasonsProperty = DependencyProperty.Register(
			"Seasons", typeof(ObservableCollection<string>), typeof(ctrlLayerBrowser), new UIPropertyMetadata(new ObservableCollection<string>()));

		public ObservableCollection<string> DataLayerTypes {
			get { return (ObservableCollection<string>)GetValue(DataLayerTypesProperty); }
			set { SetValue(DataLayerTypesProperty, value); }
		}
		public static readonly DependencyProperty DataLayerTypesProperty = DependencyProperty.Register(
			"DataLayerTypes", typeof(ObservableCollection<string>), typeof(ctrlLayerBrowser), new UIPropertyMetadata(new ObservableCollection<string>()));

		public ObservableCollection<string> VectorLayerTypes {
			get { return (ObservableCollection<string>)GetValue(VectorLayerTypesProperty); }
			set { SetValue(VectorLayerTypesProperty, value); }
		}
		public static readonly DependencyProperty VectorLayerTypesProperty = DependencyProperty.Register(
			"VectorLayerTypes", typeof(ObservableCollection<string>), typeof(ctrlLayerBrowser), new UIPropertyMetadata(new ObservableCollection<string>()));

		public string SelectedGrower {
			get { return (string)GetValue(SelectedGrowerProperty); }
			set { SetValue(SelectedGrowerProperty, value); }
		}
		public static readonly DependencyProperty SelectedGrowerProperty = DependencyProperty.Register(
			"SelectedGrower", typeof(string), typeof(ctrlLayerBrowser), new PropertyMetadata(null, new PropertyChangedCallback(SelectedGrower_PropertyChanged)), null);
		/// <summary>
		/// Clearing the grower to null does nothing here. A non-null value reloads the farm list,
		/// which in turn selects a farm and loads its layers.
		/// </summary>
		private static void SelectedGrower_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			if (e.NewValue != null) {
				((ctrlLayerBrowser)dobj).FindAllFarms();
			}
		}

		public string SelectedFarm {
			get { return (string)GetValue(SelectedFarmProperty); }
			set { SetValue(SelectedFarmProperty, value); }
		}
		public static readonly DependencyProperty SelectedFarmProperty = DependencyProperty.Register(
			"SelectedFarm", typeof(string), typeof(ctrlLayerBrowser), new PropertyMetadata(null, new PropertyChangedCallback(SelectedFarm_PropertyChanged)), null);
		/// <summary>
		/// Layers are deselected even when the farm becomes null, so stale flags never survive a
		/// farm change. Only a real farm is then scanned.
		/// </summary>
		private static void SelectedFarm_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			((ctrlLayerBrowser)dobj).DeselectAllLayers();
			if (e.NewValue != null) {
				((ctrlLayerBrowser)dobj).SetupSelectedFarm();
			}
		}

		public string SelectedField {
			get { return (string)GetValue(SelectedFieldProperty); }
			set { SetValue(SelectedFieldProperty, value); }
		}
		public static readonly DependencyProperty SelectedFieldProperty = DependencyProperty.Register(
			"SelectedField", typeof(string), typeof(ctrlLayerBrowser), new PropertyMetadata("", new PropertyChangedCallback(SelectedField_PropertyChanged)), null);
		/// <summary>
		/// Null is ignored, so the code can clear the field before reassigning it without starting
		/// a cascade twice.
		/// </summary>
		private static void SelectedField_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			if (e.NewValue != null) {
				((ctrlLayerBrowser)dobj).OnSelectedFieldChanged();
			}
		}

		public string SelectedSeason {
			get { return (string)GetValue(SelectedSeasonProperty); }
			set { SetValue(SelectedSeasonProperty, value); }
		}
		public static readonly DependencyProperty SelectedSeasonProperty = DependencyProperty.Register(
			"SelectedSeason", typeof(string), typeof(ctrlLayerBrowser), new PropertyMetadata("", new PropertyChangedCallback(SelectedSeason_PropertyChanged)), null);
		private static void SelectedSeason_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			if (e.NewValue != null) {
				((ctrlLayerBrowser)dobj).OnSelectedSeasonChanged();
			}
		}

		public string SelectedDataLayerType {
			get { return (string)GetValue(SelectedDataLayerTypeProperty); }
			set { SetValue(SelectedDataLayerTypeProperty, value); }
		}
		public static readonly DependencyProperty SelectedDataLayerTypeProperty = DependencyProperty.Register(
			"SelectedDataLayerType", typeof(string), typeof(ctrlLayerBrowser), new PropertyMetadata("", new PropertyChangedCallback(SelectedDataLayerType_PropertyChanged)), null);
		/// <summary>
		/// OnSelectedLayerTypeChanged runs only for non-null values, but
		/// SelectedLayerTypeChangedEvent is raised for every change, including the resets to null
		/// in SetupFieldSeasonAndLayerTypeLists and the assignments made inside a cascade.
		/// </summary>
		private static void SelectedDataLayerType_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			if (e.NewValue != null) {
				((ctrlLayerBrowser)dobj).OnSelectedLayerTypeChanged();
			}
			if (((ctrlLayerBrowser)dobj).SelectedLayerTypeChangedEvent != null) {
				((ctrlLayerBrowser)dobj).SelectedLayerTypeChangedEvent((ctrlLayerBrowser)dobj, new EventArgs());
			}
		}
		// this is a temporary band-aid to associate the selected layer type with a newly selected data file
		public void SetPostSearchSelectedDataLayerType(string layerType) {
			// This value and the filename, channel and vector counterparts below are used once.
			// SetupFieldSeasonAndLayerTypeLists applies them on the next rebuild of the filter
			// lists and then clears them to null, with the channel set to -1.
			this.PostSearchSelectedDataLayerType = layerType;
		}
		public string PostSearchSelectedDataLayerType {
			get;
			set;
		}
		// this is a temporary band-aid to associate the desired selected layer type with a newly selected data file
		public void SetPostSearchSelectedDataFilenameAndChannel(string filename, int channel) {
			this.PostSearchSelectedDataFilename = filename;
			this.PostSearchSelectedDataChannel = channel;
		}
		public string PostSearchSelectedDataFilename {
			get;
			set;
		}
		/// <summary>
		/// Starts at 0, so a data filename set without a channel selects channel 0 of that file.
		/// </summary>
		public int PostSearchSelectedDataChannel {
			get;
			set;
		}

		public string SelectedVectorLayerType {
			get { return (string)GetValue(SelectedVectorLayerTypeProperty); }
			set { SetValue(SelectedVectorLayerTypeProperty, value); }
		}
		public static readonly DependencyProperty SelectedVectorLayerTypeProperty = DependencyProperty.Register(
			"SelectedVectorLayerType", typeof(string), typeof(ctrlLayerBrowser), new PropertyMetadata("", new PropertyChangedCallback(SelectedVectorLayerType_PropertyChanged)), null);
		private static void SelectedVectorLayerType_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			if (e.NewValue != null) {
				((ctrlLayerBrowser)dobj).OnSelectedLayerTypeChanged();
			}
			if (((ctrlLayerBrowser)dobj).SelectedLayerTypeChangedEvent != null) {
				((ctrlLayerBrowser)dobj).SelectedLayerTypeChangedEvent((ctrlLayerBrowser)dobj, new EventArgs());
			}
		}
		// this is a temporary band-aid to associate the selected layer type with a newly selected vector file
		public void SetPostSearchSelectedVectorLayerType(string layerType) {
			this.PostSearchSelectedVectorLayerType = layerType;
		}
		public string PostSearchSelectedVectorLayerType {
			get;
			set;
		}
		// this is a temporary band-aid to select a newly selected vector file
		public void SetPostSearchSelectedVectorFilename(string filename) {
			this.PostSearchSelectedVectorFilename = filename;
		}
		public string PostSearchSelectedVectorFilename {
			get;
			set;
		}

		public ObservableCollection<ILayerPreviewInfo> AllDataLayers {
			get { return (ObservableCollection<ILayerPreviewInfo>)GetValue(AllDataLayersProperty); }
			set { SetValue(AllDataLayersProperty, value); }
		}
		public static readonly DependencyProperty AllDataLayersProperty = DependencyProperty.Register(
			"AllDataLayers", typeof(ObservableCollection<ILayerPreviewInfo>), typeof(ctrlLayerBrowser), new PropertyMetadata(new ObservableCollection<ILayerPreviewInfo>(), new PropertyChangedCallback(AllDataLayers_PropertyChanged)));
		/// <summary>
		/// The filter lists are rebuilt before IsSelected listeners are attached. A layer selected
		/// during that rebuild by the post-search filename therefore gets no
		/// DataLayer_PropertyChanged call, which is why that code adds it to SelectedDataLayers and
		/// raises the event itself.
		/// </summary>
		private static void AllDataLayers_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			((ctrlLayerBrowser)dobj).SetupFieldSeasonAndLayerTypeLists();
			((ctrlLayerBrowser)dobj).AllDataLayersCollectionChanged();
		}
		/// <summary>
		/// Attaches DataLayer_PropertyChanged to every loaded data layer, so IsSelected changes
		/// from code, commands or bindings keep SelectedDataLayers and the events in step.
		/// </summary>
		private void AllDataLayersCollectionChanged() {
			foreach (ILayerPreviewInfo lpi in this.AllDataLayers) {
				lpi.PropertyChanged += new PropertyChangedEventHandler(DataLayer_PropertyChanged);
			}
		}
		/// <summary>
		/// Mirrors the data checkbox handlers for any IsSelected change. Setting true applies the
		/// single-select rule and adds the layer once; setting false removes it and always raises
		/// an unselect. Other property names are ignored.
		/// </summary>
		void DataLayer_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			var layer = (ILayerPreviewInfo)sender;
			switch (e.PropertyName) {
				case "IsSelected":
					if (layer.IsSelected) {
						if (!this.AllowMultiLayerSelect) {
							foreach (ILayerPreviewInfo lpi in this.DataLayers) {
								if (lpi.IsSelected && layer != lpi) {
									lpi.IsSelected = false;
								}
							}
						}
						if (!this.SelectedDataLayers.Contains(layer)) {
							this.SelectedDataLayers.Add(layer);
							this.RaiseSelectedLayerEvent(this.SelectedDataLayers);
						}
					} else {
						if (this.SelectedDataLayers.Contains(layer)) {
							this.SelectedDataLayers.Remove(layer);
						}
						this.RaiseUnselectedLayerEvent(layer);
					}
					break;
			}
		}

		public ObservableCollection<ILayerPreviewInfo> AllVectorLayers {
			get { return (ObservableCollection<ILayerPreviewInfo>)GetValue(AllVectorLayersProperty); }
			set { SetValue(AllVectorLayersProperty, value); }
		}
		public static readonly DependencyProperty AllVectorLayersProperty = DependencyProperty.Register(
			"AllVectorLayers", typeof(ObservableCollection<ILayerPreviewInfo>), typeof(ctrlLayerBrowser), new PropertyMetadata(new ObservableCollection<ILayerPreviewInfo>(), new PropertyChangedCallback(AllVectorLayers_PropertyChanged)));
		/// <summary>
		/// Rebuilds the filter lists only; vector layers get no IsSelected listener, unlike data
		/// layers.
		/// </summary>
		private static void AllVectorLayers_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			((ctrlLayerBrowser)dobj).SetupFieldSeasonAndLayerTypeLists();
		}

		/// <summary>
		/// DataLayers and VectorLayers hold the filtered subsets that ShowDataLayers and
		/// ShowVectorLayers produce from the All... collections; the list boxes show these.
		/// </summary>
		public ObservableCollection<ILayerPreviewInfo> DataLayers {
			get { return (ObservableCollection<ILayerPreviewInfo>)GetValue(DataLayersProperty); }
			set { SetValue(DataLayersProperty, value); }
		}
		public static readonly DependencyProperty DataLayersProperty = DependencyProperty.Register(
			"DataLayers", typeof(ObservableCollection<ILayerPreviewInfo>), typeof(ctrlLayerBrowser), new UIPropertyMetadata(new ObservableCollection<ILayerPreviewInfo>()));

		public ObservableCollection<ILayerPreviewInfo> VectorLayers {
			get { return (ObservableCollection<ILayerPreviewInfo>)GetValue(VectorLayersProperty); }
			set { SetValue(VectorLayersProperty, value); }
		}
		public static readonly DependencyProperty VectorLayersProperty = DependencyProperty.Register(
			"VectorLayers", typeof(ObservableCollection<ILayerPreviewInfo>), typeof(ctrlLayerBrowser), new UIPropertyMetadata(new ObservableCollection<ILayerPreviewInfo>()));

		/// <summary>
		/// Returns a new list on every read, data layers first and vector layers after, so changing
		/// the result does not change the selection.
		/// </summary>
		public List<ILayerPreviewInfo> SelectedLayers {
			get {
				List<ILayerPreviewInfo> returnList = new List<ILayerPreviewInfo>(this.SelectedDataLayers);
				returnList.AddRange(this.SelectedVectorLayers);
				return returnList;
			}
		}

		public List<ILayerPreviewInfo> SelectedDataLayers {
			get { return (List<ILayerPreviewInfo>)GetValue(SelectedDataLayersProperty); }
			set { SetValue(SelectedDataLayersProperty, value); }
		}
		/// <summary>
		/// The change callback fires only when the list reference is replaced, as the constructor
		/// does, not on Add, Remove or Clear. In-place changes are reported by explicit
		/// RaiseSelectedLayerEvent calls instead.
		/// </summary>
		public static readonly DependencyProperty SelectedDataLayersProperty = DependencyProperty.Register(
			"SelectedDataLayers", typeof(List<ILayerPreviewInfo>), typeof(ctrlLayerBrowser), new PropertyMetadata(new List<ILayerPreviewInfo>(), new PropertyChangedCallback(SelectedDataLayer_PropertyChanged)));
		private static void SelectedDataLayer_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			((ctrlLayerBrowser)dobj).RaiseSelectedLayerEvent();
		}
		public List<ILayerPreviewInfo> SelectedVectorLayers {
			get { return (List<ILayerPreviewInfo>)GetValue(SelectedVectorLayersProperty); }
			set { SetValue(SelectedVectorLayersProperty, value); }
		}
		public static readonly DependencyProperty SelectedVectorLayersProperty = DependencyProperty.Register(
			"SelectedVectorLayers", typeof(List<ILayerPreviewInfo>), typeof(ctrlLayerBrowser), new PropertyMetadata(new List<ILayerPreviewInfo>(), new PropertyChangedCallback(SelectedVectorLayer_PropertyChanged)));
		private static void SelectedVectorLayer_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e) {
			((ctrlLayerBrowser)dobj).RaiseSelectedLayerEvent();
		}
		/// <summary>
		/// Null or empty keeps every data layer. Otherwise a case-insensitive Regex.Match on
		/// LayerName keeps layers matching anywhere in the name, so the pattern "yield" keeps "Dry
		/// Yield". The worker reads this on its own thread during a load.
		/// </summary>
		public string DataLayerRegexPattern {
			get;
			set;
		}

		#endregion
		#region Busy Indication //////////////////////////////////////////////////
		/// <summary>
		/// The constructor gives each control its own instance; the load workers' progress
		/// callbacks then update its fields on the UI thread.
		/// </summary>
		public BusyStatus BusyIndicationStatus {
			get { return (BusyStatus)GetValue(BusyIndicationStatusProperty); }
			set { SetValue(BusyIndicationStatusProperty, value); }
		}
		public static readonly DependencyProperty BusyIndicationStatusProperty = DependencyProperty.Register(
			"BusyIndicationStatus", typeof(BusyStatus), typeof(ctrlLayerBrowser),
			new FrameworkPropertyMetadata(new BusyStatus(), new PropertyChangedCallback(OnBusyIndicationStatusPropertyChanged)));
		public static void OnBusyIndicationStatusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			/// used to handle events for the dependency property change
		}
		#endregion

		#region Event-Related Methods ////////////////////////
		/// <summary>
		/// The vertical layout stacks the layer lists under the filters in row 1, column 0, with
		/// the first column taking all width. The horizontal layout adds a second column and puts
		/// the lists in it beside the filters, spanning both rows with a 10-unit left gap.
		/// </summary>
		private void ShowVerticalChanged() {
			if (this.ShowVertical) {
				rootGrid.ColumnDefinitions.Remove(dataListGrid.ColumnDefinitions[1]);
				rootGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
				Grid.SetColumn(dataListGrid, 0);
				Grid.SetRow(dataListGrid, 1);
				Grid.SetColumnSpan(dataListGrid, 1);
				dataListGrid.Margin = new Thickness(0, 0, 0, 0);
			} else {
				ColumnDefinition col1Def = new ColumnDefinition();
				rootGrid.ColumnDefinitions.Add(col1Def);
				rootGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
				Grid.SetColumn(dataListGrid, 1);
				Grid.SetRow(dataListGrid, 0);
				Grid.SetRowSpan(dataListGrid, 2);
				dataListGrid.Margin = new Thickness(10, 0, 0, 0);
			}
		}

		#endregion

		private void RaiseSelectedLayerEvent() {
			this.RaiseSelectedLayerEvent(this.SelectedLayers);
		}
		/// <summary>
		/// Handlers run synchronously on the caller's thread, and with no subscribers nothing
		/// happens.
		/// </summary>
		private void RaiseSelectedLayerEvent(List<ILayerPreviewInfo> layers) {
			if (this.LayerSelectedEvent != null) {
				this.LayerSelectedEvent(this, layers);
			}
		}

		private void RaiseUnselectedLayerEvent(ILayerPreviewInfo layerPreviewInfo) {
			if (this.LayerUnselectedEvent != null) {
				this.LayerUnselectedEvent(this, layerPreviewInfo);
			}
		}

		/// <summary>
		/// In single-select mode, other visible vector layers are unflagged first. The layer is
		/// added and the event raised before IsSelected is set, so anything that reacts to the flag
		/// by calling back here stops at the Contains test. An already listed layer raises nothing
		/// and keeps its flag as it was.
		/// </summary>
		private void SelectVectorLayer(ILayerPreviewInfo currentLayer) {
			if (!this.AllowMultiLayerSelect) {
				foreach (ILayerPreviewInfo lpi in this.VectorLayers) {
					if (lpi.IsSelected && currentLayer != lpi) {
						lpi.IsSelected = false;
					}
				}
			}
			if (!this.SelectedVectorLayers.Contains(currentLayer)) {
				this.SelectedVectorLayers.Add(currentLayer);
				this.RaiseSelectedLayerEvent(this.SelectedVectorLayers);
				currentLayer.IsSelected = true;
			}
		}

		#region Supporting Routines //////////////////
		/// <summary>
		/// Collects the subfolder names of the root folder as grower names. An empty result leaves
		/// Growers unchanged with SelectedGrower null, so no farms load.
		/// </summary>
		private void FindAllGrowers(string path) {
			if (Directory.Exists(path)) {
				//directory exists
				List<string> dirList = new List<string>(Directory.GetDirectories(path));
				ObservableCollection<string> finalDirList = new ObservableCollection<string>();
				foreach (string dir in dirList) {
					// check to make sure the folder doesn't start with DDS_ (which indicates it is a non-user created folder of specialized data, used to store thematic color tables)
					if (!Path.GetFileName(dir).StartsWith("DDS_", StringComparison.InvariantCultureIgnoreCase)) {
						finalDirList.Add(Path.GetFileName(dir));
					}
				}
				// Clearing first guarantees a real value change when the same grower is chosen
				// again, because a dependency property callback fires only when the value differs.
				// Without it a refresh to the same grower would not reload farms.
				this.SelectedGrower = null;
				if (finalDirList.Count > 0) {
					this.Growers = finalDirList;
					// The remembered grower wins when it still exists; otherwise the first folder
					// is taken.
					if (this.DefaultGrower != null && this.Growers.Contains(this.DefaultGrower)) {
						this.SelectedGrower = this.DefaultGrower;
					} else {
						this.SelectedGrower = this.Growers[0];
					}
				}
			} else {
				MessageBox.Show("The selected data path does not appear to exist!" + Environment.NewLine + path);
			}
		}

		/// <summary>
		/// Same pattern as FindAllGrowers, one level down. It is called only for a non-null grower,
		/// which Path.Combine needs, and the null-then-value assignment of SelectedFarm guarantees
		/// the farm callback runs and loads layers.
		/// </summary>
		private void FindAllFarms() {
			string fullpath = Path.Combine(this.RootFolder, this.SelectedGrower);
			if (Directory.Exists(fullpath)) {
				//directory exists
				List<string> dirList = new List<string>(Directory.GetDirectories(fullpath));
				ObservableCollection<string> finalDirList = new ObservableCollection<string>();
				foreach (string dir in dirList) {
					// check to make sure the folder doesn't start with DDS_ (which indicates it is a non-user created folder of specialized data, used to store thematic color tables)
					if (!Path.GetFileName(dir).StartsWith("DDS_", StringComparison.InvariantCultureIgnoreCase)) {
						finalDirList.Add(Path.GetFileName(dir));
					}
				}
				this.SelectedFarm = null;
				if (finalDirList.Count > 0) {
					this.Farms = finalDirList;
					if (this.DefaultFarm != null && this.Farms.Contains(this.DefaultFarm)) {
						this.SelectedFarm = this.DefaultFarm;
					} else {
						this.SelectedFarm = this.Farms[0];
					}
				}
			} else {
				MessageBox.Show("There does not currently appear to be a data folder available for grower '" + this.SelectedGrower + "' at the location '" + this.RootFolder + "'");
			}
		}

		public void ClearListSelections() {
			this.ClearDataListSelections();
			this.ClearVectorListSelections();
		}

		/// <summary>
		/// Subscribers are told about each selected layer before the list is emptied, while the
		/// entries still exist. The flags are then cleared only on visible layers.
		/// </summary>
		public void ClearDataListSelections() {
			foreach (ILayerPreviewInfo lpi in this.SelectedDataLayers) {
				this.RaiseUnselectedLayerEvent(lpi);
			}
			this.SelectedDataLayers.Clear();
			foreach (ILayerPreviewInfo lpi in this.DataLayers) {
				lpi.IsSelected = false;
			}
		}

		public void ClearVectorListSelections() {
			foreach (ILayerPreviewInfo lpi in this.SelectedVectorLayers) {
				this.RaiseUnselectedLayerEvent(lpi);
			}
			this.SelectedVectorLayers.Clear();
			foreach (ILayerPreviewInfo lpi in this.VectorLayers) {
				lpi.IsSelected = false;
			}
		}

		/// <summary>
		/// Records the current selections as defaults and reloads the farm, so the rebuilt lists
		/// can reselect the same grower, farm and field when they still exist.
		/// </summary>
		public void RefreshList() {
			this.ClearListSelections();
			this.DefaultGrower = this.SelectedGrower;
			this.DefaultFarm = this.SelectedFarm;
			this.DefaultField = this.SelectedField;
			this.DefaultSeason = this.SelectedSeason;
			this.DefaultDataLayerType = this.SelectedDataLayerType;
			this.SetupSelectedFarm();
		}

		/// <summary>
		/// The raster files live in the farm's "TordaRaMAGE" subfolder and the vector files in its
		/// "PCTvECTOR" subfolder. Each kind is searched only when its display is allowed and its
		/// folder exists. The real lists arrive later from background workers; only the empty cases
		/// are applied at once.
		/// </summary>
		private void SetupSelectedFarm() {
			if (this.SelectedFarm != null) {
				string path = Path.Combine(this.RootFolder, this.SelectedGrower);
				path = Path.Combine(path, this.SelectedFarm);
				string pathToRasters = Path.Combine(path, "TordaRaMAGE");
				string pathToVectors = Path.Combine(path, "PCTvECTOR");
				List<string> imageFileList = new List<string>();
				List<string> vectorFileList = new List<string>();

				if (this.AllowDisplayOfRasterLayers) {
					// Any TordaraType outside the three listed cases keeps this default pattern.
					string searchExtension = "*.tordara";
					switch (this.TordaraType) {
						case TordaraTypes.BRIROREN_IMAGE:
							searchExtension = "*.tordara";
							break;
						case TordaraTypes.BRIROREN_TERRACUTTA_IMAGE:
							searchExtension = "*.tci";
							break;
						case TordaraTypes.BRIROREN_VRP_IMAGE:
							searchExtension = "*.vrpi";
							break;
					}
					if (Directory.Exists(pathToRasters)) {
						imageFileList.AddRange(new List<string>(Directory.GetFiles(pathToRasters, searchExtension)));
					}
				}
				if (this.AllowDisplayOfLocationLayers) {
					if (Directory.Exists(pathToVectors)) {
						vectorFileList.AddRange(new List<string>(Directory.GetFiles(pathToVectors, "*.pctv")));
					}
				}
				// With nothing to show, every list and selection is reset. The empty All...
				// assignments run SetupFieldSeasonAndLayerTypeLists, which then leaves each filter
				// list holding just its "all" sentinel.
				if (imageFileList.Count == 0 && vectorFileList.Count == 0) {
					this.Fields = new ObservableCollection<string>();
					this.Seasons = new ObservableCollection<string>();
					this.DataLayerTypes = new ObservableCollection<string>();
					this.VectorLayerTypes = new ObservableCollection<string>();
					this.SelectedField = null;
					this.SelectedSeason = null;
					this.SelectedDataLayerType = null;
					this.SelectedVectorLayerType = null;
					this.DataLayers = new ObservableCollection<ILayerPreviewInfo>();
					this.VectorLayers = new ObservableCollection<ILayerPreviewInfo>();
					this.AllVectorLayers = new ObservableCollection<ILayerPreviewInfo>();
					this.AllDataLayers = new ObservableCollection<ILayerPreviewInfo>();
					MessageBox.Show("There does not appear to be any layer or location data available for grower '" + this.SelectedGrower + "' and farm '" + this.SelectedFarm + "'" + Environment.NewLine + Environment.NewLine + pathToRasters + Environment.NewLine + Environment.NewLine + "Try downloading your data using the Data Manager module");
				} else {
					if (imageFileList.Count > 0) {
						FindAllDataLayers(imageFileList);
					} else {
						this.DataLayers = new ObservableCollection<ILayerPreviewInfo>();
						this.AllDataLayers = new ObservableCollection<ILayerPreviewInfo>();
					}
					if (vectorFileList.Count > 0) {
						FindAllVectorLayers(vectorFileList);
					} else {
						this.VectorLayers = new ObservableCollection<ILayerPreviewInfo>();
						this.AllVectorLayers = new ObservableCollection<ILayerPreviewInfo>();
					}
				}
			}
		}

		/// <summary>
		/// Reads the headers of every raster file on a worker thread and hands a sorted collection
		/// to AllDataLayers on completion, which sets off the filter rebuild. TordaraType is a
		/// dependency property, which may only be read on the UI thread, so it is copied into a
		/// local before the worker starts; grower and farm are passed the same way in the argument
		/// list.
		/// </summary>
		private void FindAllDataLayers(List<string> imageFileList) {
			BackgroundWorker worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			this.BusyIndicationStatus.ShowBusyIndicator = true;
			this.BusyIndicationStatus.AllowCancel = false;
			this.dataLayersProgressBar.Visibility = System.Windows.Visibility.Visible;
			var tordaraType = this.TordaraType;
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) => {
				this.AllDataLayers = ((ObservableCollection<ILayerPreviewInfo>)e.Result);
				this.BusyIndicationStatus.ShowBusyIndicator = false;
				this.dataLayersProgressBar.Visibility = System.Windows.Visibility.Collapsed;
				return;
			});
			worker.ProgressChanged += new ProgressChangedEventHandler((sender, e) => {
				this.BusyIndicationStatus.BusyIndicatorProgressValue = e.ProgressPercentage;
				this.BusyIndicationStatus.BusyIndicatorText = Path.GetFileName(e.UserState.ToString());
				this.dataLayersProgressBar.Value = e.ProgressPercentage;
				return;
			});
			worker.DoWork += new DoWorkEventHandler((sender, e) => {
				List<string> fileList = ((List<object>)e.Argument)[0] as List<string>;
				string growerName = ((List<object>)e.Argument)[1].ToString();
				string farmName = ((List<object>)e.Argument)[2].ToString();

				List<ILayerPreviewInfo> allLayers = new List<ILayerPreviewInfo>();
				string ext = ".tordara";
				string docType = "BRIROREN Image";
				switch (tordaraType) {
					case TordaraTypes.BRIROREN_IMAGE:
						ext = ".tordara";
						docType = "BRIROREN Image";
						break;
					case TordaraTypes.BRIROREN_TERRACUTTA_IMAGE:
						ext = ".tci";
						docType = "BRIROREN TerraCutta Image";
						break;
					case TordaraTypes.BRIROREN_VRP_IMAGE:
						ext = ".vrpi";
						docType = "BRIROREN VRP Image";
						break;
				}
				int total = fileList.Count;
				int fileCount = 0;
				int oldPercent = 0;
				int percent = 0;
				foreach (string fi in fileList) {
					List<ILayerPreviewInfo> lpiTemp = new List<ILayerPreviewInfo>();

					fileCount++;
					// Integer arithmetic: with 3 files, percent goes 33, 66 and 100 as fileCount
					// goes 1, 2 and 3.
					percent = Convert.ToInt32(100 * fileCount / total);
					// A file counts only if both its extension and its stored document type match
					// the configured TordaraType. A renamed file of another kind is skipped
					// without an error.
					if (Path.GetExtension(fi).ToLowerInvariant() == ext) {
						if (VelroRa.HelperCode.TordaraRead.ReadDocumentPreviewFormatType(fi) == docType) {
							lpiTemp.AddRange(VelroRa.HelperCode.TordaraLayerList.GetAllLayers(fi));
						}
					}
					// The layer objects from the file headers carry no grower or farm, so both are
					// stamped here. The export and KML routines later pass them back to the
					// readers.
					foreach (ILayerPreviewInfo lpi in lpiTemp) {
						lpi.GrowerName = growerName;
						lpi.FarmName = farmName;
					}
					if (this.DataLayerRegexPattern == null || this.DataLayerRegexPattern.Length == 0) {
						foreach (ILayerPreviewInfo lpi in lpiTemp) {
							allLayers.Add(lpi);
						}
					} else {
						Regex reg = new Regex(this.DataLayerRegexPattern, RegexOptions.IgnoreCase);
						foreach (ILayerPreviewInfo lpi in lpiTemp) {
							if (reg.Match(lpi.LayerName).Success) {
								allLayers.Add(lpi);
							}
						}
					}
					if (percent > oldPercent) {
						oldPercent++;
						worker.ReportProgress(oldPercent, fi);
					}
				}
				// The result is sorted by layer name, which SortByLayerNameCommand would also
				// produce.
				e.Result = new ObservableCollection<ILayerPreviewInfo>(allLayers.OrderBy(l => l.LayerName));
				return;
			});
			worker.RunWorkerAsync(new List<object>() { imageFileList, this.SelectedGrower, this.SelectedFarm });
		}

		/// <summary>
		/// Vector counterpart of FindAllDataLayers. The two filter flags are copied to locals on
		/// the UI thread because dependency properties may not be read from the worker. On
		/// completion the result replaces AllVectorLayers and rebuilds the filters.
		/// </summary>
		private void FindAllVectorLayers(List<string> vectorFileList) {
			BackgroundWorker worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			this.BusyIndicationStatus.ShowBusyIndicator = true;
			this.BusyIndicationStatus.AllowCancel = false;
			this.vectorLayersProgressBar.Visibility = System.Windows.Visibility.Visible;
			bool displayOnlyPointLocationLayers = this.DisplayOnlyPointLocationLayers;
			bool displayOnlyBoundaryLayers = this.DisplayOnlyBoundaryLayers;
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) => {
				this.AllVectorLayers = ((ObservableCollection<ILayerPreviewInfo>)e.Result);
				this.BusyIndicationStatus.ShowBusyIndicator = false;
				this.vectorLayersProgressBar.Visibility = System.Windows.Visibility.Collapsed;
				return;
			});
			worker.ProgressChanged += new ProgressChangedEventHandler((sender, e) => {
				this.BusyIndicationStatus.BusyIndicatorProgressValue = e.ProgressPercentage;
				this.BusyIndicationStatus.BusyIndicatorText = Path.GetFileName(e.UserState.ToString());
				this.vectorLayersProgressBar.Value = e.ProgressPercentage;
				return;
			});
			worker.DoWork += new DoWorkEventHandler((sender, e) => {
				List<string> fileList = ((List<object>)e.Argument)[0] as List<string>;
				string growerName = ((List<object>)e.Argument)[1].ToString();
				string farmName = ((List<object>)e.Argument)[2].ToString();

				List<ILayerPreviewInfo> allLayers = new List<ILayerPreviewInfo>();
				int total = fileList.Count;
				int fileCount = 0;
				int oldPercent = 0;
				int percent = 0;
				foreach (string fi in fileList) {
					List<ILayerPreviewInfo> lpiTemp = new List<ILayerPreviewInfo>();

					if (Path.GetExtension(fi).ToLowerInvariant() == ".pctv") {
						if (displayOnlyPointLocationLayers) {
							// Layers that are not PctvLayerPreviewInfo are dropped by both point
							// and boundary filters, since only that type exposes VectorType.
							lpiTemp.AddRange(PctvLayerList.GetAllLayers(fi).Where(x => (x is PctvLayerPreviewInfo) && (((PctvLayerPreviewInfo)x).VectorType == "Point")));
						} else if (displayOnlyBoundaryLayers) {
							lpiTemp.AddRange(PctvLayerList.GetAllLayers(fi).Where(x => (x is PctvLayerPreviewInfo) && (((PctvLayerPreviewInfo)x).VectorType == "Boundary")));
						} else {
							lpiTemp.AddRange(PctvLayerList.GetAllLayers(fi));
						}
					}
					foreach (ILayerPreviewInfo lpi in lpiTemp) {
						allLayers.Add(lpi);
					}
					fileCount++;
					percent = Convert.ToInt32(100 * fileCount / total);
					if (percent > oldPercent) {
						oldPercent++;
						worker.ReportProgress(oldPercent, fi);
					}
				}
				e.Result = new ObservableCollection<ILayerPreviewInfo>(allLayers.OrderBy(l => l.LayerName));
				return;
			});
			worker.RunWorkerAsync(new List<object>() { vectorFileList, this.SelectedGrower, this.SelectedFarm });
		}

		/// <summary>
		/// Only the visible lists are touched; layers hidden by the filters keep their flags.
		/// </summary>
		private void DeselectAllLayers() {
			if (this.DataLayers != null && this.DataLayers.Count > 0) {
				foreach (ILayerPreviewInfo l in this.DataLayers) {
					l.IsSelected = false;
				}
			}
			if (this.VectorLayers != null && this.VectorLayers.Count > 0) {
				foreach (ILayerPreviewInfo l in this.VectorLayers) {
					l.IsSelected = false;
				}
			}
		}

		/// <summary>
		/// Collects distinct field and season names from all loaded layers, data layer names as
		/// data types and vector layer names as vector types, sorts each list and adds its "all"
		/// sentinel. It then clears the selections and reselects the default field, which starts
		/// the cascade that fills DataLayers and VectorLayers. Last, it applies any one-shot
		/// post-search type and layer selections.
		/// </summary>
		private void SetupFieldSeasonAndLayerTypeLists() {
			List<string> allField = new List<string>();
			List<string> allSeason = new List<string>();
			List<string> allLayerType = new List<string>();
			List<string> allVectorLayerType = new List<string>();
			bool alreadyContains_allFieldsString = false;
			bool alreadyContains_allSeasonsString = false;
			bool alreadyContains_allDataLayerTypesString = false;
			bool alreadyContains_allVectorLayerTypesString = false;
			// build list of all raster layers of all fields and seasons...
			foreach (ILayerPreviewInfo lpi in this.AllDataLayers) {
				if (lpi.FieldName == _allFieldsString) {
					alreadyContains_allFieldsString = true;
				}
				if (lpi.FieldName != _allFieldsString && !allField.Contains(lpi.FieldName)) {
					allField.Add(lpi.FieldName);
				}
				if (lpi.SeasonName == _allSeasonsString) {
					alreadyContains_allSeasonsString = true;
				}
				if (lpi.SeasonName != _allSeasonsString && !allSeason.Contains(lpi.SeasonName)) {
					allSeason.Add(lpi.SeasonName);
				}
				if (lpi.LayerName == _allDataLayerTypesString) {
					alreadyContains_allDataLayerTypesString = true;
				}
				if (lpi.LayerName != _allDataLayerTypesString && !allLayerType.Contains(lpi.LayerName)) {
					allLayerType.Add(lpi.LayerName);
				}
			}
			// build list of all vector layers of all fields and seasons...
			foreach (ILayerPreviewInfo lpi in this.AllVectorLayers) {
				if (lpi.FieldName == _allFieldsString) {
					alreadyContains_allFieldsString = true;
				}
				if (lpi.FieldName != _allFieldsString && !allField.Contains(lpi.FieldName)) {
					allField.Add(lpi.FieldName);
				}
				if (lpi.SeasonName == _allSeasonsString) {
					alreadyContains_allSeasonsString = true;
				}
				if (lpi.SeasonName != _allSeasonsString && !allSeason.Contains(lpi.SeasonName)) {
					allSeason.Add(lpi.SeasonName);
				}
				if (lpi.LayerName == _allVectorLayerTypesString) {
					alreadyContains_allVectorLayerTypesString = true;
				}
				if (lpi.LayerName != _allVectorLayerTypesString && !allVectorLayerType.Contains(lpi.LayerName)) {
					allVectorLayerType.Add(lpi.LayerName);
				}
			}

			allField.Sort();
			allSeason.Sort();
			allLayerType.Sort();
			allVectorLayerType.Sort();
			// The sentinel is added unless there is exactly one distinct name and no layer uses
			// the sentinel itself. Fields {East, West} give [All fields, East, West]; only East
			// gives [East]; no layers give [All fields]. Fields[0] below therefore always exists.
			if (allField.Count != 1 || alreadyContains_allFieldsString) {
				allField.Insert(0, this._allFieldsString);
			}
			if (allSeason.Count != 1 || alreadyContains_allSeasonsString) {
				allSeason.Insert(0, this._allSeasonsString);
			}
			if (allLayerType.Count != 1 || alreadyContains_allDataLayerTypesString) {
				allLayerType.Insert(0, this._allDataLayerTypesString);
			}
			if (allVectorLayerType.Count != 1 || alreadyContains_allVectorLayerTypesString) {
				allVectorLayerType.Insert(0, this._allVectorLayerTypesString);
			}
			this.Fields = new ObservableCollection<string>(allField);
			this.Seasons = new ObservableCollection<string>(allSeason);
			this.DataLayerTypes = new ObservableCollection<string>(allLayerType);
			this.VectorLayerTypes = new ObservableCollection<string>(allVectorLayerType);
			// Clearing first makes the later assignments real changes even when a name is
			// unchanged, so the cascade always runs. The null values themselves are ignored by the
			// field and season callbacks.
			this.SelectedField = null;
			this.SelectedSeason = null;
			this.SelectedDataLayerType = null;
			this.SelectedVectorLayerType = null;

			if (this.DefaultField != null && this.Fields.Contains(this.DefaultField)) {
				this.SelectedField = this.DefaultField;
			} else {
				this.SelectedField = this.Fields[0];
			}
			// Applied after the field cascade, so it overrides the type chosen there. Its callback
			// runs OnSelectedLayerTypeChanged, which refilters the lists.
			if (this.PostSearchSelectedDataLayerType != null) {
				this.SelectedDataLayerType = this.PostSearchSelectedDataLayerType;
				this.PostSearchSelectedDataLayerType = null;
			}
			if (this.PostSearchSelectedVectorLayerType != null) {
				this.SelectedVectorLayerType = this.PostSearchSelectedVectorLayerType;
				this.PostSearchSelectedVectorLayerType = null;
			}
			// Matches the filename case-insensitively and the exact channel. The flag is set
			// directly; the Contains test keeps the layer from being added twice whether or not a
			// DataLayer_PropertyChanged listener already added it.
			if (this.PostSearchSelectedDataFilename != null && this.PostSearchSelectedDataChannel >= 0) {
				foreach (ILayerPreviewInfo lpi in this.DataLayers) {
					if (lpi.Filename.ToLowerInvariant() == this.PostSearchSelectedDataFilename.ToLowerInvariant() && lpi.LayerIndex == this.PostSearchSelectedDataChannel) {
						lpi.IsSelected = true;
						if (!this.SelectedDataLayers.Contains(lpi)) {
							this.SelectedDataLayers.Add(lpi);
							this.RaiseSelectedLayerEvent(this.SelectedDataLayers);
						}
					}
				}
				this.PostSearchSelectedDataFilename = null;
				this.PostSearchSelectedDataChannel = -1;
			}
			if (this.PostSearchSelectedVectorFilename != null) {
				foreach (ILayerPreviewInfo lpi in this.VectorLayers) {
					if (lpi.Filename.ToLowerInvariant() == this.PostSearchSelectedVectorFilename.ToLowerInvariant()) {
						lpi.IsSelected = true;
						if (!this.SelectedVectorLayers.Contains(lpi)) {
							this.SelectedVectorLayers.Add(lpi);
							this.RaiseSelectedLayerEvent(this.SelectedVectorLayers);
						}
					}
				}
				this.PostSearchSelectedVectorFilename = null;
			}
		}

		/// <summary>
		/// Cascade order: seasons available for the field, then data and vector types for the
		/// field, each keeping its current value when still listed or falling back to entry 0. The
		/// visible lists are rebuilt after the data type is settled and again after the vector
		/// type. Entry 0 always exists because an empty list still receives its "all" sentinel.
		/// </summary>
		private void OnSelectedFieldChanged() {
			if (this._allowCascadingSelections) {
				this._allowCascadingSelections = false;
				// The user has selected a field so get a list of seasons and layer types applicable to this field.
				// If only one season exists along with the (all) season, then select the single season.
				SetupSeasonListAccordingToField();
				if (this.SelectedSeason == null || !this.Seasons.Contains(this.SelectedSeason)) {
					this.SelectedSeason = this.Seasons[0];
				}
				SetupLayerTypeListsAccordingToField();
				if (this.SelectedDataLayerType == null || !this.DataLayerTypes.Contains(this.SelectedDataLayerType)) {
					this.SelectedDataLayerType = this.DataLayerTypes[0];
				}
				ShowDataLayers();
				if (this.SelectedVectorLayerType == null || !this.VectorLayerTypes.Contains(this.SelectedVectorLayerType)) {
					this.SelectedVectorLayerType = this.VectorLayerTypes[0];
				}
				ShowVectorLayers();
				this._allowCascadingSelections = true;
			}
		}

		/// <summary>
		/// Same cascade as OnSelectedFieldChanged with the season driving it: fields and types are
		/// narrowed to the chosen season before both visible lists are rebuilt.
		/// </summary>
		private void OnSelectedSeasonChanged() {
			if (this._allowCascadingSelections) {
				this._allowCascadingSelections = false;
				// The user has selected a season so get a list of fields and layer types applicable to this selection.
				// If only one field exists along with the (all) season, then select the single season.
				SetupFieldListAccordingToSeason();
				if (this.SelectedField == null || !this.Fields.Contains(this.SelectedField)) {
					this.SelectedField = this.Fields[0];
				}
				SetupLayerTypeListsAccordingToSeason();
				if (this.SelectedDataLayerType == null || !this.DataLayerTypes.Contains(this.SelectedDataLayerType)) {
					this.SelectedDataLayerType = this.DataLayerTypes[0];
				}
				ShowDataLayers();
				if (this.SelectedVectorLayerType == null || !this.VectorLayerTypes.Contains(this.SelectedVectorLayerType)) {
					this.SelectedVectorLayerType = this.VectorLayerTypes[0];
				}
				ShowVectorLayers();
				this._allowCascadingSelections = true;
			}
		}

		/// <summary>
		/// Both the data type and the vector type callbacks end up here, but field and season
		/// narrowing uses only SelectedDataLayerType. A vector-type change mainly reruns
		/// ShowDataLayers and ShowVectorLayers with the new type.
		/// </summary>
		private void OnSelectedLayerTypeChanged() {
			if (this._allowCascadingSelections) {
				this._allowCascadingSelections = false;
				// The user has selected a layer type so get a list of fields and seasons applicable to this layer type.
				// If only one field exists along with the (all) season, then select the single season.
				SetupFieldListAccordingToLayerType();
				if (this.SelectedField == null || !this.Fields.Contains(this.SelectedField)) {
					this.SelectedField = this.Fields[0];
				}
				SetupSeasonListAccordingToLayerType();
				if (this.SelectedSeason == null || !this.Seasons.Contains(this.SelectedSeason)) {
					this.SelectedSeason = this.Seasons[0];
				}
				ShowDataLayers();
				if (this.SelectedVectorLayerType == null || !this.VectorLayerTypes.Contains(this.SelectedVectorLayerType)) {
					this.SelectedVectorLayerType = this.VectorLayerTypes[0];
				}
				ShowVectorLayers();
				this._allowCascadingSelections = true;
			}
		}

		/// <summary>
		/// Lists fields that have layers in the selected season, or every field when the season is
		/// null or "All seasons". Unlike the full rebuild, the sentinel is skipped only when
		/// exactly one field remains. For example, if a season has layers only in East, the list is
		/// [East], and East is then selected automatically.
		/// </summary>
		private void SetupFieldListAccordingToSeason() {
			List<string> allField = new List<string>();
			List<ILayerPreviewInfo> allLayers = new List<ILayerPreviewInfo>();
			if (this.AllDataLayers != null && this.AllDataLayers.Count > 0) {
				allLayers.AddRange(this.AllDataLayers);
			}
			if (this.AllVectorLayers != null && this.AllVectorLayers.Count > 0) {
				allLayers.AddRange(this.AllVectorLayers);
			}
			foreach (ILayerPreviewInfo lpi in allLayers) {
				if (lpi.FieldName != this._allFieldsString && !allField.Contains(lpi.FieldName)) {
					if (this.SelectedSeason == null || this.SelectedSeason == _allSeasonsString) {
						allField.Add(lpi.FieldName);
					} else {
						if (lpi.SeasonName == this.SelectedSeason) {
							allField.Add(lpi.FieldName);
						}
					}
				}
			}
			allField.Sort();
			if (allField.Count != 1) {
				allField.Insert(0, this._allFieldsString);
			}
			this.Fields = new ObservableCollection<string>(allField);
		}

		/// <summary>
		/// Narrows fields by comparing each layer's LayerName with the data type filter. Vector
		/// layers are included in the scan, so a vector layer with the same name also contributes
		/// its field.
		/// </summary>
		private void SetupFieldListAccordingToLayerType() {
			List<string> allField = new List<string>();
			List<ILayerPreviewInfo> allLayers = new List<ILayerPreviewInfo>();
			if (this.AllDataLayers != null && this.AllDataLayers.Count > 0) {
				allLayers.AddRange(this.AllDataLayers);
			}
			if (this.AllVectorLayers != null && this.AllVectorLayers.Count > 0) {
				allLayers.AddRange(this.AllVectorLayers);
			}
			foreach (ILayerPreviewInfo lpi in allLayers) {
				if (lpi.FieldName != this._allFieldsString && !allField.Contains(lpi.FieldName)) {
					if (this.SelectedDataLayerType == null || this.SelectedDataLayerType == _allDataLayerTypesString) {
						allField.Add(lpi.FieldName);
					} else {
						if (lpi.LayerName == this.SelectedDataLayerType) {
							allField.Add(lpi.FieldName);
						}
					}
				}
			}
			allField.Sort();
			if (allField.Count != 1) {
				allField.Insert(0, this._allFieldsString);
			}
			this.Fields = new ObservableCollection<string>(allField);
		}

		/// <summary>
		/// Lists seasons that have layers in the selected field, with the same single-entry rule
		/// for the "All seasons" sentinel.
		/// </summary>
		private void SetupSeasonListAccordingToField() {
			List<string> allSeason = new List<string>();
			List<ILayerPreviewInfo> allLayers = new List<ILayerPreviewInfo>();
			if (this.AllDataLayers != null && this.AllDataLayers.Count > 0) {
				allLayers.AddRange(this.AllDataLayers);
			}
			if (this.AllVectorLayers != null && this.AllVectorLayers.Count > 0) {
				allLayers.AddRange(this.AllVectorLayers);
			}
			foreach (ILayerPreviewInfo lpi in allLayers) {
				if (lpi.SeasonName != _allSeasonsString && !allSeason.Contains(lpi.SeasonName)) {
					if (this.SelectedField == null || this.SelectedField == _allFieldsString) {
						allSeason.Add(lpi.SeasonName);
					} else {
						if (lpi.FieldName == this.SelectedField) {
							allSeason.Add(lpi.SeasonName);
						}
					}
				}
			}
			allSeason.Sort();
			if (allSeason.Count != 1) {
				allSeason.Insert(0, _allSeasonsString);
			}
			this.Seasons = new ObservableCollection<string>(allSeason);
		}

		/// <summary>
		/// Lists seasons that have a layer whose LayerName equals the selected data type, or every
		/// season when the type is null or "All layer types".
		/// </summary>
		private void SetupSeasonListAccordingToLayerType() {
			List<string> allSeason = new List<string>();
			List<ILayerPreviewInfo> allLayers = new List<ILayerPreviewInfo>();
			if (this.AllDataLayers != null && this.AllDataLayers.Count > 0) {
				allLayers.AddRange(this.AllDataLayers);
			}
			if (this.AllVectorLayers != null && this.AllVectorLayers.Count > 0) {
				allLayers.AddRange(this.AllVectorLayers);
			}
			foreach (ILayerPreviewInfo lpi in allLayers) {
				if (lpi.SeasonName != _allSeasonsString && !allSeason.Contains(lpi.SeasonName)) {
					if (this.SelectedDataLayerType == null || this.SelectedDataLayerType == _allDataLayerTypesString) {
						allSeason.Add(lpi.SeasonName);
					} else {
						if (lpi.LayerName == this.SelectedDataLayerType) {
							allSeason.Add(lpi.SeasonName);
						}
					}
				}
			}
			allSeason.Sort();
			if (allSeason.Count != 1) {
				allSeason.Insert(0, _allSeasonsString);
			}
			this.Seasons = new ObservableCollection<string>(allSeason);
		}

		/// <summary>
		/// Builds the data and vector type lists separately from their own layer sets, narrowed to
		/// the selected field. Each list gets its own "all" sentinel unless it holds exactly one
		/// name.
		/// </summary>
		private void SetupLayerTypeListsAccordingToField() {
			List<string> allLayerType = new List<string>();
			List<string> allVectorLayerType = new List<string>();
			foreach (ILayerPreviewInfo lpi in this.AllDataLayers) {
				if (lpi.LayerName != this._allDataLayerTypesString && !allLayerType.Contains(lpi.LayerName)) {
					if (this.SelectedField == null || this.SelectedField == _allFieldsString) {
						allLayerType.Add(lpi.LayerName);
					} else {
						if (lpi.FieldName == this.SelectedField) {
							allLayerType.Add(lpi.LayerName);
						}
					}
				}
			}
			allLayerType.Sort();
			if (allLayerType.Count != 1) {
				allLayerType.Insert(0, this._allDataLayerTypesString);
			}
			this.DataLayerTypes = new ObservableCollection<string>(allLayerType);
			foreach (ILayerPreviewInfo lpi in this.AllVectorLayers) {
				if (lpi.LayerName != this._allVectorLayerTypesString && !allVectorLayerType.Contains(lpi.LayerName)) {
					if (this.SelectedField == null || this.SelectedField == _allFieldsString) {
						allVectorLayerType.Add(lpi.LayerName);
					} else {
						if (lpi.FieldName == this.SelectedField) {
							allVectorLayerType.Add(lpi.LayerName);
						}
					}
				}
			}
			allVectorLayerType.Sort();
			if (allVectorLayerType.Count != 1) {
				allVectorLayerType.Insert(0, this._allVectorLayerTypesString);
			}
			this.VectorLayerTypes = new ObservableCollection<string>(allVectorLayerType);
		}

		/// <summary>
		/// Season counterpart of SetupLayerTypeListsAccordingToField, narrowing both type lists to
		/// layers of the selected season.
		/// </summary>
		private void SetupLayerTypeListsAccordingToSeason() {
			List<string> allLayerType = new List<string>();
			List<string> allVectorLayerType = new List<string>();
			foreach (ILayerPreviewInfo lpi in this.AllDataLayers) {
				if (lpi.LayerName != this._allDataLayerTypesString && !allLayerType.Contains(lpi.LayerName)) {
					if (this.SelectedSeason == null || this.SelectedSeason == _allSeasonsString) {
						allLayerType.Add(lpi.LayerName);
					} else {
						if (this.SelectedSeason == lpi.SeasonName) {
							allLayerType.Add(lpi.LayerName);
						}
					}
				}
			}
			allLayerType.Sort();
			if (allLayerType.Count != 1) {
				allLayerType.Insert(0, this._allDataLayerTypesString);
			}
			this.DataLayerTypes = new ObservableCollection<string>(allLayerType);
			foreach (ILayerPreviewInfo lpi in this.AllVectorLayers) {
				if (lpi.LayerName != this._allVectorLayerTypesString && !allVectorLayerType.Contains(lpi.LayerName)) {
					if (this.SelectedSeason == null || this.SelectedSeason == _allSeasonsString) {
						allVectorLayerType.Add(lpi.LayerName);
					} else {
						if (this.SelectedSeason == lpi.SeasonName) {
							allVectorLayerType.Add(lpi.LayerName);
						}
					}
				}
			}
			allVectorLayerType.Sort();
			if (allVectorLayerType.Count != 1) {
				allVectorLayerType.Insert(0, this._allVectorLayerTypesString);
			}
			this.VectorLayerTypes = new ObservableCollection<string>(allVectorLayerType);
		}

		/// <summary>
		/// Clears both data and vector selections, then keeps layers that pass all three filters. A
		/// field or season passes when it equals the selection, when the selection is "all", or
		/// when the layer's own value is the sentinel; a type passes only on an exact match or "All
		/// layer types". For example, field East and season "All seasons" keep every East layer of
		/// the chosen type.
		/// </summary>
		private void ShowDataLayers() {
			this.ClearListSelections();
			ObservableCollection<ILayerPreviewInfo> tempList = new ObservableCollection<ILayerPreviewInfo>();
			foreach (ILayerPreviewInfo lpi in this.AllDataLayers) {
				if (lpi.FieldName == this.SelectedField || this.SelectedField == this._allFieldsString || lpi.FieldName == this._allFieldsString) {
					if (lpi.SeasonName == this.SelectedSeason || this.SelectedSeason == this._allSeasonsString || lpi.SeasonName == this._allSeasonsString) {
						if (lpi.LayerName == this.SelectedDataLayerType || this.SelectedDataLayerType == this._allDataLayerTypesString) {
							tempList.Add(lpi);
						}
					}
				}
			}
			this.DataLayers = tempList;
			// Scrolling to the first item resets a list left scrolled down by an earlier, longer
			// filter result.
			if (this.DataLayers.Count > 0) {
				this.listBoxDataLayers.ScrollIntoView(this.DataLayers[0]);
			}
		}

		/// <summary>
		/// Vector counterpart of ShowDataLayers, filtered by the vector type. Because each of the
		/// two routines clears both selection lists, every cascade clears selections twice.
		/// </summary>
		private void ShowVectorLayers() {
			this.ClearListSelections();
			ObservableCollection<ILayerPreviewInfo> tempList = new ObservableCollection<ILayerPreviewInfo>();
			foreach (ILayerPreviewInfo lpi in this.AllVectorLayers) {
				if (lpi.FieldName == this.SelectedField || this.SelectedField == this._allFieldsString || lpi.FieldName == this._allFieldsString) {
					if (lpi.SeasonName == this.SelectedSeason || this.SelectedSeason == this._allSeasonsString || lpi.SeasonName == this._allSeasonsString) {
						if (lpi.LayerName == this.SelectedVectorLayerType || this.SelectedVectorLayerType == this._allVectorLayerTypesString) {
							tempList.Add(lpi);
						}
					}
				}
			}
			this.VectorLayers = tempList;
			if (this.VectorLayers.Count > 0) {
				this.listBoxVectorLayers.ScrollIntoView(this.VectorLayers[0]);
			}
		}

		/// <summary>
		/// The grid text comes from RasterMorphs.GetEsriGridFromRasterStore with UTM coordinates.
		/// The try covers only the conversion and the write, so a raster that fails to load is not
		/// caught here.
		/// </summary>
		private void ExportLayerAsEsriUtmGrid(ILayerPreviewInfo layerPreviewInfo) {
			string fileName = "Exported Esri grid " + layerPreviewInfo.LayerName;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Esri grid files (*.asc)|*.asc|All files (*.*)|*.*";
			dlg.RestoreDirectory = true;
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.FileName = fileName;
			if (dlg.ShowDialog() == true) {
				fileName = dlg.FileName;
				string errorMessage;
				RasterStore rasterStore = DualReadWrite.GetRasterStore(layerPreviewInfo, out errorMessage);
				rasterStore.RasterName = layerPreviewInfo.Filename + "_" + layerPreviewInfo.LayerIndex.ToString();
				try {
					string esriGridString = RasterMorphs.GetEsriGridFromRasterStore(rasterStore, ImportCoordinateType.UTM);
					using (StreamWriter sw = new StreamWriter(fileName)) {
						sw.Write(esriGridString);
					}
					MessageBox.Show("Esri grid exported!");
				} catch (Exception ex) {
					MessageBox.Show("Looks like there was an error writing this file." + Environment.NewLine + Environment.NewLine + ex.Message);
				}
			}
		}

		/// <summary>
		/// Same as the previous export, producing grid text from
		/// RasterMorphs.GetSurferGridFromRasterStore in UTM coordinates.
		/// </summary>
		private void ExportLayerAsSurferGridUtm(ILayerPreviewInfo layerPreviewInfo) {
			string fileName = "Exported Surfer grid UTM " + layerPreviewInfo.LayerName;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Surfer grid files (*.grd)|*.grd|All files (*.*)|*.*";
			dlg.RestoreDirectory = true;
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.FileName = fileName;
			if (dlg.ShowDialog() == true) {
				fileName = dlg.FileName;
				string errorMessage;
				RasterStore rasterStore = DualReadWrite.GetRasterStore(layerPreviewInfo, out errorMessage);
				rasterStore.RasterName = layerPreviewInfo.Filename + "_" + layerPreviewInfo.LayerIndex.ToString();
				try {
					string surferGridString = RasterMorphs.GetSurferGridFromRasterStore(rasterStore, ImportCoordinateType.UTM);
					using (StreamWriter sw = new StreamWriter(fileName)) {
						sw.Write(surferGridString);
					}
					MessageBox.Show("Surfer grid exported!");
				} catch (Exception ex) {
					MessageBox.Show("Looks like there was an error writing this file." + Environment.NewLine + Environment.NewLine + ex.Message);
				}
			}
		}

		/// <summary>
		/// Same grid writer as the UTM version, but asks RasterMorphs for geographic coordinates
		/// instead.
		/// </summary>
		private void ExportLayerAsSurferGridUtmWgs84(ILayerPreviewInfo layerPreviewInfo) {
			string fileName = "Exported Surfer grid WGS 84 " + layerPreviewInfo.LayerName;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Surfer grid files (*.grd)|*.grd|All files (*.*)|*.*";
			dlg.RestoreDirectory = true;
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.FileName = fileName;
			if (dlg.ShowDialog() == true) {
				fileName = dlg.FileName;
				string errorMessage;
				RasterStore rasterStore = DualReadWrite.GetRasterStore(layerPreviewInfo, out errorMessage);
				rasterStore.RasterName = layerPreviewInfo.Filename + "_" + layerPreviewInfo.LayerIndex.ToString();
				try {
					string surferGridString = RasterMorphs.GetSurferGridFromRasterStore(rasterStore, ImportCoordinateType.Geographic);
					using (StreamWriter sw = new StreamWriter(fileName)) {
						sw.Write(surferGridString);
					}
					MessageBox.Show("Surfer grid exported!");
				} catch (Exception ex) {
					MessageBox.Show("Looks like there was an error writing this file." + Environment.NewLine + Environment.NewLine + ex.Message);
				}
			}
		}

		#region Save/Copy ///
		/// <summary>
		/// The label builds the suggested name and dialog filter, and the extension picks the
		/// encoder in SaveImage. "TXT" sends the export to SaveAsciiArt instead.
		/// </summary>
		private void ExportLayerAsTIFF(ILayerPreviewInfo layerPreviewInfo) {
			ExportLayerAsImage(layerPreviewInfo, "TIFF", ".tif");
		}
		private void ExportLayerAsPNG(ILayerPreviewInfo layerPreviewInfo) {
			ExportLayerAsImage(layerPreviewInfo, "PNG", ".png");
		}

		private void ExportLayerAsJPG(ILayerPreviewInfo layerPreviewInfo) {
			ExportLayerAsImage(layerPreviewInfo, "JPG", ".jpg");
		}

		private void ExportLayerAsBMP(ILayerPreviewInfo layerPreviewInfo) {
			ExportLayerAsImage(layerPreviewInfo, "BMP", ".bmp");
		}

		private void ExportLayerAsGIF(ILayerPreviewInfo layerPreviewInfo) {
			ExportLayerAsImage(layerPreviewInfo, "GIF", ".gif");
		}

		private void ExportLayerAsAsciiArt(ILayerPreviewInfo layerPreviewInfo) {
			ExportLayerAsImage(layerPreviewInfo, "TXT", ".txt");
		}

		/// <summary>
		/// Renders with the same thematic or continuous choice as the preview and places the bitmap
		/// on the clipboard; the beep is the only confirmation.
		/// </summary>
		private void CopyLayerToClipboard(ILayerPreviewInfo layerPreviewInfo) {
			string errorMessage;
			RasterStore rasterStore = DualReadWrite.GetRasterStore(layerPreviewInfo, out errorMessage);
			WriteableBitmap wbImage;
			if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore)) {
				wbImage = BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore);
			} else {
				wbImage = BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore);
			}
			System.Windows.Clipboard.SetImage(wbImage);
			Console.Beep();
		}

		/// <summary>
		/// The dialog filter is built from the arguments, so "PNG" and ".png" give "PNG files
		/// (*.png)|*.png". The raster is read only after the user confirms a file name.
		/// </summary>
		private void ExportLayerAsImage(ILayerPreviewInfo layerPreviewInfo, string fileType, string extension) {
			string fileName = "Exported " + fileType + " " + layerPreviewInfo.LayerName;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = fileType + " files (*" + extension + ")|*" + extension;
			dlg.RestoreDirectory = true;
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.FileName = fileName;
			if (dlg.ShowDialog() == true) {
				fileName = dlg.FileName;
				string errorMessage;
				RasterStore rasterStore = DualReadWrite.GetRasterStore(layerPreviewInfo, out errorMessage);
				if (fileType == "TXT") {
					SaveAsciiArt(rasterStore, fileName);
				} else {
					SaveImage(rasterStore, fileName);
				}
			}
		}

		/// <summary>
		/// Saves the rendered raster and, when the user picks a coordinate type, a matching world
		/// file. Cancelling the coordinate dialog leaves the type at None, so only the image is
		/// written. Latitude/longitude mode uses the KMZ PNG, which is produced in geographic
		/// bounds. UTM and None render the raster directly.
		/// </summary>
		private void SaveImage(RasterStore rasterStore, string filename, bool saveWorldFile = true) {
			try {
				CoordinateType coordinateType = CoordinateType.None;
				if (saveWorldFile) {
					var dlgUtmOrLl = new WindowUtmOrLlDialog();
					dlgUtmOrLl.Owner = UIHelper.TryFindParent<Window>(this);
					dlgUtmOrLl.ShowInTaskbar = false;
					if (dlgUtmOrLl.ShowDialog() == true) {
						coordinateType = dlgUtmOrLl.GeographicCoordinateType;
					}
				}
				var sbWorldFile = new StringBuilder();
				BitmapSource source = null;
				if (coordinateType == CoordinateType.LatLon) {
					double north = 0.0;
					double south = 0.0;
					double west = 0.0;
					double east = 0.0;
					MemoryStream pngStream = KmzRelated.GetKmzPNGFromRasterStore(rasterStore, out north, out south, out west, out east);
					pngStream.Position = 0;
					BitmapImage pngImage = new BitmapImage();
					pngImage.BeginInit();
					pngImage.StreamSource = pngStream;
					pngImage.EndInit();
					source = pngImage;
					// Pixel size in degrees is the extent divided by the pixel count, so 0.01
					// degrees across 100 pixels is 0.0001. South minus north gives a negative
					// height, which the world file lines below write as a negative y scale.
					double cellWidth = (east - west) / source.PixelWidth;
					double cellHeight = (south - north) / source.PixelHeight;
					// The six lines follow the world file layout: pixel width, two rotation terms
					// of zero, negative pixel height, then the reference x and y, offset by half a
					// pixel from the image edge.
					sbWorldFile.AppendLine(Math.Abs(cellWidth).ToString(CultureInfo.InvariantCulture)); //pixels measured left to right
					sbWorldFile.AppendLine("0");
					sbWorldFile.AppendLine("0");
					sbWorldFile.AppendLine((-1 * Math.Abs(cellHeight)).ToString(CultureInfo.InvariantCulture)); //pixels measured top to bottom
					sbWorldFile.AppendLine((west + cellWidth / 2).ToString(CultureInfo.InvariantCulture)); //Upper left edge 
					sbWorldFile.AppendLine((north - cellHeight / 2).ToString(CultureInfo.InvariantCulture)); //Upper left edge 
				} else {
					WriteableBitmap wbImage;
					if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore)) {
						wbImage = BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore);
					} else {
						wbImage = BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore);
					}
					source = wbImage;
					if (coordinateType == CoordinateType.UTM) {
						sbWorldFile.AppendLine(rasterStore.CellWidth.ToString(CultureInfo.InvariantCulture)); //pixels measured left to right
						sbWorldFile.AppendLine("0");
						sbWorldFile.AppendLine("0");
						sbWorldFile.AppendLine((-1 * rasterStore.CellHeight).ToString(CultureInfo.InvariantCulture)); //pixels measured top to bottom
						// The reference point is the centre of the top-left cell. With Envelope X
						// = 500000, Y = 4000000, Height = 300 and 10-unit cells, it is 500005 east
						// and 4000295 north.
						sbWorldFile.AppendLine((rasterStore.Envelope.X + rasterStore.CellWidth / 2).ToString(CultureInfo.InvariantCulture)); //Upper left edge 
						sbWorldFile.AppendLine((rasterStore.Envelope.Y + rasterStore.Envelope.Height - rasterStore.CellHeight / 2).ToString(CultureInfo.InvariantCulture)); //Upper left edge 
					}
				}
				// The encoder is chosen from the extension the user actually entered, not the one
				// the dialog suggested, so ".tiff" works as well as ".tif".
				using (FileStream fileStream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None)) {
					System.Windows.Media.Imaging.BitmapEncoder encoder;
					string extension = System.IO.Path.GetExtension(filename).ToLowerInvariant();
					switch (extension) {
						case ".gif":
							encoder = new System.Windows.Media.Imaging.GifBitmapEncoder();
							break;
						case ".png":
							encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
							break;
						case ".jpg":
							encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
							((System.Windows.Media.Imaging.JpegBitmapEncoder)encoder).QualityLevel = 100;
							break;
						case ".bmp":
							encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
							break;
						case ".tif":
						case ".tiff":
							encoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();
							((System.Windows.Media.Imaging.TiffBitmapEncoder)encoder).Compression = System.Windows.Media.Imaging.TiffCompressOption.None;
							break;
						default:
							MessageBox.Show("Sorry, that file type is not supported!");
							return;
					}
					// The bitmap is converted to 32-bit BGRA before encoding, so every encoder
					// receives the same pixel format whichever source was used.
					FormatConvertedBitmap newFormatedBitmapSource = new FormatConvertedBitmap();
					newFormatedBitmapSource.BeginInit();
					newFormatedBitmapSource.Source = source;
					newFormatedBitmapSource.DestinationFormat = PixelFormats.Bgra32;
					newFormatedBitmapSource.EndInit();
					encoder.Frames.Add(BitmapFrame.Create(newFormatedBitmapSource));
					encoder.Save(fileStream);
				}
				// The world file shares the image's base name with the extension customary for its
				// format. A stale copy is deleted first; if deletion fails, the method returns
				// without the "Image saved!" message.
				if (sbWorldFile.Length > 0 && coordinateType != CoordinateType.None) {
					string extension = System.IO.Path.GetExtension(filename).ToLowerInvariant();
					switch (extension) {
						case ".gif":
							filename = System.IO.Path.ChangeExtension(filename, ".gfw");
							break;
						case ".png":
							filename = System.IO.Path.ChangeExtension(filename, ".pgw");
							break;
						case ".jpg":
							filename = System.IO.Path.ChangeExtension(filename, ".jgw");
							break;
						case ".bmp":
							filename = System.IO.Path.ChangeExtension(filename, ".bpw");
							break;
						case ".tif":
						case ".tiff":
							filename = System.IO.Path.ChangeExtension(filename, ".tfw");
							break;
						default:
							MessageBox.Show("Sorry, that file type is not supported!");
							return;
					}
					if (File.Exists(filename)) {
						try {
							File.Delete(filename);
						} catch (Exception ex) {
							MessageBox.Show("Error: The file " + filename + " already exists and could not be deleted!" + Environment.NewLine + Environment.NewLine + "This may mean that this image will have an incorrect world file associated with it. You should attempt to delete this file manually and then re-export the image." + Environment.NewLine + Environment.NewLine + ex.Message);
							return;
						}
					}
					try {
						File.WriteAllText(filename, sbWorldFile.ToString());
					} catch (Exception ex) {
						MessageBox.Show("There was an error writing the world file." + Environment.NewLine + ex.Message);
					}
				}
				MessageBox.Show("Image saved!");
			} catch (Exception ex) {
				MessageBox.Show("Looks like there was an error writing this file." + Environment.NewLine + Environment.NewLine + ex.Message);
			}
		}

		/// <summary>
		/// Renders the raster the same way as the image export and then turns the bitmap into text
		/// with BitmapHelpers.ConvertBitmapToAsciiArt before writing it over any existing file.
		/// </summary>
		private void SaveAsciiArt(RasterStore rasterStore, string filename) {
			try {
				WriteableBitmap wbImage;
				if (ColorTablesLib.DiscreteColorTablesAreValid(rasterStore)) {
					wbImage = BitmapHelpers.CreateBitmapUsingThematicColors(rasterStore);
				} else {
					wbImage = BitmapHelpers.CreateBitmapUsingContinuousColors(rasterStore);
				}
				BitmapSource source = wbImage;
				string asciiArt = BitmapHelpers.ConvertBitmapToAsciiArt((BitmapSource)source);
				if (File.Exists(filename)) {
					try {
						File.Delete(filename);
					} catch (Exception ex) {
						MessageBox.Show("Error: The file " + filename + " already exists and could not be deleted!" + Environment.NewLine + Environment.NewLine + ex.Message);
						return;
					}
				}
				try {
					File.WriteAllText(filename, asciiArt);
				} catch (Exception ex) {
					MessageBox.Show("There was an error writing the ascii file." + Environment.NewLine + ex.Message);
				}
				MessageBox.Show("Your ASCII art has been saved. You are a special person.");
			} catch (Exception ex) {
				MessageBox.Show("Looks like there was an error writing this file." + Environment.NewLine + Environment.NewLine + ex.Message);
			}
		}

		/// <summary>
		/// Standalone world file writer that works from the raster's UTM envelope rather than a
		/// rendered image. Type None writes nothing. In geographic mode a UTMZone of -1 stops with
		/// a message, because the lat/lon conversion needs the zone.
		/// </summary>
		private void SaveImageWorldfile(RasterStore rasterStore, string filename, CoordinateType coordinateType) {
			if (coordinateType == CoordinateType.None) {
				return;
			}
			string extension = System.IO.Path.GetExtension(filename).ToLowerInvariant();
			switch (extension) {
				case ".gif":
					filename = System.IO.Path.ChangeExtension(filename, ".gfw");
					break;
				case ".png":
					filename = System.IO.Path.ChangeExtension(filename, ".pgw");
					break;
				case ".jpg":
					filename = System.IO.Path.ChangeExtension(filename, ".jgw");
					break;
				case ".bmp":
					filename = System.IO.Path.ChangeExtension(filename, ".bpw");
					break;
				case ".tif":
				case ".tiff":
					filename = System.IO.Path.ChangeExtension(filename, ".tfw");
					break;
				default:
					MessageBox.Show("Sorry, that file type is not supported!");
					return;
			}

			if (File.Exists(filename)) {
				try {
					File.Delete(filename);
				} catch (Exception ex) {
					MessageBox.Show("Error: The file " + filename + " already exists and could not be deleted!" + Environment.NewLine + Environment.NewLine + "This may mean that this image will have an incorrect world file associated with it. You should attempt to delete this file manually and then re-export the image." + Environment.NewLine + Environment.NewLine + ex.Message);
					return;
				}
			}
			StringBuilder sb = new StringBuilder();
			Size cellsize = new Size(rasterStore.CellWidth, rasterStore.CellHeight);
			Rect envelope = rasterStore.Envelope;
			if (coordinateType == CoordinateType.UTM) {
				sb.AppendLine((cellsize.Width).ToString(CultureInfo.InvariantCulture)); //pixels measured left to right
				sb.AppendLine("0");
				sb.AppendLine("0");
				sb.AppendLine((-1 * cellsize.Height).ToString(CultureInfo.InvariantCulture)); //pixels measured top to bottom
				sb.AppendLine((envelope.X + cellsize.Width / 2).ToString(CultureInfo.InvariantCulture)); //Upper left edge 
				sb.AppendLine((envelope.Y + envelope.Height - cellsize.Width / 2).ToString(CultureInfo.InvariantCulture)); //Upper left edge 
			} else { // assume coordinateType == CoordinateType.latLon 
				if (rasterStore.UTMZone == -1) {
					MessageBox.Show("It seems that the bozo who programmed this function neglected to supply a UTM Zone. This is not good as it means you cannot export in geographic coords :-( ");
					return;
				}
				CoordinateConversion cc = new CoordinateConversion();
				double lat, lat2, lon, lon2, centerLat, centerLon;
				lat = lat2 = lon = lon2 = centerLat = centerLon = 0.0;
				double ul_x = envelope.X;
				double ul_y = envelope.Y + envelope.Height;
				double center_x = envelope.X + envelope.Width / 2;
				double center_y = envelope.Y + envelope.Height / 2;
				// A point one cell east and north of the centre is converted alongside the centre.
				// The longitude difference between the two becomes the x pixel size and the
				// latitude difference the y pixel size, both in degrees.
				double center2_x = center_x + cellsize.Width;
				double center2_y = center_y + cellsize.Height;
				string zone = (rasterStore.UTMZone.ToString() + rasterStore.UTMNS);
				cc.iUTM2LatLon(center_y, center_x, zone, ref centerLat, ref centerLon);
				cc.iUTM2LatLon(center2_y, center2_x, zone, ref lat2, ref lon2);
				// The envelope's upper-left corner, converted to latitude and longitude, anchors
				// the reference point written below, shifted half a cell into the image.
				cc.iUTM2LatLon(ul_y, ul_x, zone, ref lat, ref lon);
				double cell_x = Math.Abs(lat2 - centerLat);
				double cell_y = Math.Abs(lon2 - centerLon);
				sb.AppendLine(cell_y.ToString(CultureInfo.InvariantCulture));
				sb.AppendLine("0");
				sb.AppendLine("0");
				sb.AppendLine((-1 * cell_x).ToString(CultureInfo.InvariantCulture));
				sb.AppendLine((lon + cell_y / 2).ToString(CultureInfo.InvariantCulture)); //Upper left edge 
				sb.AppendLine((lat - cell_x / 2).ToString(CultureInfo.InvariantCulture)); //Upper left edge 
			}
			try {
				File.WriteAllText(filename, sb.ToString());
			} catch (Exception ex) {
				MessageBox.Show("There was an error writing the world file." + Environment.NewLine + ex.Message);
			}
		}
		#endregion
		#endregion
	}
}
