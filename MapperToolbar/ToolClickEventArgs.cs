using System;

namespace MapperToolbar
{
    /// <summary>
    /// The tool that was clicked on the map toolbar.
    /// </summary>
    public class ToolClickEventArgs : EventArgs
    {
        public ToolTypes Tool { get; set; }
    }
}
