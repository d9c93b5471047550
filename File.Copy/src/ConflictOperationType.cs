namespace File.Copy;

public enum ConflictOperationType
{
    /// <summary>
    /// Declared first, so a default-initialized conflict choice is OverwriteTarget.
    /// </summary>
    OverwriteTarget,
    OverwriteOlderTarget,
    OverwriteSmallerTarget,

    RenameSource,
    RenameTarget,
    RenameSmaller,
    RenameBigger,
    RenameOlder,
    RenameNewer,

    SkipAll,

    Customize,

    /// <summary>
    /// No choice: a conflict row leaves its checks and new names as they are.
    /// </summary>
    None,
}
