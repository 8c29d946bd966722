namespace RaldeTro.Common
{
    /// <summary>
    /// The business a report is about; DataReporter sends its name ("Bid") and times each one.
    /// </summary>
    internal enum BusinessId
    {
        INPUT = 0,
        SUBTITLES,
        TRANSCRIPTION,
        SUMMARY,
    }
}
