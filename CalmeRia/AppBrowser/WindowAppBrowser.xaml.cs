/*
 * Lists the add-on modules offered by a remote catalogue, shows how each one compares with what is
 * installed locally, and drives their downloads. When the window loads it warns
 * non-administrators, checks that the network and the catalogue host are reachable, and then
 * fetches the catalogue asynchronously. The completion handler deserializes the XML, and
 * CheckLocalStatusOfFoundModules marks each entry's availability, currency and licence and splits
 * the entries into five group lists published through CurrentOnlineModules. Each row's
 * ctrlDownloader reports starts and completions back here, which recounts active downloads and
 * reveals the restart button. Closing or restarting asks for confirmation while any download is
 * still verifying, running or paused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Serialization;


using System.Net.NetworkInformation;
using CommonLib.HelperCode;
using ClientServerLib;
using SolneNex;
using System.Diagnostics;
using CalmeRia.Controls;

namespace CalmeRia.AppBrowser
{
	/// <summary>
	/// Interaction logic for WindowAppBrowser.xaml
	/// </summary>
	public partial class WindowAppBrowser : System.Windows.Window, INotifyPropertyChanged
	{
		public WindowAppBrowser()
		{
			this.InitializeComponent();
			this.Loaded += WindowAppBrowser_Loaded;
			this.Closing += WindowAppBrowser_Closing;

			// Settings is filled here, but the bindings only see it once WindowAppBrowser_Loaded
			// makes the window its own DataContext.
			this.Settings = GlobalProperties.Instance;
		}

		private void WindowAppBrowser_Loaded (object sender, RoutedEventArgs e)
		{
			// The window is its own DataContext, so XAML bindings resolve directly against
			// Settings, CurrentOnlineModules, AllDownloadsComplete and DownloadsInProgressCount.
			this.DataContext = this;
			// The administrator check runs only on Windows major version 6 or higher; on earlier
			// versions it is skipped entirely.
			if (System.Environment.OSVersion.Version.Major >= 6)
			{
				if (AdminHelpers.IsUserInAdminGroup () == false)
				{
					if (MessageBox.Show ("You do not appear to be an administrator on this machine." +
						Environment.NewLine + 
						"This complicates things when it comes to installing downloaded modules." + 
						Environment.NewLine + 
						"Although you can download modules you may not have sufficient authority to actually install them." + 
						Environment.NewLine +
						"If you are happy that you know what you are doing then press \'OK\'." + 
						Environment.NewLine + 
						"Otherwise you might be better off clicking on \'Cancel\' and contacting a system administrator...", "Decisions, decisions...", 
						MessageBoxButton.OKCancel, 
						MessageBoxImage.Warning) == MessageBoxResult.Cancel)
					{
						// Returning after Close stops the network check and the catalogue download
						// from running for a window the user chose to dismiss.
						this.Close ();
						return;
					}
				}
			}
			// Both checks must pass: a network adapter must be up, and the catalogue host name
			// must resolve through DNS. The second check is only attempted when the first
			// succeeds.
			if (!NetworkInterface.GetIsNetworkAvailable () || !this.CanReachBralaZa ())
			{
				this.Title = "No internet connection? Feed some more coins into the meter and try again!";
				MessageBox.Show ("This module requires a functioning internet connection, and access to BralaZa web sites. It would appear that you are not meeting one of these requirements. Close this window, check your internet connection, and try again...");
			}
			else
			{
				// The catalogue is fetched only on this path, so the module tabs stay as the XAML
				// left them until CheckLocalStatusOfFoundModules makes them visible.
				DownloadModuleList ();
			}
		}

		private void WindowAppBrowser_Closing (object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		// ctrlDownloader is a type of this assembly, so its (non-routed) events can't be hooked up in the DataTemplate's XAML
		private void ModuleRow_Loaded (object sender, RoutedEventArgs e)
		{
			// Removing each handler before adding it keeps exactly one subscription per
			// downloader, even when a row's Loaded event fires more than once, for example when a
			// row is reloaded after a tab switch.
			foreach (ctrlDownloader downloaderPanel in ((Grid)sender).FindVisualChildren<ctrlDownloader>())
			{
				downloaderPanel.OnDownloadCompleteEvent -= this.downloaderPanel_OnDownloadComplete;
				downloaderPanel.OnDownloadCompleteEvent += this.downloaderPanel_OnDownloadComplete;
				downloaderPanel.OnDownloadStarted -= this.downloaderPanel_OnDownloadStarted;
				downloaderPanel.OnDownloadStarted += this.downloaderPanel_OnDownloadStarted;
			}
		}

		private void downloaderPanel_OnDownloadComplete (object sender, System.EventArgs e)
		{
			// The count is recomputed by scanning every downloader rather than incremented, so it
			// stays right even if start and complete events arrive out of step.
			this.DownloadsInProgressCount = CountDownloadsInProgress ();
			// The restart button appears after any download starts or finishes, and nothing in
			// this window hides it again.
			this.buttonRestart.Visibility = System.Windows.Visibility.Visible;
		}

		private void downloaderPanel_OnDownloadStarted (object sender, System.EventArgs e)
		{
			this.DownloadsInProgressCount = CountDownloadsInProgress ();
			this.buttonRestart.Visibility = System.Windows.Visibility.Visible;
		}

		private void buttonDownloadAll_Click (object sender, System.Windows.RoutedEventArgs e)
		{
			this.DownloadAll ();
		}

		void clientModules_DownloadProgressChanged (object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			// Progress percentages only go to the console. The UI shows no progress for the
			// catalogue fetch.
			System.Console.WriteLine (e.ProgressPercentage.ToString ());
		}

		void clientModules_DownloadStringCompleted (object sender, System.Net.DownloadStringCompletedEventArgs e)
		{
            // WebClient raises this on the thread that started DownloadStringAsync, here the UI
            // thread, so the message boxes and property updates below can touch the window
            // directly.
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show ("Error downloading module list!" + 
					System.Environment.NewLine + e.Error.Message);
            }
            else
            {
                try
                {
                    // Setting XmlResolver to null stops the reader from fetching external
                    // resources that the catalogue XML might reference. Malformed XML throws, and
                    // the catch below reports it.
                    ModuleDescriptions mdArray = new XmlSerializer (typeof(ModuleDescriptions)).Deserialize (new XmlTextReader (new StringReader (e.Result)) { XmlResolver = null }) as ModuleDescriptions;
					List<ModuleDescription> mdList = new List<ModuleDescription> ();
					if (mdArray != null)
                    {
						foreach (ModuleDescription md in mdArray.Modules)
                        {
                            mdList.Add (md);
                        }
                        // This runs inside the try block, so exceptions from version parsing or
                        // file lookups in CheckLocalStatusOfFoundModules also end in the "problem
                        // reading the module list" message.
                        CheckLocalStatusOfFoundModules (mdList);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show ("There was a problem reading the module list!" + 
						System.Environment.NewLine + ex.Message);
                }
            }
        }

        void ListBoxStackPanel_MouseDown (object sender, MouseButtonEventArgs e)
        {

        }

        private void Image_Loaded (object sender, RoutedEventArgs e)
        {
        }

        private void labelChangeLog_MouseDown (object sender, MouseButtonEventArgs e)
        {
            Label label = sender as Label;
			// Each change-log label carries its module's archive name in Tag. It is appended
			// unencoded to the query string.
			string archiveName = label.Tag.ToString ();
			Window bw = new CommonWindows.WindowSinglePageBrowser (new Uri (ModuleServer + "modulechangelog.aspx?v=016&archivename=" + archiveName), 
				"Change Log") {WindowStartupLocation = WindowStartupLocation.CenterOwner, WindowStyle  = WindowStyle.ToolWindow};
            // ShowDialog blocks this window until the change-log browser is closed.
            bw.ShowDialog ();
        }

        private void labelInfo_MouseDown (object sender, MouseButtonEventArgs e)
        {
            Label label = sender as Label;
			string archiveName = label.Tag.ToString ();
			// Same pattern as the change-log label, but it points at the module information page
			// instead.
			Window bw = new CommonWindows.WindowSinglePageBrowser (new Uri (ModuleServer + "moduleinfo.aspx?archivename=" + archiveName + "&v=016"), 
				"Module Info") {
				WindowStartupLocation = WindowStartupLocation.CenterOwner, 
				WindowStyle = WindowStyle.ToolWindow};
            bw.ShowDialog ();
        }

        private void buttonDownload_Click (object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
			string archiveName = button.Tag.ToString ();
        }

        private void buttonClose_Click (object sender, RoutedEventArgs e)
        {
            // AllDownloadsFinished treats verifying, in-progress and paused downloads as
            // unfinished, so only those trigger the confirmation below.
            if (this.AllDownloadsFinished ())
            {
                this.Close ();
            }
            else
            {
                if (MessageBoxResult.Yes == MessageBox.Show ("You have download items that have not yet completed. Are you sure you want to close?",
                    "Warning",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning))
                {
                    this.Close ();
                }
            }
        }

        #region Dependency Properties

        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings",
            typeof(GlobalProperties),
            typeof(WindowAppBrowser),
            new UIPropertyMetadata(null));

        public GlobalProperties Settings
        {
            get { return (GlobalProperties)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        #endregion

        #region Custom Properties

        /// <summary>
        /// The module catalogue's address: the appSettings value "ModuleServer", by default the vendor's.
        /// </summary>
        public static string ModuleServer
        {
            // When the appSettings key is absent, the built-in default is used. The page names
            // appended elsewhere assume the value ends with a slash.
            get { return System.Configuration.ConfigurationManager.AppSettings["ModuleServer"] ?? "http://data.vendor.example/"; }
        }

		public string BootStrapProgramPath
		{
			get 
			{
				// This walks two folders up from the executing assembly's folder. For example, an
				// assembly in C:\App\Program\1.2 gives C:\App\Program, then C:\App.
				return Directory.GetParent(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName).FullName;

			}
		}

		public string ProgramPath
		{
			get
			{
				// Every immediate subfolder of <root>\Program is checked, and only those
				// containing the main program executable are kept as candidates.
				string modulesPath = System.IO.Path.Combine(BootStrapProgramPath,"Program");
				List<String> foundProgramDirs = new List<string>(Directory.GetDirectories(modulesPath));
				List<String> versionProgramDirs = new List<string>();
				if (foundProgramDirs.Count > 0)
				{
					foreach (string path in foundProgramDirs)
					{
						string [] mainProgramFiles = Directory.GetFiles(path, "BralaZa Gateway.exe");
						if (mainProgramFiles.Length >= 1)
						{
							versionProgramDirs.Add(path);
						}
					}
				}
				if (versionProgramDirs.Count > 0)
				{
					// The candidates are sorted as strings and the last one is returned. For
					// example, with Program\1.2 and Program\1.3 both holding the executable,
					// Program\1.3 wins.
					versionProgramDirs.Sort();
				}
				return versionProgramDirs[versionProgramDirs.Count - 1];
            }
        }


        public string MainProgramExe
        {
            get
            {
				return System.IO.Path.Combine(this.ProgramPath, "BralaZa Gateway.exe");
            }
        }

        private string _clientModulesPath = string.Empty;
        public string ClientModulesPath
        {
            get {
                // An empty string means "not set". The default <root>\Modules is computed on first
                // read, and assigning an empty string restores that default on the next read.
                if (_clientModulesPath.Length == 0)
                {
					_clientModulesPath = System.IO.Path.Combine(BootStrapProgramPath,"Modules");
                }
                return _clientModulesPath;
            }
            set 
            {
                _clientModulesPath = value;
            }
        }

        private string _updatesSavePath = string.Empty;
        public string UpdatesSavePath
        {
            get
            {
                if (_updatesSavePath.Length == 0)
                {
                    // The folder under the machine-wide application data directory is created on
                    // first access. Later reads return the cached path without checking that the
                    // folder still exists.
                    _updatesSavePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "BralaZa\\VA Gateway\\Updates");
                    if (!System.IO.Directory.Exists(_updatesSavePath))
                    {
                        System.IO.Directory.CreateDirectory(_updatesSavePath);
                    }
                }
                return _updatesSavePath;
            }
        }

        private int _downloadsInProgressCount = 0;
        public int DownloadsInProgressCount
        {
            get { return this._downloadsInProgressCount; }
            set 
            { 
                this._downloadsInProgressCount = value;
                // AllDownloadsComplete is derived from the count rather than tracked separately.
                // For example, a count of 2 makes it false and a count of 0 makes it true.
                this.AllDownloadsComplete = (_downloadsInProgressCount == 0);
                // Only this plain CLR property needs a manual notification. The dependency
                // properties in this class notify bindings by themselves.
                this.OnPropertyChanged("DownloadsInProgressCount");
            }
        }

        public static readonly DependencyProperty AllDownloadsCompleteProperty =
            DependencyProperty.Register("AllDownloadsComplete",
            typeof(bool),
            typeof(WindowAppBrowser),
            new UIPropertyMetadata(false));
        public bool AllDownloadsComplete
        {
            get { return (bool)GetValue(AllDownloadsCompleteProperty); }
            set { SetValue(AllDownloadsCompleteProperty, value); }
        }

        
        public static readonly DependencyProperty CurrentOnlineModulesProperty =
            DependencyProperty.Register("CurrentOnlineModules",
            typeof(OnlineModules),
            typeof(WindowAppBrowser),
            new UIPropertyMetadata(null));

        public OnlineModules CurrentOnlineModules
        {
            get { return (OnlineModules)GetValue(CurrentOnlineModulesProperty); }
            // A whole new OnlineModules object is assigned after each catalogue load, so bindings
            // pick up all five lists at once.
            set { this.SetValue(CurrentOnlineModulesProperty, value); }
        }

        #endregion

        #region Routines

        private bool CanReachBralaZa ()
		{
			try
			{
				// Only DNS resolution of the configured host is tested; no HTTP request is made.
				// Any exception, including a malformed ModuleServer value in Uri, counts as
				// unreachable.
				System.Net.Dns.GetHostEntry (new Uri (ModuleServer).Host);
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
        }

        private void DownloadModuleList()
        {
            System.Net.WebClient clientModules = new System.Net.WebClient();
            System.Net.IWebProxy wp = System.Net.WebRequest.GetSystemWebProxy();
            // The system proxy is given the logged-on user's default credentials, so
            // authenticating proxies can pass the request through.
            wp.Credentials = System.Net.CredentialCache.DefaultCredentials;
            if (wp != null)
            {
                clientModules.Proxy = wp;
            }
            clientModules.Headers.Add("user-agent", "VA Gateway App Browser");
            clientModules.DownloadStringCompleted += new DownloadStringCompletedEventHandler(clientModules_DownloadStringCompleted);
            clientModules.DownloadProgressChanged += new DownloadProgressChangedEventHandler(clientModules_DownloadProgressChanged);
            // The request returns immediately. The result arrives later in
            // clientModules_DownloadStringCompleted, and the v parameter is sent as a fixed value.
            clientModules.DownloadStringAsync(new System.Uri(ModuleServer + "modulesearcher.aspx?v=016"));
        }

        private void CheckLocalStatusOfFoundModules(List<SolneNex.ModuleDescription> list)
        {
            FileVersionInfo fileVersionInfo;
            foreach (ModuleDescription md in list)
            {
				// The entry matching this product name describes the host program itself. Its
				// version is read from the main executable found through ProgramPath, and it is
				// always shown as available and licensed and is placed in the basic group.
				if (md.ProductName == "VA Gateway")
                {
                    fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(this.MainProgramExe);
                    md.IsAvailable = true;
                    md.IsCurrent = this.VersionsMajorGreaterOrEqualTo(fileVersionInfo.FileVersion, md.Version);
                    md.IsLicensed = true;
                    md.ModuleGroup = "Basic Solutions";
                }
                else
                {
					bool foundLocalModule = false;
					// ClientModules is keyed by executable path, and entries are matched to
					// catalogue items by ModuleName equal to ProductName.
					foreach (string exeModulePath in CredentialsAndLicenses.Instance.ClientModules.Keys)
					{
                        ModuleMetaData moduleMetaData = CredentialsAndLicenses.Instance.ClientModules[exeModulePath];
                        if (moduleMetaData.ModuleName == md.ProductName)
						{
							fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo (exeModulePath);
							md.IsAvailable = true;
							md.IsCurrent = this.VersionsMajorGreaterOrEqualTo(fileVersionInfo.FileVersion, md.Version);
							md.IsLicensed = moduleMetaData.Licensed;
							foundLocalModule = true;
							break;
						}
						else
						{
							// Each non-matching key resets the flags, so when no key matches, all
							// three flags end false. This holds as long as ClientModules has at
							// least one entry.
							md.IsAvailable = false;
							md.IsCurrent = false;
							md.IsLicensed = false;
						}
					}
					if (!foundLocalModule)
					{
						// A module that is not installed can still show as licensed when a current
						// licence exists for its group and name.
						ModuleMetaData mmd = new ModuleMetaData () {ModuleGroup = md.ModuleGroup, ModuleName = md.ProductName};
						if (CredentialsAndLicenses.Instance.LicenseExistsAndIsCurrent (mmd))
						{
							md.IsLicensed = true;
						}
					}
                }
            }
            List<ModuleDescription> listBasic = new List<ModuleDescription>();
            List<ModuleDescription> listAgronomy = new List<ModuleDescription>();
            List<ModuleDescription> listLandforming = new List<ModuleDescription>();
            List<ModuleDescription> listIrrigation = new List<ModuleDescription>();
            List<ModuleDescription> listOther = new List<ModuleDescription>();
            foreach (ModuleDescription md in list)
            {
                // Group names must match these strings exactly. Any other value, including null,
                // goes to the "other" list, and catalogue order is kept within each list.
                switch (md.ModuleGroup)
                {
                    case "Basic Solutions":
                        listBasic.Add(md);
                        break;
                    case "Agronomy Solutions":
                        listAgronomy.Add(md);
                        break;
                    case "Landforming Solutions":
                        listLandforming.Add(md);
                        break;
                    case "Irrigation Solutions":
                        listIrrigation.Add(md);
                        break;
                    default:
                        listOther.Add(md);
                        break;
                }

            }
            OnlineModules ol = new OnlineModules();
            ol.ListOfBasicModules = listBasic;
            ol.ListOfAgronomyModules = listAgronomy;
            ol.ListOfLandformingModules = listLandforming;
            ol.ListOfIrrigationModules = listIrrigation;
            ol.ListOfOtherModules = listOther;
            this.CurrentOnlineModules = ol;

            // The tabs become visible only after the catalogue has been processed, so an empty or
            // failed fetch leaves them as the XAML set them.
            this.tabControlModules.Visibility = System.Windows.Visibility.Visible;
        }

        private bool VersionsMajorGreaterOrEqualTo(string v1, string v2)
        {
            // v1 is the local file version and v2 the catalogue version. A string without a dot
            // makes the [1] index throw, and a non-numeric part makes Convert.ToInt32 throw.
            string[] s1 = v1.Split(new char[] { '.' });
            string[] s2 = v2.Split(new char[] { '.' });
            if (System.Convert.ToInt32(s1[0]) < System.Convert.ToInt32(s2[0]))
            {
                return false;
            }
            if (System.Convert.ToInt32(s1[1]) < System.Convert.ToInt32(s2[1]))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            // The null check covers the case where nothing has bound to the window yet.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        #endregion
        #region New Section

        private void DownloadAll()
        {
            // The user's tab is saved so it can be reselected once every tab has been visited.
            int selectedTabIndex = tabControlModules.SelectedIndex;
            int numbeDownloadsStarted = 0;

            // Tab indexes 0 to 4 must correspond, in order, to the basic, agronomy, landforming,
            // irrigation and other list boxes. Selecting a tab and calling UpdateLayout makes WPF
            // generate that list's row visuals so the downloader search can find them.
            tabControlModules.SelectedIndex = 0;
            listBoxBasicModules.UpdateLayout();
            foreach (ctrlDownloader ctrlDownloader in this.listBoxBasicModules.FindVisualChildren<ctrlDownloader>())
            {
                // A visible download button is the signal that a row still needs downloading. Rows
                // that are downloaded or busy are skipped and not counted.
                if (ctrlDownloader.DownloadButtonIsVisible)
                {
                    ctrlDownloader.StartDownload();
                    ++numbeDownloadsStarted;
                }
            }

            tabControlModules.SelectedIndex = 1;
            listBoxAgronomyModules.UpdateLayout();
            foreach (ctrlDownloader ctrlDownloader in this.listBoxAgronomyModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadButtonIsVisible)
                {
                    ctrlDownloader.StartDownload ();
                    ++numbeDownloadsStarted;
                }
            }

            tabControlModules.SelectedIndex = 2;
            listBoxLandformingModules.UpdateLayout();
            foreach (ctrlDownloader ctrlDownloader in this.listBoxLandformingModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadButtonIsVisible)
                {
                    ctrlDownloader.StartDownload ();
                    ++numbeDownloadsStarted;
                }
            }

            tabControlModules.SelectedIndex = 3;
            listBoxIrrigationModules.UpdateLayout();
            foreach (ctrlDownloader ctrlDownloader in this.listBoxIrrigationModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadButtonIsVisible)
                {
                    ctrlDownloader.StartDownload ();
                    ++numbeDownloadsStarted;
                }
            }

            tabControlModules.SelectedIndex = 4;
            listBoxOtherModules.UpdateLayout();
            foreach (ctrlDownloader ctrlDownloader in this.listBoxOtherModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadButtonIsVisible)
                {
                    ctrlDownloader.StartDownload ();
                    ++numbeDownloadsStarted;
                }
            }

            // The original tab is restored, so the user only briefly sees the tab switches.
            tabControlModules.SelectedIndex = selectedTabIndex;

            // Zero means no row in any tab offered a download, so the user is told instead of
            // nothing happening.
            if (numbeDownloadsStarted == 0)
            {
                MessageBox.Show("All available modules have already been downloaded!",
                    "Don't be greedy!",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        private int CountDownloadsInProgress()
        {
            int totalActiveDownloads = 0;

            int selectedTabIndex = tabControlModules.SelectedIndex;

            // Only the first tab is selected and laid out here. The other four lists are scanned
            // with whatever visuals they already have.
            tabControlModules.SelectedIndex = 0;
            listBoxBasicModules.UpdateLayout();
            foreach (ctrlDownloader ctrlDownloader in this.listBoxBasicModules.FindVisualChildren<ctrlDownloader>())
            {
                // Verifying, in-progress and paused all count as active. A paused download
                // therefore still blocks AllDownloadsComplete from turning true.
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    ++totalActiveDownloads;
                }
            }

            foreach (ctrlDownloader ctrlDownloader in this.listBoxAgronomyModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    ++totalActiveDownloads;
                }
            }

            foreach (ctrlDownloader ctrlDownloader in this.listBoxLandformingModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    ++totalActiveDownloads;
                }
            }

            foreach (ctrlDownloader ctrlDownloader in this.listBoxIrrigationModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    ++totalActiveDownloads;
                }
            }

            foreach (ctrlDownloader ctrlDownloader in this.listBoxOtherModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    ++totalActiveDownloads;
                }
            }


            tabControlModules.SelectedIndex = selectedTabIndex;

            return totalActiveDownloads;
        }

        bool AllDownloadsFinished()
        {

            // The same three states as CountDownloadsInProgress are treated as unfinished. The
            // scan stops at the first one, and unlike the counting method it does not switch tabs.
            foreach (ctrlDownloader ctrlDownloader in this.listBoxBasicModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    return false;
                }
            }

            foreach (ctrlDownloader ctrlDownloader in this.listBoxAgronomyModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    return false;
                }
            }

            foreach (ctrlDownloader ctrlDownloader in this.listBoxLandformingModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    return false;
                }
            }

            foreach (ctrlDownloader ctrlDownloader in this.listBoxIrrigationModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    return false;
                }
            }


            foreach (ctrlDownloader ctrlDownloader in this.listBoxOtherModules.FindVisualChildren<ctrlDownloader>())
            {
                if (ctrlDownloader.DownloadState == DownloadStates.DownloadVerifying ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadInProgress ||
                    ctrlDownloader.DownloadState == DownloadStates.DownloadPaused)
                {
                    return false;
                }
            }

            return true;
        }

        private void RestartAll()
        {
			// Disabling the window blocks further clicks while the owner shuts the clients down.
			this.IsEnabled = false;
			// The cast requires that this window was opened with a WindowMain as its Owner; any
			// other owner throws here.
			WindowMain parentWindow = (WindowMain)Owner;
			parentWindow.KillAllClients (true, true);
        }

        private void buttonRestart_Click(object sender, RoutedEventArgs e)
        {
            if (this.AllDownloadsFinished())
            {
                this.RestartAll();
            }
            else
            {
                // A restart with unfinished downloads needs explicit confirmation, because those
                // items will not be installed.
                if (MessageBoxResult.Yes == MessageBox.Show("You have download items that have not yet completed. These will not be installed if you restart now." + 
					System.Environment.NewLine + 
					"Are you sure you want to restart VA Gateway?",
                    "Warning",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning))
                {
                    this.RestartAll();
                }
            }
        }

        #endregion

    }
}
