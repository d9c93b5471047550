/*
 * Holds the state of one file or folder in a copy job: its paths, size, folder flag, status, error
 * text, duration and optional per-entry conflict choice, with child entries in a
 * SynchronizedCollection.
 */
using System.Text.Json.Serialization;

namespace File.Copy
{
    public class FileCopyEntry
    {
        public int Id { get; set; }
        public string Source { get; set; } = null!;
        public string Target { get; set; } = null!;

        /// <summary>
        /// Name is derived from Source on every read, so it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string Name => Path.GetFileName(Source);
        public SynchronizedCollection<FileCopyEntry> Children { get; set; } =
            [];
        public string? ErrorMessage { get; set; }
        public TimeSpan CopyDuration { get; set; } = TimeSpan.Zero;

        public FileCopyStatus Status { get; set; }
        public long FileSize { get; set; }

        public bool IsFolder { get; set; }
        public ConflictOperationType? ConflictOperation { get; set; }
    }
}
