using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CommonLib.HelperCode;
using System.Collections.ObjectModel;
using ClientServerLib;
using License = ClientServerLib.License;
using System.Xml.Serialization;
using System.Xml;
using System.Net;

namespace CalmeRia
{

    public partial class WindowLicenseManager : Window, INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Bindings need this because ScanForLicenses replaces LicenseCollection with a new
        /// instance rather than changing it in place.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Create one instance of the CommandKeys
        // This creates a custom tag which serves as the key for this
        // particular type of command.
        static public RoutedUICommand AddLicenseCommand = new RoutedUICommand("AddLicenseCommand", "AddLicenseCommand", typeof(WindowLicenseManager));
        #endregion

        #region [attach] this object to the passed user credentials

        /// <summary>
        /// Defaults to null. The Loaded handler closes the window when no credentials were given.
        /// </summary>
        public static readonly DependencyProperty UserCredentialsProperty =
            DependencyProperty.Register("UserCredentials", typeof(CommonLib.HelperCode.CredentialDetails),
                typeof(WindowLicenseManager), new UIPropertyMetadata(null));

        public CommonLib.HelperCode.CredentialDetails UserCredentials
        {
            get { return (CommonLib.HelperCode.CredentialDetails)GetValue(UserCredentialsProperty); }
            set
            {
                SetValue(UserCredentialsProperty, value);
            }
        }
        #endregion

        #region ObservableCollection LicenseCollection
        private ObservableCollection<License> _licenseCollection = new ObservableCollection<License>();
        public ObservableCollection<License> LicenseCollection
        {
            get { return _licenseCollection; }
            set
            {
                // Compares references, so assigning the same instance raises no notification.
                if (_licenseCollection != value)
                {
                    _licenseCollection = value;
                    OnPropertyChanged("LicenseCollection");
                }
            }
        }
        #endregion

        #region Dictionary LicenseFiles
        /// <summary>
        /// Maps each displayed License to its file. Buttons look up their Tag here, so the Tag must
        /// be a License object from the latest scan or the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<License, string> _licenseFiles;
        private Dictionary<License, string> LicenseFiles
        {
            get { return _licenseFiles; }
            set { _licenseFiles = value; }
        }
        #endregion

        #region LicenseAreaPath

        private string _licenseAreaPath;

        public string LicenseAreaPath
        {
            get { return _licenseAreaPath; }
            set { _licenseAreaPath = value; }
        }

        #endregion

        #region LicenseServer

