namespace IBM.Selnetec.Installer
{
    /// <summary>
    /// Progress of a FileOperation: Pending until the installer runs it, then Completed, Deferred
    /// (scheduled for the next restart because the target was in use) or Failed.
    /// </summary>
    public enum FileOperationState
    {
        Pending,
        Completed,
        Deferred,
        Failed
    }
}
