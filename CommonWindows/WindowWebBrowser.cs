using System;

namespace CommonWindows
{
    /// <summary>
    /// Shows the page at an address: the same window as WindowSinglePageBrowser.
    /// </summary>
    public class WindowWebBrowser : WindowSinglePageBrowser
    {
        public WindowWebBrowser(Uri uri, string title)
            : base(uri, title)
        {
        }
    }
}
