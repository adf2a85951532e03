namespace CalmeRia.Controls
{
    /// <summary>
    /// The states of a ctrlDownloader. The app browser's names for the unfinished states are the same values as the
    /// downloader's, so that its counts of unfinished downloads see them.
    /// </summary>
    public enum DownloadStates
    {
        /// <summary>
        /// None comes first, so it is 0, the value an unassigned DownloadStates field holds.
        /// </summary>
        None,
        Default,
        Pending,
        Failed,
        Downloading,
        Buidling,
        Ready,
        DownloadPaused = Pending,
        DownloadInProgress = Downloading,
        DownloadVerifying = Buidling
    }
}
