using System;
using AvaloniaEdit.Document;

namespace TextControl;

/// <summary>
/// Represents a chunk of the document that can be loaded independently
/// </summary>
public class DocumentChunk {
  /// <summary>
  /// Gets the text content of this chunk
  /// </summary>
  public string Content { get; set; } = string.Empty;

  /// <summary>
  /// Gets the starting offset of this chunk in the document
  /// </summary>
  public int StartOffset { get; set; }

  /// <summary>
  /// Gets the length of this chunk
  /// </summary>
  public int Length { get; set; }

  /// <summary>
  /// Gets or sets the last time this chunk was accessed
  /// </summary>
  public DateTime LastAccessed { get; set; }

  /// <summary>
  /// Gets or sets whether this chunk has been modified
  /// </summary>
  public bool IsDirty { get; set; }
}
