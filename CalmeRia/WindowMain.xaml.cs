/*
 * Main window that hosts a ServiceHost on a per-process pipe and turns the scanned module list
 * into menus that launch modules. The host is opened in the constructor and closed when the window
 * closes. On load, the window either shows the login dialog or builds the menus directly; Login
 * and Logout both finish by calling SetupModules, which rescans modules and licences through
 * ModuleSetup and rebuilds one menu per group. Each module item's Tag holds its exe path, which
 * menuModule_Click starts with the pipe name. The window also handles pinning, menu orientation,
 * UI scale, screenshots, clipboard and external links, and KillAllClients ends the modules
 * recorded in SeenClients.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CalmeRia.AppBrowser;
using CalmeRia.HelperCode;
using ClientServerLib;
using CommonLib.HelperCode;

namespace CalmeRia
{
    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    public partial class WindowMain : Window
    {
        #region [Constructor] - (public)
        /// <summary>
        /// The host is opened before the window loads, so it already exists when any module is
        /// started from a menu; it stays open until Closed.
        /// </summary>
        public WindowMain()
        {
            InitializeComponent();

            // the modules talk back to us on this pipe
            _serverHost = ServerTalker.OpenHost(PipeEndPointName);

            this.Loaded += new RoutedEventHandler(WindowMain_Loaded);
            this.Closed += new EventHandler(WindowMain_Closed);

            this.DataContext = this; // for binding to WindowTopmost, UiScale and VersionNumber
        }

        /// <summary>
        /// Both branches end in SetupModules, because Login calls it after its dialog closes.
        /// </summary>
        void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {
            if (CredentialsAndLicenses.Instance.UserCredentials == null)
            {
                Login();
            }
            else
            {
                SetupModules();
            }
        }

        void WindowMain_Closed(object sender, EventArgs e)
        {
            _serverHost.Close();
        }
        #endregion //[Constructor] - (public)

        #region [Dependency] - (public static)
        /// <summary>
        /// WindowTopmost defaults to false and UiScale to 1.0; both are bound through DataContext =
        /// this.
        /// </summary>
        public static readonly DependencyProperty WindowTopmostProperty = DependencyProperty.Register("WindowTopmost", typeof(bool), typeof(WindowMain), new UIPropertyMetadata(false));

        public static readonly DependencyProperty UiScaleProperty = DependencyProperty.Register("UiScale", typeof(double), typeof(WindowMain), new UIPropertyMetadata(1.0));
        #endregion //[Dependency] - (public static)

        #region [Properties] - (public)
        private ServiceHost _serverHost;
        /// <summary>
        /// Records only the group menus this window added to menuMain, so SetupModules can remove
        /// exactly those and leave the fixed menus in place.
        /// </summary>
        private List<MenuItem> _moduleMenus = new List<MenuItem>();

        public bool WindowTopmost
        {
            get { return (bool)GetValue(WindowTopmostProperty); }
            set { SetValue(WindowTopmostProperty, value); }
        }

        public double UiScale
        {
            get { return (double)GetValue(UiScaleProperty); }
            set { SetValue(UiScaleProperty, value); }
        }

        public string VersionNumber
        {
            get
            {
                return AssemblyInfoHelper.AssemblyVersionRemote(Assembly.GetEntryAssembly()).ToString();
            }
        }

        /// <summary>
        /// The name of the pipe that ServerTalker listens on, handed to every module as server=
        /// </summary>
        public string PipeEndPointName
        {
            // Adding the process id gives each running instance its own pipe; for process id 4120
            // the name is the fixed prefix followed by 4120. OpenHost and the server= argument
            // both read this property, so they always agree.
            get { return "BralaZaGateway" + Process.GetCurrentProcess().Id; }
        }

        #endregion //[Properties] - (public)

        #region [Command Definitions]
        public static RoutedUICommand LoginCommand = new RoutedUICommand("LoginCommand", "LoginCommand", typeof(WindowMain));

        private void LoginCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Login();
        }

        private void LoginCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Login is offered only while nobody is logged in, and Logout only while someone is.
            e.CanExecute = CredentialsAndLicenses.Instance.UserCredentials == null;
        }

        public static RoutedUICommand LogoutCommand = new RoutedUICommand("LogoutCommand", "LogoutCommand", typeof(WindowMain));

        private void LogoutCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Logout();
        }

        private void LogoutCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CredentialsAndLicenses.Instance.UserCredentials != null;
        }
        #endregion //[Command Definitions]

        #region [Login, Modules] - (public)
        public void Login()
        {
            // Modal; SetupModules runs afterwards whatever the dialog's outcome, including a
            // cancel.
            WindowLogin windowLogin = new WindowLogin() { Owner = this };
            windowLogin.ShowDialog();

            // the licences are read with the user's credentials
            SetupModules();
        }

        public void Logout()
        {
            // With no credentials, ScanModules skips reading licences and stores an empty licence
            // list before the menus are rebuilt.
            CredentialsAndLicenses.Instance.UserCredentials = null;
            SetupModules();
        }

        /// <summary>
        /// Read the installed modules and licences, and show a menu item per module under its group
        /// </summary>
        public void SetupModules()
        {
            // Replaces ClientModules and the licence list, which the loop below then reads.
            ModuleSetup.ScanModules(ModuleSetup.ClientModulesPath, GlobalProperties.Instance.LicenseAreaPath);

            // Old group menus are removed first, so repeated calls do not add duplicate groups.
            foreach (MenuItem groupMenu in _moduleMenus)
            {
                menuMain.Items.Remove(groupMenu);
            }
            _moduleMenus.Clear();

            foreach (KeyValuePair<string, ModuleMetaData> module in CredentialsAndLicenses.Instance.ClientModules)
            {
                // Modules are grouped by name: PrimaryGroup when set, otherwise ModuleGroup. Two
                // modules whose PrimaryGroup is "Maps" end up under a single "Maps" menu, found by
                // comparing headers.
                string groupName = module.Value.PrimaryGroup ?? module.Value.ModuleGroup;
                MenuItem groupMenu = _moduleMenus.FirstOrDefault(m => (string)m.Header == groupName);
                if (groupMenu == null)
                {
                    groupMenu = new MenuItem() { Header = groupName };
                    _moduleMenus.Add(groupMenu);
                    menuMain.Items.Add(groupMenu);
                }

                // Tag holds the dictionary key, which is the module's exe path. Unlicensed modules
                // stay visible but disabled.
                MenuItem moduleMenu = new MenuItem()
                {
                    Header = module.Value.SecondaryGroup ?? module.Value.ModuleName,
                    Tag = module.Key,
                    IsEnabled = module.Value.Licensed,
                    ToolTip = module.Value.Licensed ? module.Value.ModuleName : module.Value.ModuleName + " requires a license"
                };
                // Disabled items show no tooltip by default; this lets the "requires a license"
                // text appear.
                ToolTipService.SetShowOnDisabled(moduleMenu, true);
                moduleMenu.Click += new RoutedEventHandler(menuModule_Click);
                groupMenu.Items.Add(moduleMenu);
            }
        }

        private void menuModule_Click(object sender, RoutedEventArgs e)
        {
            string exePath = (string)((MenuItem)sender).Tag;
            // Starts the exe with the pipe name, the current data path and selection, and the
            // credentials when logged in.
            Process.Start(ModuleSetup.ModuleStartInfo(exePath, PipeEndPointName));
        }

        /// <summary>
        /// Close every module that has checked in with us, then start the installer and/or shut down
        /// </summary>
        public void KillAllClients(bool startInstaller, bool shutdown)
        {
            // A process is killed only if its name still matches the recorded one, so an unrelated
            // process that reuses the id is left alone. Lookups for processes that have already
            // exited throw, and the exception is swallowed.
            foreach (PidNamePair client in CredentialsAndLicenses.Instance.SeenClients)
            {
                try
                {
                    Process process = Process.GetProcessById(client.Pid);
                    if (process.ProcessName == client.Name)
                    {
                        process.Kill();
                    }
                }
                catch (Exception)
                {
                    // that one has already gone
                }
            }
            // The list is emptied whether or not each kill worked.
            CredentialsAndLicenses.Instance.SeenClients.Clear();

            if (startInstaller)
            {
                // The installer is started only after the modules have been ended.
                Process.Start(Path.Combine(ModuleSetup.ProgramPath, "Module_ModuleInstaller.exe"));
            }
            if (shutdown)
            {
                Application.Current.Shutdown();
            }
        }
        #endregion //[Login, Modules] - (public)

        #region [Home menu] - (private)
        private void menuManageLicenses_Click(object sender, RoutedEventArgs e)
        {
            WindowLicenseManager windowLicenseManager = new WindowLicenseManager(CredentialsAndLicenses.Instance.UserCredentials, GlobalProperties.Instance.LicenseAreaPath)
            {
                Owner = this
            };
            windowLicenseManager.ShowDialog();
        }

        private void menuAppBrowser_Click(object sender, RoutedEventArgs e)
        {
            WindowAppBrowser windowAppBrowser = new WindowAppBrowser() { Owner = this };
            windowAppBrowser.ShowDialog();
        }

        private void menuSelectDataFolder_Click(object sender, RoutedEventArgs e)
        {
            GffSetup.SelectDataDirectory(this);
        }

        private void menuSettings_Click(object sender, RoutedEventArgs e)
        {
            WindowSettings windowSettings = new WindowSettings() { Owner = this };
            windowSettings.ShowDialog();
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion //[Home menu] - (private)

        #region [Display] - (private)
        private void menuTopmost_Click(object sender, RoutedEventArgs e)
        {
            WindowTopmost = !WindowTopmost;
            // The Tag records the pin state, and the icon is swapped to match it.
            imageTopmost.Tag = WindowTopmost ? "PinIn" : "PinOut";
            imageTopmost.Source = new BitmapImage(new Uri("pack://application:,,,/ImageLib;component/icons/" + (WindowTopmost ? "pinin.png" : "pinout.png")));
        }

        private void menuOrientation_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "UpDown" switches to a horizontal layout with the menu in row 1, column 0.
            // Any other Tag, including null, switches to vertical with the menu in row 0, column
            // 1.
            bool upDown = (string)imageOrientation.Tag == "UpDown";
            imageOrientation.Tag = upDown ? "LeftRight" : "UpDown";
            imageOrientation.Source = new BitmapImage(new Uri("pack://application:,,,/ImageLib;component/icons/" + (upDown ? "arrowleftright.png" : "arrowupdown.png")));
            wrapPanelDisplaySettings.Orientation = upDown ? Orientation.Horizontal : Orientation.Vertical;
            Grid.SetRow(menuMain, upDown ? 1 : 0);
            Grid.SetColumn(menuMain, upDown ? 0 : 1);
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                menuVisitOnlineHelp_Click(sender, e);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // These keys only act when Ctrl is the sole modifier. Plus grows the scale by 0.1
                // with no upper limit; minus shrinks it but never below 0.5, so 0.55 becomes 0.5
                // rather than 0.45; zero resets it to 1.0.
                switch (e.Key)
                {
                    case Key.Add:
                    case Key.OemPlus:
                        UiScale += 0.1;
                        break;
                    case Key.Subtract:
                    case Key.OemMinus:
                        UiScale = Math.Max(0.5, UiScale - 0.1);
                        break;
                    case Key.D0:
                    case Key.NumPad0:
                        UiScale = 1.0;
                        break;
                }
            }
        }

        private void RootGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Makes one 0.1 step per wheel event whatever the size of Delta, using the same
                // 0.5 floor. Handled stops the wheel from also scrolling.
                UiScale = Math.Max(0.5, UiScale + (e.Delta > 0 ? 0.1 : -0.1));
                e.Handled = true;
            }
        }
        #endregion //[Display] - (private)

        #region [About menu] - (private)
        /// <summary>
        /// Copy the version number to the clipboard.
        /// </summary>
        private void buttonCopyVersionToClipBoard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(VersionNumber);
            MessageBox.Show("Nicely done! You now have the code '" + VersionNumber + "' resident in your clipboard area. Paste it somewhere, wipe the sweat off your brow, and then go have a beer to celebrate this fabulous achievement.");
        }

        private void menuItemSendFeedback(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell's default handler open the link; without it,
            // Process.Start would treat the string as an executable.
            Process.Start(new ProcessStartInfo("mailto:support@helpdesk.example?" +
                "subject=" + this.Title + " feedback" +
                "&body=Type your message here") { UseShellExecute = true });
        }

        private void menuItemFollowTwitter(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://twitter.com/Example_Product") { UseShellExecute = true });
        }

        private void menuVisitOnlineHelp_Click(object sender, RoutedEventArgs e)
        {
            // F1 also lands here through MainWindow_KeyDown.
            Process.Start(new ProcessStartInfo(WindowAppBrowser.ModuleServer) { UseShellExecute = true });
        }

        private void menuItemDisplaySettings(object sender, RoutedEventArgs e)
        {
            // ScreenShot is evaluated once here, so the dialog receives a bitmap of the window as
            // it looks when the menu item is clicked.
            Window windowDisplaySettings = new CommonWindows.WindowDisplaySettings(GlobalProperties.Instance, ScreenShot)
            {
                Owner = this
            };
            windowDisplaySettings.ShowDialog();
        }

        private void menuItemScreenCaptureToClipboard(object sender, RoutedEventArgs e)
        {
            Clipboard.SetImage(ScreenShotFullWindow());
        }

        private void menuItemScreenCaptureToFile(object sender, RoutedEventArgs e)
        {
            var image = ScreenShotFullWindow();
            // The file is saved only when a capture was returned.
            if (null != image)
            {
                CommonLib.HelperCode.IO.FileIoHelpers.SaveBitmapSourceToFile(image);
            }
        }

        public BitmapSource ScreenShotFullWindow()
        {
            // When maximized, the capture starts at the screen origin; otherwise it starts at the
            // window's Left and Top. Both use the window's actual size.
            if (this.WindowState == WindowState.Maximized)
            {
                return CaptureScreenshot.Capture(new Rect(0, 0, this.ActualWidth, this.ActualHeight));
            }
            else
            {
                return CaptureScreenshot.Capture(new Rect(this.Left, this.Top, this.ActualWidth, this.ActualHeight));
            }
        }

        /// <summary>
        /// https://social.msdn.microsoft.com/Forums/vstudio/en-US/c6721f53-1a07-4b03-887f-7e60fabb5eb6/how-do-i-take-a-screenshot-of-my-application?forum=wpf
        /// </summary>
        public RenderTargetBitmap ScreenShot
        {
            get
            {
                // http://stackoverflow.com/questions/5946570/copy-the-current-visual-to-clipboard
                int height = (int)this.ActualHeight;
                int width = (int)this.ActualWidth;
                // A window with zero width or height, for example before layout, yields null
                // instead of an empty bitmap.
                if (height * width > 0)
                {
                    // At 96 dpi, one pixel equals one device-independent unit. The window is
                    // painted through a VisualBrush into a DrawingVisual, which is then rendered.
                    RenderTargetBitmap renderBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();
                    VisualBrush visualBrush = new VisualBrush(this);
                    // Disposing the context closes it, which commits the rectangle before Render
                    // draws the visual.
                    using (drawingContext)
                    {
                        drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(0, 0), new Point(width, height)));
                    }
                    renderBitmap.Render(drawingVisual);
                    return renderBitmap;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion //[About menu] - (private)
    }
}
