/*
 * Wraps one serial port as a WPF dependency object, so that a settings screen can bind to the port
 * choices, the selected values and a status summary. Any change to a selected setting closes the
 * port, probes the baud rates the chosen port supports, reopens the port if it was open and
 * rebuilds the summary string. Incoming text is marshalled to the dispatcher thread and kept in a
 * short rolling window. It is also passed to a DualEm21 parser, whose parsed strings become
 * PdlmReading events. A dispatcher timer counts the seconds since the last parsed string, and each
 * parsed string restarts that count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace CommonLib.Comms
{
    public class DualEm21SerialPort : DependencyObject
    {

        /// <summary>
        /// Used to wrap the anonymous method that _serialPort_DataReceived posts to the dispatcher.
        /// </summary>
        public delegate void NoArgDelegate();
        /// <summary>
        /// Signature of PdlmReadingEvent; the reading carries two or four value pairs depending on
        /// DualEmType.
        /// </summary>
        public delegate void PdlmReadingEventHandler(object sender, PdlmReading nmeaReading);
        /// <summary>
        /// Raised on the dispatcher thread once a complete reading has been put together in
        /// ParsePdlmString.
        /// </summary>
        public event PdlmReadingEventHandler PdlmReadingEvent;

        #region Members
        /// <summary>
        /// A single SerialPort instance is reused for every open and close; SetPortSettings copies
        /// the selected values onto it just before each Open.
        /// </summary>
        private SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// Created on the constructing thread, so its Tick runs on that thread's dispatcher, the
        /// same thread that owns the dependency properties.
        /// </summary>
        private DispatcherTimer _ggaMonitor = new DispatcherTimer();
        
        /// <summary>
        /// Parser that receives the raw text from HandleData and calls back through PdlmStringEvent
        /// for each string it accepts.
        /// </summary>
        private DualEm21 _dualEm21 = new DualEm21();
        #endregion Members


        #region Constructor
        /// <summary>
        /// The order of steps matters here. UpdateListofPorts fires the ListOfComPorts callback,
        /// which selects the first port because the default selection "" is not in the list. That
        /// selection triggers ComPortsSettingsChanged, which replaces the baud list set just above
        /// with the rates probed from that port. With no ports installed the fixed list stays. The
        /// port is never opened here.
        /// </summary>
        public DualEm21SerialPort(int dualEmType) 
        {
            DualEmType = dualEmType;

            _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);

            _dualEm21.PdlmStringEvent += new DualEm21.PDLM_EventHandler(_dualEm21_PdlmStringEvent);

            //Set the list of baudrates
            ListOfBaudRates = new List<int>() { 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200};

            //Obtain the list of comports currently installed.
            UpdateListofPorts();
            SetPortSettingsSummary();
        }



        #endregion Constructors

        /// <summary>
        /// Adds the timer interval (2 seconds, as set in MonitorNmeaGgaFrequency) on each tick, so
        /// after three ticks with no data the count reads 6. A new PDLM_Status instance is assigned
        /// rather than mutating the old one, so the property itself receives a new value.
        /// </summary>
        void _ggaMonitor_Tick(object sender, EventArgs e)
        {
            //Track the number of seconds since the last reading.
            PdlmStatus = new PDLM_Status() { SecondsSinceLastReading = PdlmStatus.SecondsSinceLastReading + (int)_ggaMonitor.Interval.TotalSeconds };
        }


        #region ComPortSettings

        /// <summary>
        /// Every Selected* callback ends up here. The port is closed first because
        /// GetAvailableBaudRates opens its own SerialPort on the same port name, which would fail
        /// while _serialPort held it. The open state is captured beforehand so that a port that was
        /// closed stays closed.
        /// </summary>
        private void ComPortsSettingsChanged()
        {
            System.Console.WriteLine("ComPortsSettingsChanged");
            bool wasPortOpen = _serialPort.IsOpen;
            ClosePort();
             
            ListOfBaudRates = GetAvailableBaudRates(SelectedComPort);

            if (wasPortOpen)
                OpenPort();

            SetPortSettingsSummary();
        }

        /// <summary>
        /// Keeps SelectedComPort valid after the port list is replaced. An empty list leaves the
        /// selection unchanged, and a selection that is still present is not touched, so no extra
        /// settings change is fired.
        /// </summary>
        private void ListOfComPortsPropertyChanged()
        {
            if (ListOfComPorts.Count > 0 && !ListOfComPorts.Contains(SelectedComPort))
                SelectedComPort = ListOfComPorts[0];
        }

        #endregion ComPortSettings


        #region Properties

        /// <summary>
        /// Names reported by SerialPort.GetPortNames at the last UpdateListofPorts call. Assign a
        /// new list to refresh it, because changing the existing list in place does not run the
        /// callback.
        /// </summary>
        public List<string> ListOfComPorts
        {
            get { return (List<string>)GetValue(ListOfComPortsProperty); }
            set { SetValue(ListOfComPortsProperty, value); }
        }
        public static readonly DependencyProperty ListOfComPortsProperty =
            DependencyProperty.Register("ListOfComPorts", typeof(List<string>), typeof(DualEm21SerialPort),
                new FrameworkPropertyMetadata(null,
                    new PropertyChangedCallback(OnListOfComPortsPropertyChanged)));
        public static void OnListOfComPortsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DualEm21SerialPort)d).ListOfComPortsPropertyChanged();
        }

        /// <summary>
        /// Starts as the fixed list from the constructor and is replaced by the probed rates
        /// whenever a setting changes.
        /// </summary>
        public List<int> ListOfBaudRates
        {
            get { return (List<int>)GetValue(ListOfBaudRatesProperty); }
            set { SetValue(ListOfBaudRatesProperty, value); }
        }
        public static readonly DependencyProperty ListOfBaudRatesProperty =
            DependencyProperty.Register("ListOfBaudRates", typeof(List<int>), typeof(DualEm21SerialPort),
                new UIPropertyMetadata(null));

        public List<int> ListOfDataBits
        {
            get { return (List<int>)GetValue(ListOfDataBitsProperty); }
            set { SetValue(ListOfDataBitsProperty, value); }
        }
        public static readonly DependencyProperty ListOfDataBitsProperty =
            DependencyProperty.Register("ListOfDataBits", typeof(List<int>), typeof(DualEm21SerialPort),
                new UIPropertyMetadata(new List<int>() { 7, 8 }));

        public List<Parity> ListOfParitys
        {
            get { return (List<Parity>)GetValue(ListOfParitysProperty); }
            set { SetValue(ListOfParitysProperty, value); }
        }
        public static readonly DependencyProperty ListOfParitysProperty =
            DependencyProperty.Register("ListOfParitys", typeof(List<Parity>), typeof(DualEm21SerialPort),
                new UIPropertyMetadata(new List<Parity>()
                {
                    Parity.Even,
                    Parity.Mark,
                    Parity.None,
                    Parity.Odd,
                    Parity.Space
                }));

        public List<StopBits> ListOfStopBits
        {
            get { return (List<StopBits>)GetValue(ListOfStopBitsProperty); }
            set { SetValue(ListOfStopBitsProperty, value); }
        }
        public static readonly DependencyProperty ListOfStopBitsProperty =
            DependencyProperty.Register("ListOfStopBits", typeof(List<StopBits>), typeof(DualEm21SerialPort),
                new UIPropertyMetadata(new List<StopBits>()
                {
                    StopBits.None,
                    StopBits.One,
                    StopBits.OnePointFive,
                    StopBits.Two
                }));

        public List<Handshake> ListOfHandshakes
        {
            get { return (List<Handshake>)GetValue(ListOfHandshakesProperty); }
            set { SetValue(ListOfHandshakesProperty, value); }
        }
        public static readonly DependencyProperty ListOfHandshakesProperty =
            DependencyProperty.Register("ListOfHandshakes", typeof(List<Handshake>), typeof(DualEm21SerialPort),
                new UIPropertyMetadata(new List<Handshake>()
                {
                    Handshake.None,
                    Handshake.RequestToSend,
                    Handshake.RequestToSendXOnXOff,
                    Handshake.XOnXOff
                }));

        /// <summary>
        /// Defaults to the empty string, which GetAvailableBaudRates treats as "no port" and
        /// answers with an empty rate list.
        /// </summary>
        public string SelectedComPort
        {
            get { return (string)GetValue(SelectedComPortProperty); }
            set { SetValue(SelectedComPortProperty, value); }
        }
        public static readonly DependencyProperty SelectedComPortProperty =
            DependencyProperty.Register("SelectedComPort", typeof(string), typeof(DualEm21SerialPort),
                new FrameworkPropertyMetadata("",
                    new PropertyChangedCallback(OnSelectedComPortPropertyChanged)));
        public static void OnSelectedComPortPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DualEm21SerialPort)d).ComPortsSettingsChanged();
        }


        /// <summary>
        /// Changing this, like each Selected* property below, runs ComPortsSettingsChanged and so
        /// closes and may reopen the port.
        /// </summary>
        public int SelectedBaudRate
        {
            get { return (int)GetValue(SelectedBaudRateProperty); }
            set { SetValue(SelectedBaudRateProperty, value); }
        }
        public static readonly DependencyProperty SelectedBaudRateProperty =
            DependencyProperty.Register("SelectedBaudRate", typeof(int), typeof(DualEm21SerialPort),
                new FrameworkPropertyMetadata(9600,
                    new PropertyChangedCallback(OnSelectedBaudRatePropertyChanged)));
        public static void OnSelectedBaudRatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DualEm21SerialPort)d).ComPortsSettingsChanged();
        }

        public int SelectedDataBits
        {
            get { return (int)GetValue(SelectedDataBitsProperty); }
            set { SetValue(SelectedDataBitsProperty, value); }
        }
        public static readonly DependencyProperty SelectedDataBitsProperty =
            DependencyProperty.Register("SelectedDataBits", typeof(int), typeof(DualEm21SerialPort),
                new FrameworkPropertyMetadata(8,
                    new PropertyChangedCallback(OnSelectedDataBitsPropertyChanged)));
        public static void OnSelectedDataBitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DualEm21SerialPort)d).ComPortsSettingsChanged();
        }

        public Parity SelectedParity
        {
            get { return (Parity)GetValue(SelectedParityProperty); }
            set { SetValue(SelectedParityProperty, value); }
        }
        public static readonly DependencyProperty SelectedParityProperty =
            DependencyProperty.Register("SelectedParity", typeof(Parity), typeof(DualEm21SerialPort),
                new FrameworkPropertyMetadata(Parity.None,
                    new PropertyChangedCallback(OnSelectedParityPropertyChanged)));
        public static void OnSelectedParityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DualEm21SerialPort)d).ComPortsSettingsChanged();
        }

        public StopBits SelectedStopBits
        {
            get { return (StopBits)GetValue(SelectedStopBitsProperty); }
            set { SetValue(SelectedStopBitsProperty, value); }
        }
        public static readonly DependencyProperty SelectedStopBitsProperty =
            DependencyProperty.Register("SelectedStopBits", typeof(StopBits), typeof(DualEm21SerialPort),
                new FrameworkPropertyMetadata(StopBits.One,
                    new PropertyChangedCallback(OnSelectedStopBitsPropertyChanged)));
        public static void OnSelectedStopBitsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DualEm21SerialPort)d).ComPortsSettingsChanged();
        }

        public Handshake SelectedHandshake
        {
            get { return (Handshake)GetValue(SelectedHandshakeProperty); }
            set { SetValue(SelectedHandshakeProperty, value); }
        }
        public static readonly DependencyProperty SelectedHandshakeProperty =
            DependencyProperty.Register("SelectedHandshake", typeof(Handshake), typeof(DualEm21SerialPort),
                new FrameworkPropertyMetadata(Handshake.None,
                    new PropertyChangedCallback(OnSelectedHandshakePropertyChanged)));
        public static void OnSelectedHandshakePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DualEm21SerialPort)d).ComPortsSettingsChanged();
        }

        /// <summary>
        /// Set once by the constructor. A value of 1 means each parsed string is a full reading,
        /// and any other value means readings are built from two strings.
        /// </summary>
        private int DualEmType { get; set; }

        /// <summary>
        /// SecondsSinceLastReading grows with each timer tick and is reset to 0 when
        /// ParsePdlmString completes a reading.
        /// </summary>
        public PDLM_Status PdlmStatus
        {
            get { return (PDLM_Status)GetValue(PdlmStatusProperty); }
            set { SetValue(PdlmStatusProperty, value); }
        }
        public static readonly DependencyProperty PdlmStatusProperty =
            DependencyProperty.Register("PdlmStatus", typeof(PDLM_Status), typeof(DualEm21SerialPort),
                new UIPropertyMetadata(new PDLM_Status()));

        /// <summary>
        /// Rolling copy of the received text for display, trimmed in HandleData to roughly the last
        /// thousand characters.
        /// </summary>
        public string IncomingData
        {
            get { return (string)GetValue(IncomingDataProperty); }
            set { SetValue(IncomingDataProperty, value); }
        }
        public static readonly DependencyProperty IncomingDataProperty =
            DependencyProperty.Register("IncomingData", typeof(string), typeof(DualEm21SerialPort),
                new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Holds the first string of a two-string reading until its partner with the same
        /// MessageTime arrives.
        /// </summary>
        public PdlmString CurrentPdlmString
        {
            get { return (PdlmString)GetValue(CurrentPdlmStringProperty); }
            set { SetValue(CurrentPdlmStringProperty, value); }
        }
        public static readonly DependencyProperty CurrentPdlmStringProperty =
            DependencyProperty.Register("CurrentNmeaString", typeof(PdlmString), typeof(DualEm21SerialPort),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Compact text such as "COM3,9600,8,N,1,N", built by SetPortSettingsSummary.
        /// </summary>
        public string PortSettingsSummary
        {
            get { return (string)GetValue(PortSettingsSummaryProperty); }
            set { SetValue(PortSettingsSummaryProperty, value); }
        }
        public static readonly DependencyProperty PortSettingsSummaryProperty =
            DependencyProperty.Register("PortSettingsSummary", typeof(string), typeof(DualEm21SerialPort),
                new UIPropertyMetadata(string.Empty));

        #endregion Properties


        #region PublicPortControl

        /// <summary>
        /// Determine if the com port is currenlty open.
        /// </summary>
        public bool IsOpen
        {
            get { return _serialPort.IsOpen; }
        }

        /// <summary>
        /// Close the comport.
        /// </summary>
        public void ClosePort()
        {
            // Closing an already closed port is a no-op, which lets ComPortsSettingsChanged call
            // this unconditionally.
            if (!_serialPort.IsOpen)
                return;

            try
            {
                _serialPort.DiscardInBuffer();
                // Undoes the SuppressFinalize done in OpenPort, so the base stream's finalizer can
                // run again once the port is closed.
                System.GC.ReRegisterForFinalize(_serialPort.BaseStream);
                _serialPort.Close();

                // Gives the port a short pause after Close before the timer is stopped. Callers
                // such as ComPortsSettingsChanged may reopen or probe the same port right
                // afterwards.
                Thread.Sleep(200);
                MonitorNmeaGgaFrequency(false);
            }
            catch (Exception e)
            {
                // Any failure during close is reported to the user and not rethrown, so callers
                // carry on as if the port were closed.
                MessageBox.Show("Tarnation, Running Yolk! Infernal ClosePort Error: " + e.Message);
            }
        }

        /// <summary>
        /// Open the comport based on the specified port settings.
        /// </summary>
        public void OpenPort()
        {
            // Opening an open port is a no-op, so settings are only applied to a closed port.
            if (_serialPort.IsOpen)
                return;

            // Settings are applied before Open. If applying them fails, the error is shown but
            // Open is still attempted with whatever the port already holds.
            SetPortSettings();

            try
            {
                _serialPort.Open();
                // Turns off finalization of the base stream while the port is open. ClosePort
                // turns it back on.
                System.GC.SuppressFinalize(_serialPort.BaseStream);

                // Starts the seconds-since-last-reading count from zero ticks as soon as the port
                // opens.
                MonitorNmeaGgaFrequency(true);
            }
            catch (UnauthorizedAccessException e) { MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (UnauthorizedAccessException): " + e.Message); }
            catch (ArgumentOutOfRangeException e) { MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (ArgumentOutOfRangeException): " + e.Message); }
            catch (ArgumentException e) { MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (ArgumentException): " + e.Message); }
            catch (System.IO.IOException e) { MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (IOException): " + e.Message); }
            catch (InvalidOperationException e) { MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error (InvalidOperationException): " + e.Message); }
            catch (Exception e)
            {
                MessageBox.Show("Tarnation, Running Yolk! Infernal OpenPort Error: " + e.Message);
            }
        }

        /// <summary>
        /// Determine if the port with the given name exsists on this computer.
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        public bool ComPortExists(string portName)
        {
            // Queries the system each time, so the answer can differ from ListOfComPorts if ports
            // have been added or removed since the last refresh.
            return SerialPort.GetPortNames().Contains(portName);
        }

        /// <summary>
        /// Write data to the comport.
        /// </summary>
        /// <param name="data"></param>
        public void Write(string data)
        {
            // Data written while the port is closed is dropped without error.
            if (!_serialPort.IsOpen)
                return;

            _serialPort.Write(data);
        }

        #endregion PublicPortControl
        
        #region Helper_ComPortIntegration


        /// <summary>
        /// Applys the port settings to the serialPort.
        /// </summary>
        private void SetPortSettings()
        {
            try
            {
                // Each assignment can throw, for example on an invalid port name. The first
                // failure skips the remaining assignments and is shown in a message box.
                _serialPort.PortName = SelectedComPort;
                _serialPort.BaudRate = SelectedBaudRate;
                _serialPort.DataBits = SelectedDataBits;
                _serialPort.Parity = SelectedParity;
                _serialPort.StopBits = SelectedStopBits;
                _serialPort.Handshake = SelectedHandshake;
            }
            catch (Exception e)
            {
                MessageBox.Show("There was an error when attemptimg to apply port settings:" + Environment.NewLine + Environment.NewLine + e.Message);
            }
        }

        private void SetPortSettingsSummary()
        {
            // Fields are comma separated in the order port, baud, data bits, parity, stop bits,
            // handshake.
            StringBuilder portSettings = new StringBuilder();
            portSettings.Append(SelectedComPort + ",");
            portSettings.Append(SelectedBaudRate + ",");
            portSettings.Append(SelectedDataBits + ",");
            // Parity is shortened to the first letter of its enum name, so None gives "N", Even
            // gives "E" and Mark gives "M".
            portSettings.Append(SelectedParity.ToString().Substring(0, 1) + ",");

            switch (SelectedStopBits)
            {
                case StopBits.None:
                    portSettings.Append("N,");
                    break;
                case StopBits.One:
                    portSettings.Append("1,");
                    break;
                case StopBits.OnePointFive:
                    portSettings.Append("1.5,");
                    break;
                case StopBits.Two:
                    portSettings.Append("2,");
                    break;
                // An unlisted stop bits value leaves that field empty but keeps the comma, so the
                // field count stays the same.
                default:
                    portSettings.Append(",");
                    break;
            }

            switch (SelectedHandshake)
            {
                case Handshake.None:
                    portSettings.Append("N");
                    break;
                case Handshake.RequestToSend:
                    portSettings.Append("RTS");
                    break;
                case Handshake.RequestToSendXOnXOff:
                    portSettings.Append("RTSXO");
                    break;
                case Handshake.XOnXOff:
                    portSettings.Append("XO");
                    break;
                // An unlisted handshake value leaves the last field empty.
                default:
                    break;
            }

            PortSettingsSummary = portSettings.ToString();
        }


        /// <summary>
        /// Gets all the available baudrates on this computer.
        /// </summary>
        /// <param name="portName">The port to check for available baudrates.</param>
        /// <returns></returns>
        private List<int> GetAvailableBaudRates(string portName)
        {
            List<int> returnObject = new List<int>();
            // An empty name returns an empty list without touching any port.
            if (portName.Length == 0)
                return returnObject;

            // A separate SerialPort is opened only to read its capabilities and is closed in the
            // finally block.
            SerialPort serialPort = new SerialPort(portName);
            string[] allBaudRates = new string[] { "75", "110", "134.5", "150", "300", "600", "1200", "1800", "2400", "4800", "7200", "9600", "14400", "19200", "38400", "56000", "128000", "115200", "57600" };
            try
            {
                serialPort.Open();
                // Reads non-public fields of the opened base stream by reflection. If either field
                // is not found, GetField returns null, the next call throws, and the general catch
                // shows a message and returns whatever was collected so far.
                object dcb = serialPort.BaseStream.GetType().GetField("_commProp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(serialPort.BaseStream);
                Int32 dwSettableBaud = (Int32)dcb.GetType().GetField("dwSettableBaud", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(dcb);
                // Bit i of dwSettableBaud is paired with allBaudRates[i], and the mask is shifted
                // right after each entry. With 0b101 the first entry ("75") is added, the second
                // is skipped, and the third ("134.5") is also skipped because int.TryParse rejects
                // it.
                for (int i = 0; i < allBaudRates.Length; i++)
                {
                    // The mask is always 1, so each pass tests only the lowest remaining bit,
                    // which the shift at the end of the loop moves forward.
                    Int32 allowedBaudRateMask = 1;
                    if ((dwSettableBaud & allowedBaudRateMask) == 1)
                    {
                        int convertedBaudRate;
                        if(int.TryParse(allBaudRates[i], out convertedBaudRate))
                            returnObject.Add(convertedBaudRate);
                    }
                    
                    dwSettableBaud >>= 1;
                }
            }
            catch (System.IO.IOException) { returnObject = new List<int>() { 4800, 9600, 19200, 38400 }; }
            catch (UnauthorizedAccessException) { returnObject = new List<int>() { 4800, 9600, 19200, 38400 }; }
            catch (Exception e) { MessageBox.Show(e.Message, "Error determining available baud rates for " + portName); }
            finally
            {
                // Runs on every path, including errors, before a probe port that is still open is
                // closed.
                Thread.Sleep(200);

                if (serialPort.IsOpen)
                    serialPort.Close();
            }

            return returnObject;
        }

        /// <summary>
        /// Always stops the timer and removes the Tick handler first, so repeated calls never
        /// attach the handler twice. Calling it with true therefore restarts the two-second
        /// interval from now.
        /// </summary>
        private void MonitorNmeaGgaFrequency(bool on)
        {
            _ggaMonitor.Stop();
            _ggaMonitor.IsEnabled = false;
            _ggaMonitor.Tick -= new EventHandler(_ggaMonitor_Tick);

            if (on)
            {
                //Start tracking the number of seconds since we last saw a reading.
                _ggaMonitor.Interval = new TimeSpan(0, 0, 2);
                _ggaMonitor.Tick += new EventHandler(_ggaMonitor_Tick);
                _ggaMonitor.IsEnabled = true;
                _ggaMonitor.Start();
            }
        }

        #endregion Helper_ComPortIntegration


        #region PrivateCode
        /// <summary>
        /// Pass data from the comport on to the DualEm21 parser.
        /// </summary>
        private void HandleData(string indata)
        {
            // Truncate the stored incoming data if it is bigger than 1K
            if (IncomingData.Length > 1000)
            {
                // Example: with 1,010 stored characters and 20 new ones, the first 20 are dropped
                // and the new text appended, so the length stays 1,010. A chunk over 1,000
                // characters drops 995, which is always less than the stored length here.
                int numchars = indata.Length > 1000 ? (1000 - 5) : indata.Length;
                IncomingData = IncomingData.Substring(numchars) + indata;
            }
            else
                IncomingData += indata;

            // The parser gets the full chunk no matter how the display copy was trimmed.
            _dualEm21.AddData(indata);
        }

        /// <summary>
        /// Handle the incoming nmea string, after it's been checked for validity.
        /// </summary>
        /// <param name="nmeaReading"></param>
        private void ParsePdlmString(PdlmString nmeaReading)
        {
            // StringIndex 1 is the first (or only) string of a reading, and any other index is
            // treated as the second.
            if (nmeaReading.StringIndex == 1)
            {
                //if there is only one pdlm string (dualem21)
                if (DualEmType == 1)
                {                    
                    // Only a completed reading resets the count. A first half stored for a
                    // two-string reading does not.
                    PdlmStatus = new PDLM_Status() { SecondsSinceLastReading = 0 };

                    if (PdlmReadingEvent != null)
                    {
                        // Readings 3 and 4 are left unset for the single-string type.
                        var dueReading = new PdlmReading(DualEmType)
                        {
                            ComputerTime = nmeaReading.ComputerTime, 
                            MessageTime = nmeaReading.MessageTime,
                            Reading1 = nmeaReading.Reading1,
                            Reading1Inphase = nmeaReading.Reading1Inphase,
                            Reading2 = nmeaReading.Reading2,
                            Reading2Inphase = nmeaReading.Reading2Inphase
                        };
                        PdlmReadingEvent(this, dueReading);
                    }
                }

                //if there are more than one pdlm string to be read (dualem42)
                else
                {                    
                    // Overwrites any earlier first half that never got its partner, so only the
                    // latest one is kept.
                    CurrentPdlmString = nmeaReading;
                }
            }

            else
            {
                // A second string is paired only when its MessageTime equals the stored first
                // half's. Otherwise it is dropped, and a reading needs a fresh first string.
                if (CurrentPdlmString != null && CurrentPdlmString.MessageTime == nmeaReading.MessageTime)
                {
                    PdlmStatus = new PDLM_Status() { SecondsSinceLastReading = 0 };

                    if (PdlmReadingEvent != null)
                    {
                        // The stored first string supplies readings 1 and 2, and this string's two
                        // values become readings 3 and 4.
                        var due42Reading = new PdlmReading(DualEmType)
                        {
                            ComputerTime = CurrentPdlmString.ComputerTime, 
                            MessageTime = CurrentPdlmString.MessageTime,
                            Reading1 = CurrentPdlmString.Reading1,
                            Reading1Inphase = CurrentPdlmString.Reading1Inphase,
                            Reading2 = CurrentPdlmString.Reading2,
                            Reading2Inphase = CurrentPdlmString.Reading2Inphase,
                            Reading3 = nmeaReading.Reading1,
                            Reading3Inphase = nmeaReading.Reading1Inphase,
                            Reading4 = nmeaReading.Reading2,
                            Reading4Inphase = nmeaReading.Reading2Inphase
                        };
                        PdlmReadingEvent(this, due42Reading);
                    }
                }
            }

            // Runs for every parsed string, complete or not, restarting the timer interval.
            MonitorNmeaGgaFrequency(true);
        }

        private void ParseNmeaJdBackaltReading(NmeaJdBackaltReading nmeaReading)
        {

        }

        /// <summary>
        /// Assigning a new list runs OnListOfComPortsPropertyChanged, which may change
        /// SelectedComPort and so reconfigure the port.
        /// </summary>
        private void UpdateListofPorts()
        {
            ListOfComPorts = new List<string>(SerialPort.GetPortNames());
        }


        /// <summary>
        /// SerialPort raises DataReceived on a worker thread. The work is posted to this object's
        /// dispatcher because its dependency properties may only be used on the owning thread.
        /// </summary>
        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(delegate
            {
                // The port can be closed between the event and the dispatched call running, so it
                // is checked again before ReadExisting.
                if (_serialPort.IsOpen)
                {
                    HandleData(_serialPort.ReadExisting());
                }
            }));
        }


        /// <summary>
        /// Runs synchronously inside _dualEm21.AddData, which is called from HandleData on the
        /// dispatcher thread.
        /// </summary>
        private void _dualEm21_PdlmStringEvent(object sender, PdlmString pdlmString)
        {
            ParsePdlmString(pdlmString);
        }

        #endregion PrivateCode


    }

}
