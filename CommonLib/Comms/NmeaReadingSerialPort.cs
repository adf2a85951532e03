/*
 * Wraps a serial port that receives NMEA text and exposes its settings, the received text and the
 * latest GGA status as WPF dependency properties for binding. Bytes arrive on the port's
 * DataReceived event and are queued onto the dispatcher thread. There they are added to a capped
 * IncomingData log and passed to a GPS parser, whose per-sentence events are raised again from
 * this object. Changing any Selected* property closes the port, probes the baud rates the selected
 * port supports, reopens the port if it was open and rebuilds a one-line summary. While the port
 * is open, a two-second DispatcherTimer counts the seconds since the last GGA sentence, and each
 * GGA sentence resets that count.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CommonLib.Comms
{
    /// <summary>
    /// Derives from DependencyObject, so its dependency properties must be read and written on the
    /// thread that created it; received data is therefore handled through its Dispatcher.
    /// </summary>
    public class NmeaReadingSerialPort : DependencyObject
    {
        #region Private members

        /// <summary>
        /// One port instance is reused across closes and reopens; the Selected* values are copied
        /// onto it only by SetPortSettings, when OpenPort runs.
        /// </summary>
        private SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// Runs only between MonitorNmeaGgaFrequency(true) and MonitorNmeaGgaFrequency(false); each
        /// tick adds its interval to NmeaGGAStatus.SecondsSinceLastGgaReading.
        /// </summary>
        private DispatcherTimer _ggaMonitor = new DispatcherTimer();

        #region helper

        // helper to handle our gps nmea parsing chores
        private GPS _gPS = new GPS();

        #endregion helper

        #endregion Private members

        #region Constructor

        public NmeaReadingSerialPort()
        {
            // raise event when there are serial port data received
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);

            // wire up our nmea reading event event receivers
            _gPS.GGA_NMEAEvent += new GPS.GGA_NMEAEventHandler(_gPS_GGA_NMEAEvent);
            _gPS.GSA_NMEAEvent += new GPS.GSA_NMEAEventHandler(_gPS_GSA_NMEAEvent);
            _gPS.JdGLL2_NMEAEvent += new GPS.JdGLL2_NMEAEventHandler(_gPS_JdGLL2_NMEAEvent);
            _gPS.JdBackalt_NMEAEvent += new GPS.JdBackalt_NMEAEventHandler(_gPS_JdBackalt_NMEAEvent);
            _gPS.SDDPT_NMEAEvent += new GPS.SDDPT_NMEAEventHandler(_gPS_SDDPT_NMEAEvent);

            // This is a starting list: if UpdateListofPorts finds a port and selects it,
            // ComPortsSettingsChanged replaces this list with the rates probed from that port.
            ListOfBaudRates = new List<int> { 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200 };

            // Assigning ListOfComPorts fires OnListOfComPortsPropertyChanged; with SelectedComPort
            // still at its default and at least one port found, the first port is selected. That
            // runs ComPortsSettingsChanged while the port is closed, so nothing is opened here and
            // callers must call OpenPort.
            UpdateListofPorts();

            // Needed for the case where no port is found, because then no property callback has
            // built the summary yet.
            SetPortSettingsSummary();
        }

        // track time spanned from most recent GGA message time
        private void _ggaMonitor_Tick(object sender, EventArgs e)
        {
            // A new object is assigned because setting the same reference would raise no property
            // change. Only the seconds count is copied, so FixQuality takes the GGA_Status default
            // once a tick passes with no GGA reading. Example: with the 2 s interval the count
            // goes 0, 2, 4 until the next GGA reading sets it back to 0.
            NmeaGGAStatus = new GGA_Status
            {
                SecondsSinceLastGgaReading = this.NmeaGGAStatus.SecondsSinceLastGgaReading + (int)_ggaMonitor.Interval.TotalSeconds
            };
        }

        //settings changed - refresh stuff
        private void ComPortsSettingsChanged()
        {
            System.Console.WriteLine("ComPortsSettingsChanged");
            // The open state is saved before closing, so the port is reopened only if it was open;
            // a closed port stays closed after a settings change.
            bool wasOpen = _serialPort.IsOpen;

            // Closing first means that the probe in GetAvailableBaudRates, which opens its own
            // SerialPort on the same name, runs while this instance does not hold the port.
            ClosePort();

            // Runs on every Selected* change, a baud rate change included, and the result replaces
            // the bound list; an empty SelectedComPort gives an empty list.
            ListOfBaudRates = GetAvailableBaudRates(SelectedComPort);

            // OpenPort calls SetPortSettings, so the reopened port picks up the new Selected*
            // values.
            if (wasOpen)
                OpenPort();

            // The summary is rebuilt after every settings change, whether or not the reopen
            // succeeded.
            SetPortSettingsSummary();
        }

        /// <summary>
        /// Keeps SelectedComPort valid when the port list changes: if a non-empty list lacks it,
        /// the first entry is chosen, which in turn runs ComPortsSettingsChanged. An empty list
        /// leaves the selection as it is.
        /// </summary>
        private void ListOfComPortsPropertyChanged()
        {
            if (ListOfComPorts.Count > 0)
            {
                if (!ListOfComPorts.Contains(SelectedComPort))
                {
                    SelectedComPort = ListOfComPorts[0];
                }
            }
        }

        //receive a GGA reading from our gps handler and raise our own message event
        private void _gPS_GGA_NMEAEvent(object sender, NmeaGGAReading nmeaReading)
        {
            // Local state is updated before the public event is raised, so subscribers reading
            // CurrentNmeaString or NmeaGGAStatus see this reading.
            ParseNmeaGGAReading(nmeaReading);

            // Skipped when there are no subscribers; the sender passed on is this object, not the
            // parser.
            if (GGA_NMEAEvent != null)
                GGA_NMEAEvent(this, nmeaReading);
        }

        /// <summary>
        /// Passed on unchanged; no local state is updated for GSA or SDDPT readings.
        /// </summary>
        private void _gPS_GSA_NMEAEvent(object sender, NmeaGSAReading nmeaReading)
        {
            if (GSA_NMEAEvent != null)
                GSA_NMEAEvent(this, nmeaReading);
        }

        private void _gPS_SDDPT_NMEAEvent(object sender, NmeaSDDPTReading nmeaReading)
        {
            if (SDDPT_NMEAEvent != null)
                SDDPT_NMEAEvent(this, nmeaReading);
        }

        /// <summary>
        /// Calls the local parse hook before passing the reading on, in the same order as for GGA.
        /// </summary>
        private void _gPS_JdGLL2_NMEAEvent(object sender, NmeaJdGLL2Reading nmeaReading)
        {
            ParseNmeaJdGLL2Reading(nmeaReading);

            if (JdGLL2_NMEAEvent != null)
                JdGLL2_NMEAEvent(this, nmeaReading);
        }

        private void _gPS_JdBackalt_NMEAEvent(object sender, NmeaJdBackaltReading nmeaReading)
        {
            ParseNmeaJdBackaltReading(nmeaReading);

            if (JdBackalt_NMEAEvent != null)
                JdBackalt_NMEAEvent(this, nmeaReading);
        }

        /// <summary>
        /// SerialPort raises DataReceived on a worker thread, so the read and the handling are
        /// queued to the dispatcher thread that owns the dependency properties. BeginInvoke returns
        /// at once, so the worker thread does not wait, and chunks queued at the same priority run
        /// in the order they were queued.
        /// </summary>
        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(() =>
            {
                // Checked again inside the queued delegate because ClosePort may run between the
                // event and the dispatcher executing it.
                if (_serialPort.IsOpen)
                {
                    // ReadExisting returns whatever characters are buffered: part of a sentence,
                    // several sentences, or nothing if an earlier queued call has already emptied
                    // the buffer.
                    HandleData(_serialPort.ReadExisting());
                }
            }));
        }

        #endregion Constructor

        #region Dependency Api

        public delegate void GGA_NMEAEventHandler(object sender, NmeaGGAReading nmeaReading);

        public delegate void GSA_NMEAEventHandler(object sender, NmeaGSAReading nmeaReading);

        public delegate void JdBackalt_NMEAEventHandler(object sender, NmeaJdBackaltReading nmeaReading);

        public delegate void JdGLL2_NMEAEventHandler(object sender, NmeaJdGLL2Reading nmeaReading);

        /// <summary>
        /// Gives the lambda passed to Dispatcher.BeginInvoke a concrete delegate type.
        /// </summary>
        public delegate void NoArgDelegate();

        public delegate void SDDPT_NMEAEventHandler(object sender, NmeaSDDPTReading nmeaReading);

        public List<string> ListOfComPorts
        {
            get { return (List<string>)GetValue(ListOfComPortsProperty); }
            set { SetValue(ListOfComPortsProperty, value); }
        }
        /// <summary>
        /// A dependency property callback fires only when the new value differs by reference, so
        /// adding items to the existing list does not rerun the selection logic; a new list must be
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ListOfComPortsProperty =
            DependencyProperty.Register("ListOfComPorts", typeof(List<string>), typeof(NmeaReadingSerialPort),
            new FrameworkPropertyMetadata(null, OnListOfComPortsPropertyChanged));
        public static void OnListOfComPortsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NmeaReadingSerialPort nrsp = (NmeaReadingSerialPort)d;
            nrsp.ListOfComPortsPropertyChanged();
        }

        ///Baud Rate", "Data Bits", "Parity Bits", "Stop Bits", and "Flow Control
        public List<int> ListOfBaudRates
        {
            get { return (List<int>)GetValue(ListOfBaudRatesProperty); }
            set { SetValue(ListOfBaudRatesProperty, value); }
        }
        /// <summary>
        /// Has no change callback, so replacing this list does not change SelectedBaudRate, and the
        /// selected rate may be missing from the list.
        /// </summary>
        public static readonly DependencyProperty ListOfBaudRatesProperty =
            DependencyProperty.Register("ListOfBaudRates", typeof(List<int>), typeof(NmeaReadingSerialPort),
            new UIPropertyMetadata((PropertyChangedCallback)null));

        public List<int> ListOfDataBits
        {
            get { return (List<int>)GetValue(ListOfDataBitsProperty); }
            set { SetValue(ListOfDataBitsProperty, value); }
        }
        /// <summary>
        /// A reference-type default in metadata is a single instance shared by every
        /// NmeaReadingSerialPort until a caller assigns its own list.
        /// </summary>
        public static readonly DependencyProperty ListOfDataBitsProperty =
            DependencyProperty.Register("ListOfDataBits", typeof(List<int>), typeof(NmeaReadingSerialPort),
            new UIPropertyMetadata(new List<int> { 7, 8 }));

        public List<Parity> ListOfParitys
        {
            get { return (List<Parity>)GetValue(ListOfParitysProperty); }
            set { SetValue(ListOfParitysProperty, value); }
        }
        public static readonly DependencyProperty ListOfParitysProperty =
            DependencyProperty.Register("ListOfParitys", typeof(List<Parity>), typeof(NmeaReadingSerialPort),
            new UIPropertyMetadata(new List<Parity> { Parity.Even, Parity.Mark, Parity.None, Parity.Odd, Parity.Space }));

        public List<StopBits> ListOfStopBits
        {
            get { return (List<StopBits>)GetValue(ListOfStopBitsProperty); }
            set { SetValue(ListOfStopBitsProperty, value); }
        }
        public static readonly DependencyProperty ListOfStopBitsProperty =
            DependencyProperty.Register("ListOfStopBits", typeof(List<StopBits>), typeof(NmeaReadingSerialPort),
            new UIPropertyMetadata(new List<StopBits> { StopBits.None, StopBits.One, StopBits.OnePointFive, StopBits.Two }));

        public List<Handshake> ListOfHandshakes
        {
            get { return (List<Handshake>)GetValue(ListOfHandshakesProperty); }
            set { SetValue(ListOfHandshakesProperty, value); }
        }
        public static readonly DependencyProperty ListOfHandshakesProperty =
            DependencyProperty.Register("ListOfHandshakes", typeof(List<Handshake>), typeof(NmeaReadingSerialPort),
            new UIPropertyMetadata(new List<Handshake> { Handshake.None, Handshake.RequestToSend, Handshake.RequestToSendXOnXOff, Handshake.XOnXOff }));

        public string SelectedComPort
        {
            get { return (string)GetValue(SelectedComPortProperty); }
            set { SetValue(SelectedComPortProperty, value); }
        }
        /// <summary>
        /// Every Selected* property uses ComPortsSettingsChanged as its callback, so each separate
        /// change closes the port, probes it and may reopen it.
        /// </summary>
        public static readonly DependencyProperty SelectedComPortProperty =
            DependencyProperty.Register("SelectedComPort", typeof(string), typeof(NmeaReadingSerialPort),
            new FrameworkPropertyMetadata("", OnSelectedComPortPropertyChanged));
        public static void OnSelectedComPortPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NmeaReadingSerialPort nrsp = (NmeaReadingSerialPort)d;
            nrsp.ComPortsSettingsChanged();
        }

        public int SelectedBaudRate
        {
            get { return (int)GetValue(SelectedBaudRateProperty); }
            set { SetValue(SelectedBaudRateProperty, value); }
        }
        /// <summary>
        /// The default of 9600 reaches the port only when OpenPort runs SetPortSettings.
        /// </summary>
        public static readonly DependencyProperty SelectedBaudRateProperty =
            DependencyProperty.Register("SelectedBaudRate", typeof(int), typeof(NmeaReadingSerialPort),
            new FrameworkPropertyMetadata(9600, OnSelectedBaudRatePropertyChanged));
        public static void OnSelectedBaudRatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NmeaReadingSerialPort nrsp = (NmeaReadingSerialPort)d;
            nrsp.ComPortsSettingsChanged();
        }

        public int SelectedDataBits
        {
            get { return (int)GetValue(SelectedDataBitsProperty); }
            set { SetValue(SelectedDataBitsProperty, value); }
        }
        public static readonly DependencyProperty SelectedDataBitsProperty =
            DependencyProperty.Register("SelectedDataBits", typeof(int), typeof(NmeaReadingSerialPort),
            new FrameworkPropertyMetadata(8, OnSelectedDataBitsPropertyChanged));
        public static void OnSelectedDataBitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NmeaReadingSerialPort nrsp = (NmeaReadingSerialPort)d;
            nrsp.ComPortsSettingsChanged();
        }

        public Parity SelectedParity
        {
            get { return (Parity)GetValue(SelectedParityProperty); }
            set { SetValue(SelectedParityProperty, value); }
        }
        public static readonly DependencyProperty SelectedParityProperty =
            DependencyProperty.Register("SelectedParity", typeof(Parity), typeof(NmeaReadingSerialPort),
            new FrameworkPropertyMetadata(Parity.None, OnSelectedParityPropertyChanged));
        public static void OnSelectedParityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NmeaReadingSerialPort nrsp = (NmeaReadingSerialPort)d;
            nrsp.ComPortsSettingsChanged();
        }

        public StopBits SelectedStopBits
        {
            get { return (StopBits)GetValue(SelectedStopBitsProperty); }
            set { SetValue(SelectedStopBitsProperty, value); }
        }
        public static readonly DependencyProperty SelectedStopBitsProperty =
            DependencyProperty.Register("SelectedStopBits", typeof(StopBits), typeof(NmeaReadingSerialPort),
            new FrameworkPropertyMetadata(StopBits.One, OnSelectedStopBitsPropertyChanged));
        public static void OnSelectedStopBitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NmeaReadingSerialPort nrsp = (NmeaReadingSerialPort)d;
            nrsp.ComPortsSettingsChanged();
        }

        public Handshake SelectedHandshake
        {
            get { return (Handshake)GetValue(SelectedHandshakeProperty); }
            set { SetValue(SelectedHandshakeProperty, value); }
        }
        public static readonly DependencyProperty SelectedHandshakeProperty =
            DependencyProperty.Register("SelectedHandshake", typeof(Handshake), typeof(NmeaReadingSerialPort),
            new FrameworkPropertyMetadata(Handshake.None, OnSelectedHandshakePropertyChanged));
        public static void OnSelectedHandshakePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NmeaReadingSerialPort nrsp = (NmeaReadingSerialPort)d;
            nrsp.ComPortsSettingsChanged();
        }

        public GGA_Status NmeaGGAStatus
        {
            get { return (GGA_Status)GetValue(NmeaGGAStatusProperty); }
            set { SetValue(NmeaGGAStatusProperty, value); }
        }
        /// <summary>
        /// The default instance is shared; this class always assigns a new GGA_Status instead of
        /// changing the current one.
        /// </summary>
        public static readonly DependencyProperty NmeaGGAStatusProperty =
            DependencyProperty.Register("NmeaGGAStatus", typeof(GGA_Status), typeof(NmeaReadingSerialPort),
            new UIPropertyMetadata(new GGA_Status()));

        public string IncomingData
        {
            get { return (string)GetValue(IncomingDataProperty); }
            set { SetValue(IncomingDataProperty, value); }
        }
        /// <summary>
        /// Raw received text, which HandleData keeps to about 1000 characters plus the newest
        /// chunk.
        /// </summary>
        public static readonly DependencyProperty IncomingDataProperty =
            DependencyProperty.Register("IncomingData", typeof(string), typeof(NmeaReadingSerialPort),
            new UIPropertyMetadata(string.Empty));

        public NmeaGGAReading CurrentNmeaString
        {
            get { return (NmeaGGAReading)GetValue(CurrentNmeaStringProperty); }
            set { SetValue(CurrentNmeaStringProperty, value); }
        }
        /// <summary>
        /// Holds the latest GGA reading object; only ParseNmeaGGAReading sets it.
        /// </summary>
        public static readonly DependencyProperty CurrentNmeaStringProperty =
            DependencyProperty.Register("CurrentNmeaString", typeof(NmeaGGAReading), typeof(NmeaReadingSerialPort),
            new UIPropertyMetadata((PropertyChangedCallback)null));

        public string PortSettingsSummary
        {
            get { return (string)GetValue(PortSettingsSummaryProperty); }
            set { SetValue(PortSettingsSummaryProperty, value); }
        }
        /// <summary>
        /// Comma-separated settings built by SetPortSettingsSummary, for example
        /// "COM3,9600,8,N,1,N".
        /// </summary>
        public static readonly DependencyProperty PortSettingsSummaryProperty =
            DependencyProperty.Register("PortSettingsSummary", typeof(string), typeof(NmeaReadingSerialPort),
            new UIPropertyMetadata(string.Empty));

        #endregion Dependency Api

        /// <summary>
        /// Read straight from the underlying port; this is not a dependency property, so bindings
        /// are not told when it changes.
        /// </summary>
        public bool IsOpen { get { return _serialPort.IsOpen; } }

        /// <summary>
        /// Raised again from the parser's events, with this object as sender.
        /// </summary>
        public event GGA_NMEAEventHandler GGA_NMEAEvent;

        public event GSA_NMEAEventHandler GSA_NMEAEvent;

        public event JdGLL2_NMEAEventHandler JdGLL2_NMEAEvent;

        public event JdBackalt_NMEAEventHandler JdBackalt_NMEAEvent;

        public event SDDPT_NMEAEventHandler SDDPT_NMEAEvent;

        public void ClosePort()
        {
            if (!_serialPort.IsOpen) return;

            try
            {
                // Discards unread received bytes so they are not read after a reopen.
                _serialPort.DiscardInBuffer();
                // Re-registers the base stream for finalization, which undoes the
                // GC.SuppressFinalize in OpenPort, before Close disposes of the stream.
                GC.ReRegisterForFinalize(_serialPort.BaseStream);
                _serialPort.Close();
                // Blocks the calling thread for 200 ms, which holds up the dispatcher when called
                // from the UI.
                Thread.Sleep(200);
                // Reached only if nothing above threw, so after an exception the timer keeps
                // counting.
                MonitorNmeaGgaFrequency(false);
            }
            catch (Exception ex)
            {
                // Failures are shown in a message box and swallowed; there is no return value, and
                // IsOpen shows the outcome.
                MessageBox.Show("Tarnation, Running Yolk! Infernal ClosePort Error: " + ex.Message);
            }
        }

        public void OpenPort()
        {
            // Returns before applying any settings, so new settings reach an open port only when
            // ComPortsSettingsChanged closes it first.
            if (_serialPort.IsOpen) return;

            // If one setter throws, SetPortSettings reports the error and returns normally, and
            // the Open below still goes ahead with whatever settings were applied.
            SetPortSettings();

            try
            {
                _serialPort.Open();
                // Stops the base stream from being finalized while the port is open; ClosePort
                // reverses this.
                GC.SuppressFinalize(_serialPort.BaseStream);
                // Starts the two-second timer; the seconds count goes on from its current value
                // until a GGA reading sets it to 0.
                MonitorNmeaGgaFrequency(true);
            }
            catch (UnauthorizedAccessException UnAuthAccess)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (UnauthorizedAccessException): " + UnAuthAccess.Message);
            }
            catch (ArgumentOutOfRangeException ArgOutOfRg)
            {
                // ArgumentOutOfRangeException must be caught before ArgumentException because it
                // derives from it; the compiler rejects the reverse order.
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (ArgumentOutOfRangeException): " + ArgOutOfRg.Message);
            }
            catch (ArgumentException ArgEx)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (ArgumentException): " + ArgEx.Message);
            }
            catch (System.IO.IOException IOEx)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (IOException): " + IOEx.Message);
            }
            catch (InvalidOperationException InvalidOp)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (InvalidOperationException): " + InvalidOp.Message);
            }
            catch (Exception ex)
            {
                // On any failure a message box is shown, the port stays closed and the timer is
                // not started.
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error: " + ex.Message);
            }
        }

        public bool ComPortExists(string portName)
        {
            // Asks the system for its current port names on each call, so the answer can differ
            // from ListOfComPorts, which only UpdateListofPorts fills.
            return SerialPort.GetPortNames().Contains(portName);
        }

        #region Private Methods

        public void Write(string data)
        {
            // Data written while the port is closed is dropped without notice.
            if (!_serialPort.IsOpen) return;
            _serialPort.Write(data);
        }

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
                // The settings after the one that failed keep their earlier values on the port.
                MessageBox.Show("There was an error when attemptimg to apply port settings:" + Environment.NewLine + Environment.NewLine + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Builds the summary in the order name, baud rate, data bits, parity, stop bits,
        /// handshake, from the current Selected* values.
        /// </summary>
        private void SetPortSettingsSummary()
        {
            StringBuilder psSum = new StringBuilder();

            psSum.Append(SelectedComPort + ",");
            psSum.Append(SelectedBaudRate + ",");
            psSum.Append(SelectedDataBits + ",");
            // Parity is cut to the first letter of its enum name: Even E, Mark M, None N, Odd O,
            // Space S.
            psSum.Append(SelectedParity.ToString().Substring(0, 1) + ",");

            switch (SelectedStopBits)
            {
                case StopBits.None:
                    psSum.Append("N,");
                    break;

                case StopBits.One:
                    psSum.Append("1,");
                    break;

                case StopBits.OnePointFive:
                    psSum.Append("1.5,");
                    break;

                case StopBits.Two:
                    psSum.Append("2,");
                    break;

                // A value outside the four named members adds only the separator.
                default:
                    psSum.Append(",");
                    break;
            }

            // There is no default branch, so an undefined handshake adds nothing after the last
            // comma.
            switch (SelectedHandshake)
            {
                case Handshake.None:
                    psSum.Append("N");
                    break;

                case Handshake.RequestToSend:
                    psSum.Append("RTS");
                    break;

                case Handshake.RequestToSendXOnXOff:
                    psSum.Append("RTSXO");
                    break;

                case Handshake.XOnXOff:
                    psSum.Append("XO");
                    break;
            }

            PortSettingsSummary = psSum.ToString();
        }

        /// <summary>
        /// Finds which rates the named port supports by opening it and reading a bit mask from
        /// non-public fields of its base stream through reflection.
        /// </summary>
        private List<int> GetAvailableBaudRates(string portName)
        {
            List<int> availableBaudRates = new List<int>();

            // An empty name returns an empty list without opening any port.
            if (portName.Length > 0)
            {
                SerialPort _tempSerialPort = new SerialPort(portName);

                // The order matters: bit i of the mask selects baudRates[i], so index 0 matches
                // bit 0.
                string[] baudRates = new string[] { "75", "110", "134.5", "150", "300", "600", "1200", "1800", "2400", "4800", "7200", "9600",
				                                         "14400", "19200", "38400", "56000", "128000", "115200", "57600" };

                try
                {
                    _tempSerialPort.Open();

                    // Reads the private _commProp field of the stream's runtime type and then that
                    // value's dwSettableBaud field, so it depends on the framework's internal
                    // field names.
                    var readObject = _tempSerialPort.BaseStream.GetType().GetField("_commProp",
                                                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_tempSerialPort.BaseStream);

                    int baudRatescapabilitie = (int)readObject.GetType().GetField("dwSettableBaud", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(readObject);

                    // Example: a mask with bits 0, 2 and 11 set gives 75 and 9600. Bit 2 maps to
                    // "134.5", which int.TryParse rejects, so it is skipped.
                    for (int i = 0; i < baudRates.Length; i++)
                    {
                        int nRate;
                        if (((baudRatescapabilitie >> i) & 1) == 1)
                        {
                            if (int.TryParse(baudRates[i], out nRate))
                            {
                                availableBaudRates.Add(nRate);
                            }
                        }
                    }
                }
                catch (System.IO.IOException)
                {
                    // port is opened so we can't determine what baud rates are available; return default values
                    availableBaudRates = new List<int> { 4800, 9600, 19200, 38400 };
                }
                catch (UnauthorizedAccessException)
                {
                    // port is opened so we can't determine what baud rates are available; return default values
                    availableBaudRates = new List<int> { 4800, 9600, 19200, 38400 };
                }
                catch (Exception ex)
                {
                    // Other failures show a message and return whatever rates were added before
                    // the exception, which may be none.
                    MessageBox.Show(ex.Message, "Error determining available baud rates for " + portName);
                }
                finally
                {
                    // Waits 200 ms before closing, on the error paths too; the probe port is
                    // always closed if it was opened.
                    Thread.Sleep(200);
                    if (_tempSerialPort.IsOpen)
                        _tempSerialPort.Close();
                }
            }

            return availableBaudRates;
        }

        /// <summary>
        /// This is used to monitor how often our serial port GPS device sends out a GGA sentence and
        /// also used to indicate FixQuality back to the user if no GGA sentence is received
        /// </summary>
        private void MonitorNmeaGgaFrequency(bool on)
        {
            // always stop, disable and remove our tick event first...
            _ggaMonitor.Stop();
            // Stopping and removing the handler first means repeated calls with true never attach
            // it twice, and restarting makes the next tick a full interval away.
            _ggaMonitor.IsEnabled = false;
            _ggaMonitor.Tick -= _ggaMonitor_Tick;

            if (on)
            {
                // if we're turning on monitoring, start it up and listen for GGA messages
                _ggaMonitor.Interval = new TimeSpan(0, 0, 2); //2 sec
                _ggaMonitor.Tick += _ggaMonitor_Tick;
                _ggaMonitor.IsEnabled = true;
                _ggaMonitor.Start();
            }
        }

        /// <summary>
        /// Anytime new gps data arrives, our serialport will call this function...
        /// </summary>
        private void HandleData(string readExisting)
        {
            // Keeps IncomingData bounded: once it is over 1000 characters, as many leading
            // characters are dropped as arrive, at most 995. Example: a 1005-character log and a
            // 20-character chunk drop 20 and add 20, staying at 1005; a 1500-character chunk drops
            // 995 and adds 1500. Substring stays in range because keepChars is never above 1000
            // while the log is longer than that.
            if (IncomingData.Length > 1000)
            {
                int keepChars = readExisting.Length > 1000 ? 995 : readExisting.Length;
                IncomingData = IncomingData.Substring(keepChars) + readExisting;
            }
            else
            {
                IncomingData += readExisting;
            }

            // move what we have received so far into our GPS reader for later processing when we have a full line's worth...
            _gPS.AddData(readExisting);
        }

        private void ParseNmeaGGAReading(NmeaGGAReading nmeaReading)
        {
            // Runs for each GGA reading before the public event is raised.
            CurrentNmeaString = nmeaReading;

            // FixQuality comes from the parser's reading of the GGA quality field and the seconds
            // count starts again at 0; the monitor is then restarted, so the next tick is two
            // seconds after this reading.
            NmeaGGAStatus = new GGA_Status
            {
                FixQuality = _gPS.GetFixQuality(CurrentNmeaString.GpsQuality),
                SecondsSinceLastGgaReading = 0
            };

            // GGA serial messages sent, so monitor frequency to detect lack of timely delivery
            MonitorNmeaGgaFrequency(true);
        }

        private void ParseNmeaJdGLL2Reading(NmeaJdGLL2Reading nmeaReading)
        {
        }

        private void ParseNmeaJdBackaltReading(NmeaJdBackaltReading nmeaReading)
        {
        }

        private void UpdateListofPorts()
        {
            // A new list always fires the change callback, which may change SelectedComPort.
            ListOfComPorts = new List<string>(SerialPort.GetPortNames());
        }

        #endregion Private Methods
    }
}
