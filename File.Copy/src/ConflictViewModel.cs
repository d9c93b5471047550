/*
 * Holds the conflict entries shown together in one dialog, can set one operation on every entry,
 * and collects the resolved entries. Apply must run before GetFileCopyEntries, because that method
 * skips entries whose ConflictOperation is still null.
 */
using System.Collections.ObjectModel;
using ReactiveUI;

namespace File.Copy;

public class ConflictViewModel : ReactiveObject
{
    public ObservableCollection<ConflictFileEntry> ConflictFileEntries { get; set; } = [];

    public FileCopyTask? FileCopyTask { get; set; }

    public ConflictViewModel()
    {
    }

    /// <summary>
    /// Each assignment goes through the entry's setter, so every entry recomputes its names and
    /// checks.
    /// </summary>
    public void SetAll(ConflictOperationType conflictOperationType)
    {
        foreach (var entry in ConflictFileEntries)
        {
            entry.ConflictOperationType = conflictOperationType;
        }
    }

    public void Apply()
    {
        foreach (var conflictFileEntry in ConflictFileEntries)
        {
            conflictFileEntry.Apply();
        }
    }

    public List<FileCopyEntry> GetFileCopyEntries()
    {
        var fileCopyEntries = new List<FileCopyEntry>();
        foreach (var entry in ConflictFileEntries)
        {
            if (entry.FileCopyEntry == null) continue;
            if (entry.FileCopyEntry.ConflictOperation == null) continue;
            fileCopyEntries.Add(entry.FileCopyEntry);
        }

        return fileCopyEntries;
    }
}
