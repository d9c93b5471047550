/*
 * Holds a bookmark's line, offset, note and light blue brush, and moves the offset when text
 * changes before it.
 */
using Avalonia.Media;
using AvaloniaEdit.Document;

namespace TextControl;

public class BookMark {
  public int LineNumber { get; set; }
  public int Offset { get; set; }
  public string Description { get; set; }

  public SolidColorBrush Color { get; set; }

  public BookMark(int lineNumber, int offset, string description = "") {
    LineNumber = lineNumber;
    Offset = offset;
    Description = description;
    Color = new SolidColorBrush(Colors.LightBlue, 1);
  }

  public void UpdatePosition(DocumentChangeEventArgs change) {
    if (change.Offset < Offset) {
      int removedSpan = change.RemovalLength;
      // Net shift: inserting 5 characters and removing 2 before Offset adds 3; edits at or after
      // Offset leave it unchanged.
      int insertedSpan = change.InsertionLength - removedSpan;
      Offset = Offset + insertedSpan;
    }
  }
}
