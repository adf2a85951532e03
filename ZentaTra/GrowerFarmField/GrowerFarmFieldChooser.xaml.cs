/*
 * Lets the user pick a grower, farm and field from a folder tree. Subfolders of the root folder
 * are growers, except names starting with DDS_; their subfolders are farms; and each farm's IMAGE
 * folder holds the .DDS_MIF files whose layers supply the field names. Setting RootFolder starts a
 * chain in which each property-change callback fills the next list and picks a selection, ending
 * when SelectedField changes and FieldSelectedEvent is raised. Layer scanning runs on a background
 * worker while a mask grid with a progress bar is shown. The static defaults are shared by every
 * instance, and each one is consumed the first time it matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MapLib;
using System.ComponentModel;

namespace ZentaTra.GrowerFarmField
{
	/// <summary>
	/// Interaction logic for ctrlGrowerFarmFieldChooser.xaml
	/// </summary>
	public partial class ctrlGrowerFarmFieldChooser : UserControl
	{
		//Static Variables
		static string _defaultRootFolder = string.Empty;
		/// <summary>
		/// Static, so every chooser reads and clears the same default; once it has been selected
		/// from a list it is reset to empty.
		/// </summary>
		static string _defaultGrower = string.Empty;
		static string _defaultFarm = string.Empty;
		static string _defaultField = string.Empty;


		#region Events
		public delegate void FieldSelectedHandler(object sender, EventArgs e);
		public event FieldSelectedHandler FieldSelectedEvent;
		#endregion
		#region Constructor
		public ctrlGrowerFarmFieldChooser()
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(ctrlGrowerFarmFieldChooser_Loaded);
		}

		void ctrlGrowerFarmFieldChooser_Loaded(object sender, RoutedEventArgs e)
		{
			// Makes the control its own binding source, so bindings without an explicit source
			// resolve against its lists and selections.
			this.DataContext = this;
		}
		#endregion
		#region Public Properties
		public string DefaultRootFolder
		{
			get { return _defaultRootFolder; }
			set { _defaultRootFolder = value; }
		}
		public string DefaultGrower
		{
			get { return _defaultGrower; }
			set { _defaultGrower = value; }
		}
		public string DefaultFarm
		{
			get { return _defaultFarm; }
			set { _defaultFarm = value; }
		}
		public string DefaultField
		{
			get { return _defaultField; }
			set { _defaultField = value; }
		}
		public bool ShowVertical
		{
			get { return (bool)GetValue(ShowVerticalProperty); }
			set { SetValue(ShowVerticalProperty, value); }
		} public static readonly DependencyProperty ShowVerticalProperty = DependencyProperty.Register("ShowVertical", typeof(bool), typeof(ctrlGrowerFarmFieldChooser), new UIPropertyMetadata(false));

		public List<ILayerPreviewInfo> AllLayers { get; set; }
		#endregion
		#region Private Methods
		/// <summary>
		/// Public function which will only commit to being the root folder if it exists, else will keep the same...
		/// </summary>
		/// <param name="rootFolder">Input path of new root folder</param>
		public void SetRootFolder(string rootFolder)
		{
			// A path that does not exist is ignored, and the current root and its lists stay as
			// they are.
			if (Directory.Exists(rootFolder))
			{
				this.RootFolder = rootFolder;
			}
		}
		public string RootFolder
		{
			get { return (string)GetValue(RootFolderProperty); }
			set { SetValue(RootFolderProperty, value); }
		}
		public static readonly DependencyProperty RootFolderProperty = DependencyProperty.Register("RootFolder", typeof(string), typeof(ctrlGrowerFarmFieldChooser), new PropertyMetadata("", RootFolder_PropertyChanged));

		/// <summary>
		/// Dependency property callbacks fire only when the value actually changes, so assigning
		/// the same root again does not rescan the growers.
		/// </summary>
		static void RootFolder_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{
			((ctrlGrowerFarmFieldChooser)dobj).FindAllGrowers(e.NewValue.ToString());
		}
		public List<string> Growers
		{
			get { return (List<string>)GetValue(GrowersProperty); }
			set { SetValue(GrowersProperty, value); }
		}
		public static readonly DependencyProperty GrowersProperty = DependencyProperty.Register("Growers", typeof(List<string>), typeof(ctrlGrowerFarmFieldChooser), new UIPropertyMetadata(new List<string>()));


		public string SelectedGrower
		{
			get { return (string)GetValue(SelectedGrowerProperty); }
			set { SetValue(SelectedGrowerProperty, value); }
		}
		public static readonly DependencyProperty SelectedGrowerProperty = DependencyProperty.Register("SelectedGrower", typeof(string), typeof(ctrlGrowerFarmFieldChooser), new PropertyMetadata("", SelectedGrower_PropertyChanged));

		/// <summary>
		/// A null selection is ignored, so the farm list keeps its previous contents.
		/// </summary>
		static void SelectedGrower_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
			{
				((ctrlGrowerFarmFieldChooser)dobj).FindAllFarms(e.NewValue.ToString());
			}
		}

		public List<string> Farms
		{
			get { return (List<string>)GetValue(FarmsProperty); }
			set { SetValue(FarmsProperty, value); }
		}
		public static readonly DependencyProperty FarmsProperty = DependencyProperty.Register("Farms", typeof(List<string>), typeof(ctrlGrowerFarmFieldChooser), new UIPropertyMetadata(new List<string>()));

		public string SelectedFarm
		{
			get { return (string)GetValue(SelectedFarmProperty); }
			set { SetValue(SelectedFarmProperty, value); }
		}
		public static readonly DependencyProperty SelectedFarmProperty = DependencyProperty.Register("SelectedFarm", typeof(string), typeof(ctrlGrowerFarmFieldChooser), new PropertyMetadata("", SelectedFarm_PropertyChanged));

		static void SelectedFarm_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{ 
			if (e.NewValue != null)
			{
				((ctrlGrowerFarmFieldChooser)dobj).SetupFarm(e.NewValue.ToString());
			}
		}

		public List<string> Fields
		{
			get { return (List<string>)GetValue(FieldsProperty); }
			set { SetValue(FieldsProperty, value); }
		}
		public static readonly DependencyProperty FieldsProperty = DependencyProperty.Register("Fields", typeof(List<string>), typeof(ctrlGrowerFarmFieldChooser), new UIPropertyMetadata(new List<string>()));

		public string SelectedField
		{
			get { return (string)GetValue(SelectedFieldProperty); }
			set { SetValue(SelectedFieldProperty, value); }
		}
		public static readonly DependencyProperty SelectedFieldProperty = DependencyProperty.Register("SelectedField", typeof(string), typeof(ctrlGrowerFarmFieldChooser), new PropertyMetadata("", SelectedField_PropertyChanged));

		static void SelectedField_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
		{
			// Raised with the control as sender only when a handler is subscribed; a null
			// selection raises nothing.
			if (e.NewValue != null && ((ctrlGrowerFarmFieldChooser)dobj).FieldSelectedEvent != null)
			{
				((ctrlGrowerFarmFieldChooser)dobj).FieldSelectedEvent(dobj, new EventArgs());
			}
		}

		void FindAllGrowers(string path)
		{
			List<string> temp = new List<string>(System.IO.Directory.GetDirectories(path));
			List<string> relTemp = new List<string>();
			foreach (string s in temp)
			{
				// Folders whose names begin with DDS_, in any letter case, are skipped. For
				// example, a root holding Smith and dds_cache gives Growers = [Smith].
				if (!Path.GetFileName(s).StartsWith("DDS_", StringComparison.InvariantCultureIgnoreCase))
				{
					relTemp.Add(Path.GetFileName(s));
				}
			}
			Growers = relTemp;
			// A selection that is still listed is kept and fires no callback. Otherwise the
			// one-shot default or the first grower is assigned, which triggers FindAllFarms.
			if (Growers.Count > 0 && !Growers.Contains(SelectedGrower))
			{
				if (DefaultGrower.Length > 0 && Growers.Contains(DefaultGrower))
				{
					SelectedGrower = DefaultGrower;
					// Clearing the default here means it applies only once, across all instances.
					DefaultGrower = string.Empty;
				}
				else
				{
					SelectedGrower = Growers[0];
				}
			}
		}

		void FindAllFarms(string grower)
		{
			string growerPath = Path.Combine(RootFolder, grower);
			if (Directory.Exists(growerPath))
			{
				List<string> temp = new List<string>(Directory.GetDirectories(growerPath));
				List<string> relTemp = new List<string>();
				foreach (string s in temp)
				{
					relTemp.Add(Path.GetFileName(s));
				}
				Farms = relTemp;
				if (Farms.Count > 0 && !Farms.Contains(SelectedFarm))
				{
					if (DefaultFarm.Length > 0 && Farms.Contains(DefaultFarm))
					{
						SelectedFarm = DefaultFarm;
						DefaultFarm = string.Empty;
					}
					else
					{
						SelectedFarm = Farms[0];
					}
				}
				else if (Farms.Contains(SelectedFarm))
				{
					// The explicit call is needed because an unchanged SelectedFarm fires no
					// callback, yet this grower's farm still has to be rescanned for layers.
					SetupFarm(SelectedFarm);
				}
			}
			else
			{
				// When the grower folder is missing, Farms and SelectedFarm keep their previous
				// values.
				MessageBox.Show("There does not currently appear to be a data folder available for grower '" + grower + "' at the location '" + RootFolder + "'");
			}
		}



		void SetupFarm(string farm)
		{
			// Returns without scanning while no farm is selected; the path built below is
			// RootFolder, SelectedGrower, farm, IMAGE.
			if (SelectedFarm.Length == 0) return;
			string mifLocation = Path.Combine(RootFolder, SelectedGrower);
			mifLocation = Path.Combine(mifLocation, farm);
			mifLocation = Path.Combine(mifLocation, "IMAGE");
			List<string> allMifFiles = new List<string>();
			// A missing IMAGE folder still leads to a scan of an empty list, which leaves Fields
			// holding only the all-fields entry.
			if(Directory.Exists(mifLocation))
				allMifFiles = new List<string>(Directory.GetFiles(mifLocation, "*.DDS_MIF"));
			FindAllLayers(allMifFiles);
		}
		void FindAllFields(List<ILayerPreviewInfo> allLayers)
		{
			List<string> names = new List<string>();
			// Reads the AllLayers property rather than the parameter; the only caller passes that
			// same list.
			foreach (ILayerPreviewInfo f in AllLayers)
			{
				if(!names.Contains(f.FieldName))
					names.Add(f.FieldName);
			}
			names.Sort();
			// For example, layers named B, A, B give [All fields, A, B]. Because this entry is
			// always present, Fields is never empty, and the fallback selection is All fields.
			names.Insert(0, _allFieldsString);
			Fields = names;
			if (Fields.Count > 0 && !Fields.Contains(SelectedField))
			{
				if (DefaultField.Length > 0 && Fields.Contains(DefaultField))
				{
					SelectedField = DefaultField;
					DefaultField = string.Empty;
				}
				else
				{
					SelectedField = Fields[0];
				}
			}
		}

		string _allFieldsString = "All fields";

		void FindAllLayers(List<string> mifFileList)
		{
			// Reset at once, so the previous farm's layers are not visible while the new scan
			// runs.
			AllLayers = new List<ILayerPreviewInfo>();
			var worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			MaskGrid.Visibility = Visibility.Visible;
			worker.RunWorkerCompleted += ((sender, e) =>
			{
				// A failed scan yields an empty layer list instead of an exception, and the mask
				// is hidden in either case.
				AllLayers = e.Error == null ? (List<ILayerPreviewInfo>)e.Result : new List<ILayerPreviewInfo>();
				FindAllFields(this.AllLayers);
				MaskGrid.Visibility = Visibility.Hidden;
			});
			worker.ProgressChanged += ((sender, e) =>
			{
				pbProgress.Value = e.ProgressPercentage;
				textBlockProgressUpper.Text = "Scanning...";
				textBlockProgressLower.Text = Path.GetFileName(e.UserState.ToString());
			});
			worker.DoWork += ((sender, e) =>
			{
				// The grower and farm arrive as arguments because the worker thread cannot read
				// the control's dependency properties.
				List<object> param = (List<object>)e.Argument;
				List<string> mifs = (List<string>)param[0];
				string growerName = param[1].ToString();
				string farmName = param[2].ToString();
                List<ILayerPreviewInfo> layers = new List<ILayerPreviewInfo>();
				int total = mifs.Count;
                int temp = 0;
				foreach(string s in mifs)
				{
					List<ILayerPreviewInfo> infos = LayerList.GetAllMifLayersFast(s);
					foreach (ILayerPreviewInfo info in infos)
					{
						info.GrowerName = growerName;
						info.FarmName = farmName;
					}
                    layers.AddRange(infos);
					temp++;
					// Uses integer math: with 3 files the reports are 33, 66, then 100. With no
					// files the loop never runs, so the zero total is never divided by.
					worker.ReportProgress(Convert.ToInt32(100 * temp/total), s);
				}
				e.Result = layers;
			});
			// The argument order must match the indexes read in DoWork: file list, grower, farm.
			worker.RunWorkerAsync(new List<object>() { mifFileList, SelectedGrower, SelectedFarm });
		}
		#endregion
	}
}
