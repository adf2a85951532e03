namespace CommonLib.HelperCode
{
    /// <summary>
    /// The page sizes for printing. Each size also goes by the other names the modules use.
    /// </summary>
    public enum PageTypes
    {
        A4,
        Letter,

        /// <summary>
        /// Each alias has the same value as A4 or Letter, so aliases compare equal to it.
        /// </summary>
        A4Portrait = A4,
        passport = A4,
        LetterPortrait = Letter,
        A11 = Letter,
        portrait = Letter
    }
}
