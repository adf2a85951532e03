namespace CommonWindows
{
    /// <summary>
    /// Asks for a line of text: the same dialog as WindowInputBox.
    /// </summary>
    public static class WindowInput
    {
        public static InputBoxResult Show(string prompt, string title, string defaultText)
        {
            return WindowInputBox.Show(prompt, title, defaultText);
        }
    }
}
