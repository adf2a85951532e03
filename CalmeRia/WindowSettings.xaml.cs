/*
 * a settings dialog that edits the shared GlobalProperties singleton, with most controls bound to
 * it through the window's DataContext. the serial port fields are copied into a private
 * GenericSerialPort at startup, and the classification radio buttons are set by hand. both are
 * written back only in the OK handler. the port can be opened and closed from the dialog through
 * routed commands whose CanExecute checks follow the port's IsOpen state. every close of the
 * window runs the Closing handler, which closes that port.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using CalmeRia.HelperCode;
using CommonLib.Comms;
using CommonLib.HelperCode;
using Microsoft.Win32;

namespace CalmeRia
{
    /// <summary>
    /// Interaction logic for WindowSettings.xaml
    /// </summary>
    public partial class WindowSettings : Window
    {
        #region [Constructor] - (public)
        public WindowSettings()
        {
            InitializeComponent();

            // the gps port tab works on a port of its own, set up as the settings say
            _serialPort = new GenericSerialPort();
            // these are copies, so edits on the gps tab stay on this port object until OK writes
            // them back; closing the window any other way drops them.
            _serialPort.SelectedComPort = GlobalProperties.Instance.SelectedComPort;
            _serialPort.SelectedBaudRate = GlobalProperties.Instance.SelectedBaudRate;
            _serialPort.SelectedDataBits = GlobalProperties.Instance.SelectedDataBits;
            _serialPort.SelectedParity = GlobalProperties.Instance.SelectedParity;
            _serialPort.SelectedStopBits = GlobalProperties.Instance.SelectedStopBits;
            _serialPort.SelectedHandshake = GlobalProperties.Instance.SelectedHandshake;
            tabItemGpsPortSettings.DataContext = _serialPort;

            // the classification radio buttons have no binding
            rbStdDev.IsChecked = GlobalProperties.Instance.DefaultClassificationMethod == ClassificationMethods.StdDeviation;
            // each button is checked only when its method matches, so a value outside these four
            // leaves none checked.
            rbEqualInterval.IsChecked = GlobalProperties.Instance.DefaultClassificationMethod == ClassificationMethods.EqualInterval;
            rbSetBreaks.IsChecked = GlobalProperties.Instance.DefaultClassificationMethod == ClassificationMethods.SetBreaks;
            rbEqualArea.IsChecked = GlobalProperties.Instance.DefaultClassificationMethod == ClassificationMethods.EqualArea;

            // hooked here so the port is closed however the window goes away, after OK as well as
            // from the title bar.
            this.Closing += new CancelEventHandler(WindowSettings_Closing);

            // the gps tab keeps the port as its DataContext, because a DataContext set on the tab
            // above overrides the one it would inherit from the window.
            this.DataContext = GlobalProperties.Instance;
        }

        void WindowSettings_Closing(object sender, CancelEventArgs e)
        {
            _serialPort.ClosePort();
        }
        #endregion //[Constructor] - (public)

        private GenericSerialPort _serialPort;

        #region [Command Definitions]
        /// <summary>
        /// static, so every instance of the window shares the command; name and text are both
        /// "OKCommand".
        /// </summary>
        public static RoutedUICommand OKCommand = new RoutedUICommand("OKCommand", "OKCommand", typeof(WindowSettings));

        private void OKCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // the checks run in order and the last checked button wins; if none is checked the
            // stored default is left as it was.
            if (rbStdDev.IsChecked == true) GlobalProperties.Instance.DefaultClassificationMethod = ClassificationMethods.StdDeviation;
            if (rbEqualInterval.IsChecked == true) GlobalProperties.Instance.DefaultClassificationMethod = ClassificationMethods.EqualInterval;
            if (rbSetBreaks.IsChecked == true) GlobalProperties.Instance.DefaultClassificationMethod = ClassificationMethods.SetBreaks;
            if (rbEqualArea.IsChecked == true) GlobalProperties.Instance.DefaultClassificationMethod = ClassificationMethods.EqualArea;

            GlobalProperties.Instance.SelectedComPort = _serialPort.SelectedComPort;
            GlobalProperties.Instance.SelectedBaudRate = _serialPort.SelectedBaudRate;
            GlobalProperties.Instance.SelectedDataBits = _serialPort.SelectedDataBits;
            GlobalProperties.Instance.SelectedParity = _serialPort.SelectedParity;
            GlobalProperties.Instance.SelectedStopBits = _serialPort.SelectedStopBits;
            GlobalProperties.Instance.SelectedHandshake = _serialPort.SelectedHandshake;

            // Close raises Closing, so the port is closed after the settings are saved.
            this.Close();
        }

        private void OKCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedUICommand OpenPortCommand = new RoutedUICommand("OpenPortCommand", "OpenPortCommand", typeof(WindowSettings));

        private void OpenPortCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            _serialPort.OpenPort();
        }

        private void OpenPortCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // for example, an open port gives false, and so does a null or "" port name, so Open
            // is enabled only for a closed port with a name.
            e.CanExecute = !_serialPort.IsOpen && !string.IsNullOrEmpty(_serialPort.SelectedComPort);
        }

        public static RoutedUICommand ClosePortCommand = new RoutedUICommand("ClosePortCommand", "ClosePortCommand", typeof(WindowSettings));

        private void ClosePortCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            _serialPort.ClosePort();
        }

        private void ClosePortCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // the reverse of the Open check, so at most one of the two commands is enabled
            // whenever a port name is set.
            e.CanExecute = _serialPort.IsOpen;
        }
        #endregion //[Command Definitions]

        #region [Handlers] - (private)
        private void buttonRootFolder_Click(object sender, RoutedEventArgs e)
        {
            GffSetup.SelectDataDirectory(this);
        }

        private void buttonChooseLogo_Click(object sender, RoutedEventArgs e)
        {
            string fileName = ChooseImageFile();
            // ChooseImageFile returns an empty string on cancel, so cancelling keeps the current
            // logo path.
            if (fileName.Length > 0)
            {
                GlobalProperties.Instance.CustomLogoPath = fileName;
            }
        }

        private void buttonRemoveLogo_Click(object sender, RoutedEventArgs e)
        {
            // an empty string is what stands for no custom logo here, the same value a cancelled
            // choice returns.
            GlobalProperties.Instance.CustomLogoPath = string.Empty;
        }

        private void buttonChooseFooter_Click(object sender, RoutedEventArgs e)
        {
            string fileName = ChooseImageFile();
            if (fileName.Length > 0)
            {
                GlobalProperties.Instance.CustomFooterPath = fileName;
            }
        }

        private void buttonRemoveFooter_Click(object sender, RoutedEventArgs e)
        {
            GlobalProperties.Instance.CustomFooterPath = string.Empty;
        }

        private void buttonExploreModuleArea_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell open the folder path; without it a directory cannot
            // be started as a process.
            Process.Start(new ProcessStartInfo(ModuleSetup.ClientModulesPath) { UseShellExecute = true });
        }

        private void buttonExploreErrorLogsArea_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(GlobalProperties.Instance.ErrorLogsPath) { UseShellExecute = true });
        }

        private string ChooseImageFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // the first pair lists image types and includes .jpeg, which its label leaves out; the
            // second allows any file.
            dialog.Filter = "Images (*.png;*.jpg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp|All files (*.*)|*.*";
            // ShowDialog returns bool?, so both false and null count as a cancel.
            if (dialog.ShowDialog(this) == true)
            {
                return dialog.FileName;
            }
            return string.Empty;
        }
        #endregion //[Handlers] - (private)
    }
}
