/*
 * Immutable record pairing a watcher change type with its path.
 */
using Avalonia.Threading;
using System.IO;
using System.Collections.Concurrent;

namespace File.Explorer;

public record FileSystemChangeEvent(
    WatcherChangeTypes ChangeType,
    string FullPath);
