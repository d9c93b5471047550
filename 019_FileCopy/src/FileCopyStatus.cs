namespace File.Copy;

public enum FileCopyStatus
{
    /// <summary>
    /// Declared first, so a default-initialized status reads as None.
    /// </summary>
    None,
    Deleting,
    Copying,
    Moving,
    Completed,
    Error,
    UserAbort,
    WaitUserAction,
}
