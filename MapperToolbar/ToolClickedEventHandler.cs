/*
 * Signature of the event the toolbar raises when a tool button is clicked.
 */
namespace MapperToolbar
{
    public delegate void ToolClickedEventHandler(object sender, ToolClickEventArgs e);
}
