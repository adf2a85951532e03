namespace CommonWindows
{
    /// <summary>
    /// Shows a text in a window: the same window as WindowMessage.
    /// </summary>
    public class WindowDisplayText : WindowMessage
    {
        public WindowDisplayText(string text, string title)
            : base(text, title)
        {
        }
    }
}
