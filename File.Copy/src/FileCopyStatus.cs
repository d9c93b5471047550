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
    /// <summary>
    /// Queued for a worker; the only status FileCopyHandler runs.
    /// </summary>
    Waiting,
}
