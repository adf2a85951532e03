namespace CommonWindows
{
    /// <summary>
    /// What WindowGoogleExportDialog was asked for: save a kmz file, or open it in Google Earth.
    /// </summary>
    public enum GoogleExportTypes
    {
        /// <summary>
        /// KmlSave is 0 and KmlOpen is 1, following declaration order.
        /// </summary>
        KmlSave,
        KmlOpen
    }
}
