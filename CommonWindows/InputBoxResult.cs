namespace CommonWindows
{
    /// <summary>
    /// What WindowInputBox.Show returns.
    /// </summary>
    public class InputBoxResult
    {
        /// <summary>
        /// Both are plain auto-properties, so OK starts false and Text starts null until set.
        /// </summary>
        public bool OK { get; set; }
        public string Text { get; set; }
    }
}
