namespace Module_GoogleViewer.HelperCode
{
    /// <summary>
    /// When the Google Earth navigation controls show.
    /// </summary>
    public enum NavigationControls
    {
        /// <summary>
        /// Sent to the plugin as 2, Always as 1 and Never as 0 by
        /// WindowMain.ShowNavigationControls.
        /// </summary>
        Automatically,
        Always,
        Never
    }
}