        /// <summary>
        /// The licence server's address: the appSettings value "LicenseServer", by default the vendor's.
        /// </summary>
        public static string LicenseServer
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["LicenseServer"] ?? "http://licenses.example/"; }
        }

        #endregion

        /// <summary>
        /// userCredentials may be null. That case is handled once the window has loaded.
        /// </summary>
        public WindowLicenseManager(CommonLib.HelperCode.CredentialDetails userCredentials, string licenseAreaPath)
        {
            InitializeComponent();

            // Both values must be set before Loaded, because ScanForLicenses reads them.
            LicenseAreaPath = licenseAreaPath;
            UserCredentials = userCredentials;

            // Set the images that appear within the window
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/ImageLib;component/icons/checklist.png"));

            // Register to recieve nofication when the window is closed...
            this.Loaded += new RoutedEventHandler(WindowLicenseManager_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(WindowLicenseManager_Closing);
        }


        #region Initialisation

        void WindowLicenseManager_Loaded(object sender, RoutedEventArgs e)
        { 
            // get data about what licenses are available
            if (UserCredentials == null)
            {
                MessageBox.Show("You must have entered you username and password to view licenses!");
                this.Close();
            }
            else
            {
                // ScanForLicenses reads UserCredentials.Username, so it runs only after the null
                // check above.
                ScanForLicenses();
            }


            // Set the window's datacontext so that our bindings work....this must be the LAST
            // setting we do so the object is ready to roll before we make the connection.
            this.DataContext = this;


        }
        #endregion Initialisation

        #region Shutdown

        /// <summary>
        /// Set by every deletion and download, and cleared when the user chooses to log in again.
        /// </summary>
        bool _updateModuleDisplayUponExit = false;
        void WindowLicenseManager_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // come here when the user press the windows close button.
            // NOTE: do not close the window here! Note the cancel argument in this
            // method. That will abort the Close routine.....



            if (_updateModuleDisplayUponExit)
            {
                // The window must be shown with a WindowMain as its Owner, otherwise this cast
                // fails.
                WindowMain w = (WindowMain)Owner;

                // We have added or removed some licences....
                w.SetupModules();
            }
        }
        #endregion Shutdown

        #region Command Button click handlers


        #region Local Licence handling
        private void buttonViewLicense_Click(object sender, RoutedEventArgs e)
        {
            // user click the view button....
            Button b = (Button)sender;
            // The button's Tag holds the License of its row.
            License userLicense = (License)b.Tag;
            // Lookup the filename...
            string filename = LicenseFiles[userLicense];

            // Open notepad & open filename
            Process.Start("notepad.exe", filename);
        }

        private void buttonDeleteLicense_Click(object sender, RoutedEventArgs e)
        {
            // Delete the license file!
            // This cannot be undone!!?

            // A little warning
            Button b = (Button)sender;
            License userLicense = (License)b.Tag;
            // Lookup the filename...
            string filename = LicenseFiles[userLicense];

            // The file is removed only on Yes, and the deletion cannot be undone.
            if (MessageBoxResult.Yes == MessageBox.Show("Are you sure you want to delete this " +
                "license?", "Careful!", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
            {
                // Perform the deletion...
                DeleteLicense(filename, userLicense);
            }
        }
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // user click the cancel button....close this window...
            this.Close();
        }
        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            ScanForLicenses();
        }
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Button single click handler
            this.Close();
        }

        #endregion Local Licence handling

        #region Download Licence Button Click
        /// <summary>
        /// Steps run in this order: reachability test, then login for cookies, then the licence
        /// list, which needs those cookies. The wait cursor is set back at the end.
        /// </summary>
        private void buttonDownload_Click(object sender, RoutedEventArgs e)
        {


            // check internet connection....
            this.Cursor = Cursors.Wait;
            // Testing the connection first means an unreachable server gives one plain message
            // instead of a failure later on.
            if (CanReachServerSuccessfully())
            {
                // request a license....
                try
                {
                    // Check Username and Password are correct...request authorization cookies....
                    CookieCollection authorizedCookies = RequestAuthorizationCookies();

                    // Null or empty cookies mean the login step has already shown its own message,
                    // so nothing more is shown here.
                    if (authorizedCookies != null && authorizedCookies.Count > 0)
                    {
                        // Request list of licenses....
                        CommonLib.HelperCode.CookieAwareWebClient client = new CommonLib.HelperCode.CookieAwareWebClient();
                        IWebProxy proxy = WebRequest.GetSystemWebProxy();
                        proxy.Credentials = CredentialCache.DefaultCredentials;
                        if (proxy != null)
                        {
                            client.Proxy = proxy;
                        }
                        client.CookiesRequest.Add(authorizedCookies);
                        // The login cookies authenticate this request. The server picks licences
                        // by the computer name sent as "cn".
                        System.IO.Stream stream = client.OpenRead(new Uri(LicenseServer +
                            "GetLicenses.aspx?cn=" + CommonLib.HelperCode.ComputerProfile.GetComputeName()));
                        StreamReader sr = new StreamReader(stream);
                        string response = sr.ReadToEnd();

                        // The match is case-insensitive. Any other reply is treated as licence
                        // XML.
                        if (response.ToLowerInvariant() == "not found")
                        {
                            // Issue a bad password/username message....
                            MessageBox.Show(
                                "You do not appear to have any licenses assigned to you!" + Environment.NewLine +

                                "Probably the dopey blighter who was meant to organize this forgot to do it. Get on the blower and " +
                                "have a word with them." + Environment.NewLine +

                                Environment.NewLine +
                                "BUT: before you do that just double check to make sure you got your username and password correct...." +
                                Environment.NewLine +
                                Environment.NewLine +
                                "Your current details are:" + Environment.NewLine +
                                "username: " + UserCredentials.Username + Environment.NewLine +
                                "password: [not shown]", "Crickey!");
                        }
                        else
                        {
                            // Process the license string....
                            ProcessDownloadedLicenses(response);
                        }
                        client = null;
                    }
                }
                catch (WebException er)
                {
                    // From web pages....
                    if (er.Response is HttpWebResponse)
                    {
                        HttpStatusCode status = ((HttpWebResponse)er.Response).StatusCode;

                        // Only failures that carry an HTTP status are reported in this branch.
                        switch (status)
                        {
                            case HttpStatusCode.NotFound:
                                MessageBox.Show("Bummer. The online service is not found or not responding. " +
                                    "Are you connected to the internet?");
                                break;
                            default:
                                MessageBox.Show("Bummer. The download failed miserably." +
                                    Environment.NewLine + er.Message);
                                break;
                        }
                    }
                }
                catch (Exception er)
                {
                    MessageBox.Show("This won't make you happy. The download failed miserably." +
                        Environment.NewLine + er.Message);
                }
            } 
            else
            {
                // Secondly, communication failure message with message repeated...
                MessageBox.Show("You are unable to reach the License Server. Either it is down, or" +
                    " you do not have internet access. Check your internet connection!");
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Round-trip check. A 32-character hex token ("N" format) is sent, and the reply must be
        /// exactly that token reversed, so "ab12" would have to come back as "21ba". Any mismatch
        /// shows a message and returns false.
        /// </summary>
        private bool CanReachServerSuccessfully()
        {
            // Make sure we are connected...

            // A simple test is to send a token to the server, have it reversed, and
            // see if they match....
            string token = System.Guid.NewGuid().ToString("N");
            // Reversing UTF-16 characters is enough here because the token is plain hex.
            string reversedToken = Reverse(token);
            string serverReply = string.Empty;

            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    // check for proxy access.....
                    IWebProxy proxy = WebRequest.GetSystemWebProxy();
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    if (proxy != null)
                    {
                        client.Proxy = proxy;
                    }

                    serverReply = client.DownloadString(new Uri(LicenseServer +
                        "ServerTest.aspx?q=" + token));
                }
            }
            catch (Exception ex)
            {
                // Failure...
                serverReply = ex.Message;
            }


            if (serverReply == reversedToken)
            {
                // Congratulations, connection is a go!
                return true;
            }
            else
            {
                System.Windows.MessageBox.Show("You received an unexpected reply from the server." +
                    Environment.NewLine + "You should have received: " + reversedToken +
                    Environment.NewLine + "You received: " + Environment.NewLine + serverReply);
                return false;
            }

        }

        private string Reverse(string text)
        {
            // Null in gives null out.
            if (text == null) return null;
            char[] array = text.ToCharArray();
            Array.Reverse(array);
            return new string(array);
        }

        private CookieCollection RequestAuthorizationCookies()
        {
            CookieCollection authorizedCookies = null;

            this.Cursor = Cursors.Wait;

            // Escaping keeps characters such as '&' or spaces in the credentials from breaking the
            // query. For example, "a&b" is sent as "a%26b".
            Uri address = new Uri(LicenseServer +
                "ClientAuth.aspx?u=" + Uri.EscapeDataString(UserCredentials.Username ?? string.Empty) +
                "&p=" + Uri.EscapeDataString(UserCredentials.Password ?? string.Empty));

            CommonLib.HelperCode.CookieAwareWebClient client = new CommonLib.HelperCode.CookieAwareWebClient();
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            if (proxy != null)
            {
                client.Proxy = proxy;
            }

            System.IO.Stream stream = client.OpenRead(address);
            StreamReader sr = new StreamReader(stream);
            string response = sr.ReadToEnd();

            // The reply is compared exactly and case-sensitively. Only "Ok" yields cookies, and
            // every other reply returns null.
            switch (response)
            {
                case "Ok":
                    // Grab the login cookies for future actions
                    authorizedCookies = client.CookiesResponse;
                    break;
                case "Fail":
                    // Issue a bad password/username message....
                    if (MessageBox.Show("Looks like you have a problem with your username or password? " + Environment.NewLine +
                        Environment.NewLine + "Your current details are:" + Environment.NewLine +
                        "username: " + UserCredentials.Username + Environment.NewLine +
                        "password: [not shown]" + Environment.NewLine + Environment.NewLine +
                        "Would you like me to take you back to the login window?", "oops!", MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Question)
                        ==
                        MessageBoxResult.Yes)
                    {
                        // The flag is cleared before closing, so Closing does not rebuild the
                        // module display for a session that is being logged out.
                        _updateModuleDisplayUponExit = false;

                        // Log out....
                        ((WindowMain)this.Owner).Logout();

                        // Log in again!
                        ((WindowMain)this.Owner).Login();

                        this.Close();
                    }
                    break;
                case "Not Ok":
                    MessageBox.Show("Hmmmm. Apparently we are sending bad data....", "oops!");
                    break;
                default:
                    MessageBox.Show("An unexpected result was returned." +
                        Environment.NewLine + response, "oops!");
                    break;
            }

            client = null;

            return authorizedCookies;
        }


        /// <summary>
        /// Every server licence is saved as a new file, and any local licence for the same product
        /// is deleted first.
        /// </summary>
        private void ProcessDownloadedLicenses(string licenseString)
        {
            // This method assumes that the licenses returned from the server are NOT currently stored
            // on the local machine. The saving of licenses occurs using a new license GUID....
            try
            {
                // attempt to deserialize the license string to a collection of licenses....
                ClientServerLib.LicenseFiles deserializedLicenses = null;

                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ClientServerLib.LicenseFiles));
                    System.IO.StringReader sreader = new System.IO.StringReader(licenseString);
                    XmlTextReader treader = new XmlTextReader(sreader);
                    // DTDs are refused and no resolver is set, so the server's XML cannot pull in
                    // DTDs or external entities while it is read.
                    treader.DtdProcessing = DtdProcessing.Prohibit;
                    treader.XmlResolver = null;

                    deserializedLicenses = serializer.Deserialize(treader) as ClientServerLib.LicenseFiles;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("There was a problem while trying deserialize a license string." +
                        Environment.NewLine + "The license: " + Environment.NewLine +
                        licenseString + Environment.NewLine + Environment.NewLine + "The error: " +
                        Environment.NewLine + ex.Message);
                }

                // Null when the XML could not be read or its root is not LicenseFiles. In that
                // case nothing is deleted or saved.
                if (deserializedLicenses != null)
                {

                    // Step 1. Check each of the Products and see if there is any existing license files of the
                    // same product. If there is......delete them. This makes use of the powerful association
                    // between the "Dictionary LicenseFiles" and the observableCollecion "LicenseCollection"
                    List<ClientServerLib.License> itemsToDelete = new List<License>();
                    // Matches are collected first and deleted after the loop, because deleting
                    // inside the loop over LicenseFiles.Keys would change the dictionary while it
                    // is being enumerated, which throws.
                    for (int i = 0; i < deserializedLicenses.Licenses.Count; i++)
                    {
                        foreach (License l in LicenseFiles.Keys)
                        {
                            if (l.Product == deserializedLicenses.Licenses[i].Product)
                            {
                                itemsToDelete.Add(l);
                            }
                        }
                    }

                    // delete local clones of the items that were downloaded....
                    if (itemsToDelete.Count > 0)
                    {
                        foreach (License l in itemsToDelete)
                        {
                            string filename = LicenseFiles[l];
                            DeleteLicense(filename, l);
                        }
                    }



                    // Step 2. Take each freshly downloaded license and save it with a new GUID.
                    foreach (LicenseFile il in deserializedLicenses.Licenses)
                    {
                        // get the license string....
                        ClientServerLib.LicenseFile lf = il as LicenseFile;
                        string licenseStringData = lf.License;
                        // generate the file name
                        System.Guid g = Guid.NewGuid();
                        // A fresh GUID name means a saved licence never overwrites an existing
                        // file.
                        string filename = Path.Combine(LicenseAreaPath, g + ".lic");
                        // save the file....

                        SaveFile(filename, licenseStringData, false);
                    }


                    // Step 3. Rescan and issue the description of the modules
                    // that were downloaded....
                    this.ScanForLicenses();
                    // The list of products comes from the downloaded data, not from the rescan.
                    // The rescan only rebuilds the dictionary and the displayed list from disk.
                    StringBuilder sb = new StringBuilder();
                    foreach (LicenseFile il in deserializedLicenses.Licenses)
                    {
                        ClientServerLib.LicenseFile lf = il as LicenseFile;
                        sb.AppendLine(lf.Product);
                    }
                    MessageBox.Show("The following licenses were downloaded and installed:" + Environment.NewLine + sb.ToString());

                    // Makes the main window rebuild its modules when this window closes.
                    _updateModuleDisplayUponExit = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem while trying the process a license string." +
                    Environment.NewLine + "The license string: " + Environment.NewLine +
                    licenseString + Environment.NewLine + Environment.NewLine + "The error: " +
                    Environment.NewLine + ex.Message);
            }
        }
        #endregion download style

        #endregion Button handlers

        #region Command Handlers
        private void AddLicenseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void AddLicenseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

        }
 
        #endregion Commands

        #region License files

        /// <summary>
        /// To keep things simple and stable please do not attempt to invoke this method from within
        /// the initialisation routines of any windows.
        /// 
        /// This method re-acquires/refreshes the data on licences installed on windows. It should not
        /// be necessary to ask the user to acquire this data.
        /// </summary>
        private void ScanForLicenses()
        {
            // Get the information about licences available....  NOTE: the dictionary is established
            // now....we are only going to use the key data for the moment.....
            Dictionary<License, string> data = LicenseHelpers.ScanForLicenses(LicenseAreaPath, UserCredentials.Username);

            // Update the list box collection....
            ObservableCollection<License> collection = new ObservableCollection<License>();
            // Add an entry to the LicenseCollection collection (view) for each entry in the data dictionary
            // which entries are the License objects...
            foreach (License userLicense in data.Keys)
            {
                // The displayed list and the dictionary share the same License objects, so a row's
                // Tag can be used as a key into LicenseFiles.
                collection.Add(userLicense);
            }

            // Now assign the observable collection
            LicenseCollection = collection;
            // sort out the License data
            LicenseFiles = data;
        }

        /// <summary>
        /// Errors are shown, not thrown, so the caller carries on even when the write failed.
        /// Passing acknowledge as false suppresses the confirmation.
        /// </summary>
        private void SaveFile(string filename, string contents, bool acknowledge)
        {
            try
            {
                // WriteAllText replaces any existing file of that name.
                System.IO.File.WriteAllText(filename, contents);
                if (acknowledge)
                    MessageBox.Show("File saved!");
            }
            catch (Exception exc)
            {
                MessageBox.Show("File could not be opened or written to."
                    + Environment.NewLine + "Please verify that the filename is correct, and that you have read permissions for the desired directory."
                    + Environment.NewLine + Environment.NewLine + "Exception: " + exc.Message);
            }
            finally { }            // always called when exiting try/catch block
        }

        private void DeleteLicense(string filename, License userLicense)
        {
            try
            {
                // File.Delete does not throw for a missing file. The two lists are updated only
                // after the delete call has returned without error.
                System.IO.File.Delete(filename);

                // Remove the reference to it in the glant dictionary......
                LicenseFiles.Remove(userLicense);
                // then remove from the displayed collection....
                LicenseCollection.Remove(userLicense);

                // Added this after adding an additional license and then deleting one of them. I just realized
                // the front end window did not update because the license deletion occurred in this window rather
                // than the MainWindow master.
                _updateModuleDisplayUponExit = true;
            }
            catch (Exception exc)
            {
                MessageBox.Show("A little issue arose when trying to delete the license at "
                    + filename + Environment.NewLine + "The error reported was:" + Environment.NewLine + exc.Message);
            }
        }

        #endregion License files
    }
}
