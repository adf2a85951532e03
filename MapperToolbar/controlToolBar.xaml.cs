/*
 * Toolbar control that turns a click on any tool button into ToolClickedEvent, carrying the tool
 * stored in that button's Tag.
 */
using System.Windows;
using System.Windows.Controls;

namespace MapperToolbar
{
    /// <summary>
    /// The map toolbar: tells its host which tool was clicked.
    /// </summary>
    public partial class controlToolBar : UserControl
    {
        public event ToolClickedEventHandler ToolClickedEvent;

        public controlToolBar()
        {
            InitializeComponent();
        }

        private void toolBarMap_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves every button, so the pressed button is read from OriginalSource.
            // A button without a ToolTypes Tag, or an event with no subscribers, raises nothing.
            Button button = e.OriginalSource as Button;
            if (button != null && button.Tag is ToolTypes && ToolClickedEvent != null)
            {
                ToolClickedEvent(this, new ToolClickEventArgs { Tool = (ToolTypes)button.Tag });
            }
        }
    }
}
