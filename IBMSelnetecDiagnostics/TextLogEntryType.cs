namespace IBM.Selnetec.Diagnostics
{
    /// <summary>
    /// Kind of a text log entry, written at the start of each line.
    /// </summary>
    public enum TextLogEntryType
    {
        Debug,
        Information,
        Warning,
        Error
    }
}
