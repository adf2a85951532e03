/*
 * Wraps a System.IO.Ports serial port as a WPF DependencyObject so a UI can bind to the available
 * ports, the port settings and the received text. Changing any Selected* property closes the port,
 * probes the baud rates the chosen port reports, reopens it if it was open and rebuilds a short
 * settings summary. Received bytes are read on the object's dispatcher thread and appended to
 * IncomingData, which is trimmed once it passes 1000 characters. While the port is open, a
 * two-second DispatcherTimer counts the seconds since the last data arrived, and HandleData resets
 * that count to zero.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Threading;
using System.Linq;
using System.Text;

namespace CommonLib.Comms
{
    /// <summary>
    /// Derives from DependencyObject so the properties below can be bound, and so that Dispatcher
    /// names the thread that created the instance; received data is handled on that thread.
    /// </summary>
    public class GenericSerialPort : DependencyObject
    {
        public delegate void DataEventHandler(object sender, string data);
        public event DataEventHandler DataEvent;

        /// <summary>
        /// Gives the anonymous method in the DataReceived handler a concrete delegate type for
        /// Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void NoArgDelegate();

        /// <summary>
        /// The one underlying port; its settings are copied in from the Selected* properties only
        /// in SetPortSettings, just before opening.
        /// </summary>
        private SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// Created on the constructing thread, so its Tick runs on the same dispatcher as the data
        /// handling; it is started and stopped only through MonitorDataFrequency.
        /// </summary>
        private DispatcherTimer _dataMonitor = new DispatcherTimer();

        /// <summary>
        /// Changes to the port list run ListOfComPortsPropertyChanged, which keeps SelectedComPort
        /// pointing at a port in the list.
        /// </summary>
        public static readonly DependencyProperty ListOfComPortsProperty = DependencyProperty.Register(
            "ListOfComPorts",
            typeof(List<string>),
            typeof(GenericSerialPort),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnListOfComPortsPropertyChanged)));

        public static readonly DependencyProperty ListOfBaudRatesProperty = DependencyProperty.Register("ListOfBaudRates", typeof(List<int>), typeof(GenericSerialPort), new UIPropertyMetadata(null));
        /// <summary>
        /// Default list instances in static metadata are shared by every GenericSerialPort that
        /// does not assign its own list.
        /// </summary>
        public static readonly DependencyProperty ListOfDataBitsProperty = DependencyProperty.Register("ListOfDataBits", typeof(List<int>), typeof(GenericSerialPort), new UIPropertyMetadata(new List<int>() { 7, 8 }));
        public static readonly DependencyProperty ListOfParitysProperty = DependencyProperty.Register("ListOfParitys", typeof(List<Parity>), typeof(GenericSerialPort), new UIPropertyMetadata(new List<Parity>() { Parity.Even, Parity.Mark, Parity.None, Parity.Odd, Parity.Space }));
        public static readonly DependencyProperty ListOfStopBitsProperty = DependencyProperty.Register("ListOfStopBits", typeof(List<StopBits>), typeof(GenericSerialPort), new UIPropertyMetadata(new List<StopBits>() { StopBits.None, StopBits.One, StopBits.OnePointFive, StopBits.Two }));
        public static readonly DependencyProperty ListOfHandshakesProperty = DependencyProperty.Register("ListOfHandshakes", typeof(List<Handshake>), typeof(GenericSerialPort), new UIPropertyMetadata(new List<Handshake>() { Handshake.None, Handshake.RequestToSend, Handshake.RequestToSendXOnXOff, Handshake.XOnXOff }));

        /// <summary>
        /// Each Selected* property has a change callback that calls ComPortsSettingsChanged, so
        /// setting any one of them closes, probes and possibly reopens the port; the defaults are
        /// 9600 baud, 8 data bits, no parity, one stop bit and no handshake.
        /// </summary>
        public static readonly DependencyProperty SelectedComPortProperty = DependencyProperty.Register("SelectedComPort", typeof(string), typeof(GenericSerialPort), new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnSelectedComPortPropertyChanged)));
        public static readonly DependencyProperty SelectedBaudRateProperty = DependencyProperty.Register("SelectedBaudRate", typeof(int), typeof(GenericSerialPort), new FrameworkPropertyMetadata(9600, new PropertyChangedCallback(OnSelectedBaudRatePropertyChanged)));
        public static readonly DependencyProperty SelectedDataBitsProperty = DependencyProperty.Register("SelectedDataBits", typeof(int), typeof(GenericSerialPort), new FrameworkPropertyMetadata(8, new PropertyChangedCallback(OnSelectedDataBitsPropertyChanged)));
        public static readonly DependencyProperty SelectedParityProperty = DependencyProperty.Register("SelectedParity", typeof(Parity), typeof(GenericSerialPort), new FrameworkPropertyMetadata(Parity.None, new PropertyChangedCallback(OnSelectedParityPropertyChanged)));
        public static readonly DependencyProperty SelectedStopBitsProperty = DependencyProperty.Register("SelectedStopBits", typeof(StopBits), typeof(GenericSerialPort), new FrameworkPropertyMetadata(StopBits.One, new PropertyChangedCallback(OnSelectedStopBitsPropertyChanged)));
        public static readonly DependencyProperty SelectedHandshakeProperty = DependencyProperty.Register("SelectedHandshake", typeof(Handshake), typeof(GenericSerialPort), new FrameworkPropertyMetadata(Handshake.None, new PropertyChangedCallback(OnSelectedHandshakePropertyChanged)));

        /// <summary>
        /// The default Data_Status instance is shared; the timer and HandleData always assign new
        /// instances rather than changing it.
        /// </summary>
        public static readonly DependencyProperty DataStatusProperty = DependencyProperty.Register("DataStatus", typeof(Data_Status), typeof(GenericSerialPort), new UIPropertyMetadata(new Data_Status()));
        public static readonly DependencyProperty IncomingDataProperty = DependencyProperty.Register("IncomingData", typeof(string), typeof(GenericSerialPort), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty CurrentDataStringProperty = DependencyProperty.Register("CurrentDataString", typeof(NmeaGGAReading), typeof(GenericSerialPort), new UIPropertyMetadata(null));
        public static readonly DependencyProperty PortSettingsSummaryProperty = DependencyProperty.Register("PortSettingsSummary", typeof(string), typeof(GenericSerialPort), new UIPropertyMetadata(string.Empty));

        public GenericSerialPort()
        {
            // Subscribed once for the object's lifetime; the handler ignores data that arrives
            // after the port has closed.
            _serialPort.DataReceived += _serialPort_DataReceived;
            // Starting list, kept while no port is selected; once a port is selected below,
            // ComPortsSettingsChanged replaces it with the probed rates.
            ListOfBaudRates = new List<int>() { 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200 };
            // Setting the port list fires its callback. With ports present, the empty default
            // SelectedComPort is not in the list, so the first port is selected, which runs
            // ComPortsSettingsChanged and probes its baud rates. With no ports, nothing else
            // happens.
            UpdateListofPorts();
            SetPortSettingsSummary();
        }

        void _dataMonitor_Tick(object sender, EventArgs e)
        {
            // Adds the timer interval of 2 seconds on each tick, so with no data the count goes 2,
            // 4, 6; a new instance is assigned so the property value actually changes and bindings
            // are notified.
            DataStatus = new Data_Status() { SecondsSinceLastReading = DataStatus.SecondsSinceLastReading + (int)_dataMonitor.Interval.TotalSeconds };
        }

        private void ComPortsSettingsChanged()
        {
            Console.WriteLine("ComPortsSettingsChanged");
            // Remembers whether the port was open so that only a port that was open is reopened
            // with the new settings.
            bool open = _serialPort.IsOpen;
            // Closing first also frees the port so the probe in GetAvailableBaudRates can open it;
            // a port still held open would make the probe hit UnauthorizedAccessException and fall
            // back to its fixed list.
            ClosePort();
            // The selected baud rate is not checked against the new list.
            ListOfBaudRates = GetAvailableBaudRates(SelectedComPort);
            if (open) { OpenPort(); }
            SetPortSettingsSummary();
        }

        private void ListOfComPortsPropertyChanged()
        {
            // Leaves the selection alone when the list is empty or already contains it; otherwise,
            // choosing element 0 goes through the SelectedComPort setter and so triggers
            // ComPortsSettingsChanged.
            if ((ListOfComPorts.Count > 0) && (!ListOfComPorts.Contains(SelectedComPort)))
            {
                SelectedComPort = ListOfComPorts[0];
            }
        }

        void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // SerialPort raises DataReceived on a secondary thread, so the read and the dependency
            // property updates are queued to this object's dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(delegate
            {
                // Checked inside the queued delegate because the port may have closed between the
                // event and the delegate running.
                if (_serialPort.IsOpen)
                {
                    // ReadExisting takes whatever is buffered at that moment, so one call may
                    // carry data from several events or return an empty string.
                    HandleData(_serialPort.ReadExisting());
                }
            }));
        }

        #region Dependency Properties

        public List<string> ListOfComPorts
        {
            get { return (List<string>)GetValue(ListOfComPortsProperty); }
            set { SetValue(ListOfComPortsProperty, value); }
        }
        public static void OnListOfComPortsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericSerialPort)d).ListOfComPortsPropertyChanged();
        }
        public List<int> ListOfBaudRates
        {
            get { return (List<int>)GetValue(ListOfBaudRatesProperty); }
            set { SetValue(ListOfBaudRatesProperty, value); }
        }
        public List<int> ListOfDataBits
        {
            get { return (List<int>)GetValue(ListOfDataBitsProperty); }
            set { SetValue(ListOfDataBitsProperty, value); }
        }
        public List<Parity> ListOfParitys
        {
            get { return (List<Parity>)GetValue(ListOfParitysProperty); }
            set { SetValue(ListOfParitysProperty, value); }
        }
        public List<StopBits> ListOfStopBits
        {
            get { return (List<StopBits>)GetValue(ListOfStopBitsProperty); }
            set { SetValue(ListOfStopBitsProperty, value); }
        }
        public List<Handshake> ListOfHandshakes
        {
            get { return (List<Handshake>)GetValue(ListOfHandshakesProperty); }
            set { SetValue(ListOfHandshakesProperty, value); }
        }

        public string SelectedComPort
        {
            get { return (string)GetValue(SelectedComPortProperty); }
            set { SetValue(SelectedComPortProperty, value); }
        }
        public static void OnSelectedComPortPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericSerialPort)d).ComPortsSettingsChanged();
        }
        public int SelectedBaudRate
        {
            get { return (int)GetValue(SelectedBaudRateProperty); }
            set { SetValue(SelectedBaudRateProperty, value); }
        }
        public static void OnSelectedBaudRatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericSerialPort)d).ComPortsSettingsChanged();
        }
        public int SelectedDataBits
        {
            get { return (int)GetValue(SelectedDataBitsProperty); }
            set { SetValue(SelectedDataBitsProperty, value); }
        }
        public static void OnSelectedDataBitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericSerialPort)d).ComPortsSettingsChanged();
        }
        public Parity SelectedParity
        {
            get { return (Parity)GetValue(SelectedParityProperty); }
            set { SetValue(SelectedParityProperty, value); }
        }
        public static void OnSelectedParityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericSerialPort)d).ComPortsSettingsChanged();
        }
        public StopBits SelectedStopBits
        {
            get { return (StopBits)GetValue(SelectedStopBitsProperty); }
            set { SetValue(SelectedStopBitsProperty, value); }
        }
        public static void OnSelectedStopBitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericSerialPort)d).ComPortsSettingsChanged();
        }
        public Handshake SelectedHandshake
        {
            get { return (Handshake)GetValue(SelectedHandshakeProperty); }
            set { SetValue(SelectedHandshakeProperty, value); }
        }
        public static void OnSelectedHandshakePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericSerialPort)d).ComPortsSettingsChanged();
        }

        public Data_Status DataStatus
        {
            get { return (Data_Status)GetValue(DataStatusProperty); }
            set { SetValue(DataStatusProperty, value); }
        }
        public string IncomingData
        {
            get { return (string)GetValue(IncomingDataProperty); }
            set { SetValue(IncomingDataProperty, value); }
        }
        public NmeaGGAReading CurrentDataString
        {
            get { return (NmeaGGAReading)GetValue(CurrentDataStringProperty); }
            set { SetValue(CurrentDataStringProperty, value); }
        }
        public string PortSettingsSummary
        {
            get { return (string)GetValue(PortSettingsSummaryProperty); }
            set { SetValue(PortSettingsSummaryProperty, value); }
        }
        #endregion

        public bool IsOpen
        {
            get { return _serialPort.IsOpen; }
        }

        public void ClosePort()
        {
            // Closing an already closed port does nothing, so callers such as
            // ComPortsSettingsChanged can call this unconditionally.
            if (!_serialPort.IsOpen) { return; }
            try
            {
                // Drops unread input before closing; GC.ReRegisterForFinalize undoes the
                // GC.SuppressFinalize that OpenPort applied to the base stream.
                _serialPort.DiscardInBuffer();
                GC.ReRegisterForFinalize(_serialPort.BaseStream);
                _serialPort.Close();
                // Blocks the calling thread for 200 ms before the data monitor is stopped; an
                // exception earlier in the block skips the remaining steps and is only reported in
                // a message box.
                System.Threading.Thread.Sleep(200);
                MonitorDataFrequency(false);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (UnauthorizedAccessException): " + unauthorizedAccessException.Message);
            }
            catch (ArgumentOutOfRangeException outOfRangeException)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (ArgumentOutOfRangeException): " + outOfRangeException.Message);
            }
            catch (ArgumentException argumentException)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (ArgumentException): " + argumentException.Message);
            }
            catch (System.IO.IOException ioException)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (IOException): " + ioException.Message);
            }
            catch (InvalidOperationException invalidOperationException)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (InvalidOperationException): " + invalidOperationException.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error: " + ex.Message);
            }
        }

        public void OpenPort()
        {
            // Opening an open port does nothing; the Selected* values are copied onto the port
            // before Open, so the port opens with the current selection.
            if (_serialPort.IsOpen) { return; }
            SetPortSettings();
            try
            {
                _serialPort.Open();
                // Suppresses finalization of the base stream while the port is open, and ClosePort
                // re-registers it; on any failure a message box is shown and the monitor is not
                // started.
                GC.SuppressFinalize(_serialPort.BaseStream);
                // Starts the two-second silence counter only after a successful open.
                MonitorDataFrequency(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error: " + ex.Message);
            }
        }

        public bool ComPortExists(string portName)
        {
            // Queries the system port names afresh; the result neither depends on nor updates
            // ListOfComPorts.
            return SerialPort.GetPortNames().Contains(portName);
        }

        public void Write(string data)
        {
            // Writing to a closed port silently does nothing.
            if (!_serialPort.IsOpen) { return; }
            _serialPort.Write(data);
        }

        #region Private Methods
        /// <summary>
        /// A setter that throws stops the remaining assignments and shows a message; OpenPort still
        /// goes on to call Open with whatever settings were applied.
        /// </summary>
        private void SetPortSettings()
        {
            try
            {
                _serialPort.PortName = this.SelectedComPort;
                _serialPort.BaudRate = this.SelectedBaudRate;
                _serialPort.DataBits = this.SelectedDataBits;
                _serialPort.Parity = this.SelectedParity;
                _serialPort.StopBits = this.SelectedStopBits;
                _serialPort.Handshake = this.SelectedHandshake;
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error when attemptimg to apply port settings:" + Environment.NewLine + Environment.NewLine + ex.Message);
            }
        }

        private void SetPortSettingsSummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.SelectedComPort + ",");
            sb.Append(this.SelectedBaudRate + ",");
            sb.Append(this.SelectedDataBits + ",");
            // Parity is shortened to its first letter: None gives N, Even E, Odd O, Mark M and
            // Space S.
            sb.Append(this.SelectedParity.ToString().Substring(0, 1) + ",");
            // For example, COM3 at 9600 baud, 8 data bits, no parity, one stop bit and no
            // handshake gives COM3,9600,8,N,1,N; an empty port name makes the summary start with a
            // comma.
            switch (SelectedStopBits)
            {
                case StopBits.None:
                    sb.Append("N,");
                    break;
                case StopBits.One:
                    sb.Append("1,");
                    break;
                case StopBits.OnePointFive:
                    sb.Append("1.5,");
                    break;
                case StopBits.Two:
                    sb.Append("2,");
                    break;
                // A value outside the four named cases appends only the comma.
                default:
                    sb.Append(",");
                    break;
            }
            // There is no default branch here, so a handshake value outside these cases appends
            // nothing.
            switch (SelectedHandshake)
            {
                case Handshake.None:
                    sb.Append("N");
                    break;
                case Handshake.RequestToSend:
                    sb.Append("RTS");
                    break;
                case Handshake.RequestToSendXOnXOff:
                    sb.Append("RTSXO");
                    break;
                case Handshake.XOnXOff:
                    sb.Append("XO");
                    break;
            }

            this.PortSettingsSummary = sb.ToString();
        }

        private List<int> GetAvailableBaudRates(string portName)
        {
            List<int> rates = new List<int>();
            // An empty port name returns an empty list without touching any port.
            if (portName.Length > 0)
            {
                SerialPort serialPort = new SerialPort(portName);
                string[] testRates = { "75", "110", "134.5", "150", "300", "600", "1200", "1800", "2400", "4800", "7200", "9600", "14400", "19200", "38400", "56000", "128000", "115200", "57600" };
                try
                {
                    serialPort.Open();   // throws exceptions IO if the port isn't available or UnauthorizedAccess if the port is open already.
                    // Reads the non-public _commProp field of the opened stream by reflection,
                    // then reads from it the dwSettableBaud bitmask of rates the driver reports as
                    // settable.
                    object baseStream = serialPort.BaseStream.GetType().GetField("_commProp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(serialPort.BaseStream);
                    Int32 dwSettableBaud = (Int32)baseStream.GetType().GetField("dwSettableBaud", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(baseStream);

                    // Bit i of the mask selects testRates[i]; for example, bit 11 (value 2048)
                    // selects 9600. Entries that do not parse as an int, such as 134.5, are
                    // skipped even when their bit is set.
                    for (int i = 0; i < testRates.Length; i++)
                    {
                        int returnValue;
                        if (((dwSettableBaud & (1 << i)) != 0) && Int32.TryParse(testRates[i], out returnValue))
                        {
                            rates.Add(returnValue);
                        }
                    }
                }
                catch (System.IO.IOException)
                {
                    // IO and access errors, such as a missing or busy port, fall back to this
                    // fixed list.
                    rates = new List<int>() { 4800, 9600, 19200, 38400 };
                }
                catch (UnauthorizedAccessException)
                {
                    rates = new List<int>() { 4800, 9600, 19200, 38400 };
                }
                catch (Exception ex)
                {
                    // Any other error is shown, and the rates gathered so far are returned, which
                    // may be none.
                    MessageBox.Show(ex.Message, "Error determining available baud rates for " + portName);
                }
                finally
                {
                    // Runs on every path: waits 200 ms, then closes the probe port if it was
                    // opened.
                    System.Threading.Thread.Sleep(200);
                    if (serialPort.IsOpen) { serialPort.Close(); }
                }
            }
            return rates;
        }

        private void MonitorDataFrequency(bool on)
        {
            // Always stops the timer and removes the handler first, so repeated calls with true
            // never attach Tick twice and false leaves the timer fully off.
            _dataMonitor.Stop();
            _dataMonitor.IsEnabled = false;
            _dataMonitor.Tick -= _dataMonitor_Tick;
            if (on)
            {
                // The 2-second interval is also the step that _dataMonitor_Tick adds to
                // SecondsSinceLastReading.
                _dataMonitor.Interval = new TimeSpan(0, 0, 2);
                _dataMonitor.Tick += new EventHandler(_dataMonitor_Tick);
                _dataMonitor.IsEnabled = true;
                _dataMonitor.Start();
            }
        }

        private void HandleData(string readExisting)
        {
            // Any received chunk, even an empty one, resets the silence counter to zero.
            DataStatus = new Data_Status() { SecondsSinceLastReading = 0 };
            // Check if IncomingData is over 1000 chars to prevent memory bloat
            if (this.IncomingData.Length > 1000)
            {
                // Once the log exceeds 1000 characters, the chunk's length is dropped from the
                // front, or 995 when the chunk is longer than 1000. For example, a 1005-character
                // log plus a 20-character chunk drops 20 and stays at 1005; with a 1200-character
                // chunk it drops 995, leaving 10 + 1200 = 1210.
                int DeleteChars = (readExisting.Length > 1000) ? 995 : readExisting.Length;
                this.IncomingData = (this.IncomingData.Substring(DeleteChars) + readExisting); // Update the IncomingData to reflect removed characters
            }
            else
            {
                // Append the new info to the log:
                this.IncomingData += readExisting;
            }
        }

        private void UpdateListofPorts()
        {
            // Replacing the list with a new instance fires the change callback, which selects a
            // different port when needed.
            ListOfComPorts = new List<string>(SerialPort.GetPortNames());
        }
        #endregion
    }
}
