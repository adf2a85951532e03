/*
 * A plain data holder with no behaviour of its own. It holds the action and event type, the
 * target, window and screen coordinates, the button and modifier keys, and the latitude, longitude
 * and altitude under the pointer.
 */
namespace Module_GoogleViewer.Controls
{
    /// <summary>
    /// A mouse event of the Google Earth plug-in, as the page passes it to KmlEventCallBack.
    /// </summary>
    public class KmlMouseEvent
    {
        public string Action { get; set; }
        public string Type { get; set; }
        public string Target { get; set; }
        public string CurrentTarget { get; set; }
        public int Button { get; set; }
        public int ClientX { get; set; }
        public int ClientY { get; set; }
        public int ScreenX { get; set; }
        public int ScreenY { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public bool DidHitGlobe { get; set; }
        public bool AltKey { get; set; }
        public bool CtrlKey { get; set; }
        public bool ShiftKey { get; set; }
        /// <summary>
        /// The time stamp is kept as the text the page sent; it is not parsed.
        /// </summary>
        public string TimeStamp { get; set; }
    }
}
