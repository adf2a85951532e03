/*
 * Hosts an HTML page, stored as a string resource, inside a WebBrowser control and drives that
 * page's map script from .NET. LoadEmbededPlugin writes the page to a temporary file and navigates
 * to it; once a document exists, the visibility properties and command methods call named script
 * functions through Document.InvokeScript. Because ObjectForScripting is the control itself, page
 * script can call its public methods, and Ready, Error, KmlEventCallBack, PluginEventCallBack and
 * ViewEventCallBack turn those calls into .NET events. Nothing checks that a document has loaded,
 * so any member that calls script needs the page to be up first.
 */
namespace Module_GoogleViewer.Controls
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using Module_GoogleViewer.Properties;

    /// <summary>
    /// Google Earth WebBrowser Interface.
    /// </summary>
    /// <example>
    /// Building the .NET interop interface involved creating the PluginWindow class 
    /// based on System.Windows.Forms.WebBrowser and implementing [ComVisibleAttribute(true)]
    /// and [PermissionSet(SecurityAction.Demand, Name = "FullTrust")] for ActiveX exposure. 
    /// </example>
    [ComVisible(true)]                                      // Exposes this class for cross-domain scripting
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]  // Requires full trust
    public class GePluginWindow : WebBrowser
    {
        /// <summary>
        /// Every event below uses this signature; handlers read their payload from the Message,
        /// Data or Tag of GEEventArgs.
        /// </summary>
        public delegate void ExternalEventHandler(object sender, GEEventArgs e);
        public event ExternalEventHandler PluginReady;
        public event ExternalEventHandler PluginKmlEvent;
        public event ExternalEventHandler PluginScriptError;
        public event ExternalEventHandler PluginEvent;
        public event ExternalEventHandler PluginViewEvent;

        public string ApiVersion { get; set; }
        public string PluginVersion { get; set; }
        /// <summary>
        /// Set only by Ready, and only after both version strings were read, so a failure there
        /// leaves it false.
        /// </summary>
        public bool IsPluginReady { get; set; }

        public GePluginWindow()
        {
            // Turns off navigation away from the loaded page, drag-and-drop, the context menu,
            // scroll bars and browser shortcuts, so the control stays on the embedded page.
            this.AllowNavigation = false;
            this.AllowWebBrowserDrop = false;
            this.IsWebBrowserContextMenuEnabled = false;
            this.ScrollBarsEnabled = false;
            this.ScriptErrorsSuppressed = false;
            this.WebBrowserShortcutsEnabled = false;

            // Exposes this object to page script as window.external, which is how script reaches
            // Ready, Error and the callback methods.
            this.ObjectForScripting = this;

            // Script errors can only be hooked once a document exists, so the handler is attached
            // when a document completes.
            this.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(GePluginWindow_DocumentCompleted);
        }

        public void LoadEmbededPlugin()
        {
            string plugin = string.Empty;

            try
            {
                // The resource holds the page HTML as text; it is written to a new temporary file,
                // and the browser then navigates to that file's path.
                plugin = Resources.geplugin;

                string tempfile = Path.GetTempFileName();

                using (TextWriter tw = new StreamWriter(tempfile))
                {
                    tw.Write(plugin);
                }

                this.Navigate(tempfile);

            }
            catch (IOException e)
            {
                // IO failures are written to the console and then rethrown, so callers still see
                // them.
                Console.WriteLine(e.ToString());
                throw;
            }
        }

        public void AddEventListener(string feature, string action)
        {
            // Forwards both strings unchanged to the page function jsAddEventListener; their
            // meaning is decided in script.
            this.Document.InvokeScript("jsAddEventListener", new object[] { feature, action });
        }

        private void GePluginWindow_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Page script errors then reach .NET through Window_Error and surface as
            // PluginScriptError.
            this.Document.Window.Error += new HtmlElementErrorEventHandler(Window_Error);  //Raise Javascript errors events. 
        }

        private void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            // Routes page errors through the same path as script-reported errors, with the
            // description as Message and the type FAIL! in Data.
            this.Error(e.Description, "FAIL!");
        }


        #region AX_Methods

        /// <summary>
        /// Each visibility property is a live round trip to a page function: the getter converts
        /// the script result with Convert.ToInt32, so a null result reads as 0, and the setter
        /// passes the int unchanged.
        /// </summary>
        public int AtmosphereVisibility
        {
            get { return Convert.ToInt32(this.Document.InvokeScript("GE_getOptions_getAtmosphereVisibility")); }
            set { this.Document.InvokeScript("GE_getOptions_setAtmosphereVisibility", new object[] { value }); }
        }

        public int ScaleLegendVisibility
        {
            get { return Convert.ToInt32(Document.InvokeScript("GE_getOptions_getScaleLegendVisibility")); }
            set { this.Document.InvokeScript("GE_getOptions_setScaleLegendVisibility", new object[] { value }); }
        }

        public int OverviewMapVisibility
        {
            get { return Convert.ToInt32(Document.InvokeScript("GE_getOptions_getOverviewMapVisibility")); }
            set { this.Document.InvokeScript("GE_getOptions_setOverviewMapVisibility", new object[] { value }); }
        }

        public int GridVisibility
        {
            get { return Convert.ToInt32(this.Document.InvokeScript("GE_getOptions_getGridVisibility")); }
            set { this.Document.InvokeScript("GE_getOptions_setGridVisibility", new object[] { value }); }
        }

        public int StatusBarVisibility
        {
            get { return Convert.ToInt32(this.Document.InvokeScript("GE_getOptions_getStatusBarVisibility")); }
            set { this.Document.InvokeScript("GE_getOptions_setStatusBarVisibility", new object[] { value }); }
        }

        #endregion

        #region UI_METHODS
        /// <summary>
        /// Same round-trip pattern as the option properties, aimed at the navigation control and
        /// layer functions instead.
        /// </summary>
        public int NavigationControlVisibility
        {
            get { return Convert.ToInt32(this.Document.InvokeScript("GE_getNavigationControl_getVisibility")); }
            set { this.Document.InvokeScript("GE_getNavigationControl_setVisibility", new object[] { value }); }
        }

        public int RoadsVisibility
        {
            get { return Convert.ToInt32(this.Document.InvokeScript("GE_getLayerRoot_getLAYER_ROADSVisibility")); }
            set { this.Document.InvokeScript("GE_getLayerRoot_setLAYER_ROADSVisibility", new object[] { value }); }
        }

        public int BordersVisibility
        {
            get { return Convert.ToInt32(this.Document.InvokeScript("GE_getLayerRoot_getLAYER_BORDERSVisibility")); }
            set { this.Document.InvokeScript("GE_getLayerRoot_setLAYER_BORDERSVisibility", new object[] { value }); }
        }

        public void DisplayKml(string kml, string uniqueId, bool trueFalse)
        {
            // Passes the KML, its unique id and the visibility flag to MakeKmlVisible; the other
            // ById methods send that same id back to script to reach the object.
            this.Document.InvokeScript("MakeKmlVisible", new object[] { kml, uniqueId, trueFalse });
        }

        /// <summary>
        /// Callback used in the javascript JS file associated with this panel.
        /// </summary>
        public void DisplayKmlCallBack(string uniqueId)
        {

        }

        /// <summary>
        /// Uses the KML's unique id to set its visibility.
        /// </summary>
        public void SetObjectVisibilityByUniqueId(string uniqueId, bool trueFalse)
        {
            this.Document.InvokeScript("SetObjectVisible", new object[] { uniqueId, trueFalse });
        }

        /// <summary>
        /// Sets the Transparency of a given uniqueId.
        /// </summary>
        /// <param name="opacity">Value is 0 to 100</param>
        public void SetObjectOpacityByUniqueId(string uniqueId, int opacity)
        {
            // The opacity is not clamped here; a value outside 0 to 100 goes to script as is.
            this.Document.InvokeScript("SetObjectOpacity", new object[] { uniqueId, opacity });
        }

        /// <summary>
        /// Removes a KML feature by its ID
        /// </summary>
        public void RemoveObjectByUniqueId(string uniqueId)
        {
            this.Document.InvokeScript("RemoveObject", new object[] { uniqueId });
        }

        /// <summary>
        /// Removes all KML Objects.
        /// </summary>
        public void RemoveAllFeatures()
        {
            this.Document.InvokeScript("RemoveAllFeatures");
        }

        public void SetViewToBounds(double x1, double y1, double x2, double y2)
        {
            // The four coordinates go through in the order given, with no check that x1 is below
            // x2 or y1 below y2.
            this.Document.InvokeScript("setViewToBounds", new object[] { x1, y1, x2, y2 });
        }

        /// <summary>
        /// Zooms to the bounds of the shapes on the map.
        /// </summary>
        public void SetViewToAll()
        {
            this.Document.InvokeScript("setViewToAll");
        }

        #endregion

        #region EVENT_METHODS
        public void Ready()
        {
            try
            {
                // If either call returns null, ToString throws; the catch logs and rethrows, and
                // IsPluginReady stays false because it is set only after both reads.
                this.ApiVersion = this.Document.InvokeScript("GE_getApiVersion").ToString();
                this.PluginVersion = Document.InvokeScript("GE_getPluginVersion").ToString();

                this.IsPluginReady = true;
                if (this.PluginReady != null)
                {
                    // Subscribers get the API version in Message and the plugin version in Data.
                    this.PluginReady(this, new GEEventArgs(this.ApiVersion, this.PluginVersion));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Ready: " + e.ToString(), "External");
                throw;
            }
        }

        public void Error(string message, string type)
        {
            if (this.PluginScriptError != null)
            {
                // Message carries the error text and Data the type string; nothing is raised when
                // there are no subscribers.
                this.PluginScriptError(this, new GEEventArgs(message, type));
            }
        }

        /// <summary>
        /// This method is called from within the KML when the user clicks on it.
        /// </summary>
        public void KmlEventCallBack(string eventProperties)
        {
            try
            {
                // Parsing happens only when someone listens, so malformed input goes unnoticed
                // when there are no subscribers.
                if (this.PluginKmlEvent != null)
                {
                    // Expects at least 17 comma-separated fields in a fixed order; fewer throw
                    // IndexOutOfRangeException, which is logged and rethrown. A comma inside any
                    // field shifts every field after it.
                    var tmpArray = eventProperties.Split(',');

                    var kmlEvent = new KmlMouseEvent();
                    kmlEvent.Action = tmpArray[0];
                    kmlEvent.Type = tmpArray[1];
                    kmlEvent.Target = tmpArray[2];
                    kmlEvent.CurrentTarget = tmpArray[3];
                    // Integers parse with the current culture but doubles with the invariant
                    // culture, so latitude, longitude and altitude must use a dot, as in 47.6.
                    kmlEvent.Button = Convert.ToInt32(tmpArray[4]);
                    kmlEvent.ClientX = Convert.ToInt32(tmpArray[5]);
                    kmlEvent.ClientY = Convert.ToInt32(tmpArray[6]);
                    kmlEvent.ScreenX = Convert.ToInt32(tmpArray[7]);
                    kmlEvent.ScreenY = Convert.ToInt32(tmpArray[8]);
                    kmlEvent.Latitude = Convert.ToDouble(tmpArray[9], CultureInfo.InvariantCulture);
                    kmlEvent.Longitude = Convert.ToDouble(tmpArray[10], CultureInfo.InvariantCulture);
                    kmlEvent.Altitude = Convert.ToDouble(tmpArray[11], CultureInfo.InvariantCulture);
                    // A flag is false only for exactly "0"; "1", "true" or an empty field all
                    // count as true. Example: fields ending 47.6,-122.3,0,1,0,0,0,1234 give
                    // Latitude 47.6, Longitude -122.3, Altitude 0, DidHitGlobe true, no modifier
                    // keys and TimeStamp "1234".
                    kmlEvent.DidHitGlobe = tmpArray[12] == "0" ? false : true;
                    kmlEvent.AltKey = tmpArray[13] == "0" ? false : true;
                    kmlEvent.CtrlKey = tmpArray[14] == "0" ? false : true;
                    kmlEvent.ShiftKey = tmpArray[15] == "0" ? false : true;
                    kmlEvent.TimeStamp = tmpArray[16];

                    // The parsed event goes to the constructor that takes an object, so handlers
                    // find it in Tag rather than in Message.
                    this.PluginKmlEvent(this, new GEEventArgs(kmlEvent));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("KmlEventCallBack: " + e.Message, "External");
                throw;
            }
        }

        public void PluginEventCallBack(string action)
        {
            // The plugin and view callbacks only relay the script-supplied action string as
            // Message, and only when there are subscribers.
            if (this.PluginEvent != null)
                this.PluginEvent(this, new GEEventArgs(action));

        }

        public void ViewEventCallBack(string action)
        {
            if (this.PluginViewEvent != null)
                this.PluginViewEvent(this, new GEEventArgs(action));

        }
        #endregion

        public Bitmap ScreenGrab()
        {
            try
            {
                // Copies whatever is on screen over the control's client area, starting at its
                // top-left corner mapped to screen coordinates, so any window covering the control
                // is captured too.
                Rectangle bounds = this.DisplayRectangle;
                Bitmap screenGrab = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
                Graphics g = Graphics.FromImage(screenGrab);

                Point temp = new Point();

                g.CopyFromScreen(this.PointToScreen(temp), temp, new Size(bounds.Width, bounds.Height), CopyPixelOperation.SourceCopy);

                g.Dispose();
                return screenGrab;
            }
            catch (Exception)
            {
                // Any failure, including a zero-sized control that the Bitmap constructor rejects,
                // returns a 1x1 bitmap instead of throwing.
                return new Bitmap(1, 1);
            }
        }
    }
}
