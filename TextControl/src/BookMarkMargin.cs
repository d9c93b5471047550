/*
 * Draws a 16-pixel-wide margin in which each visible line that the given TextBox reports as
 * bookmarked gets a rectangle filled with that bookmark's brush, spanning the line's top and
 * height.
 */
using Avalonia;
using Avalonia.Media;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;

namespace TextControl;

public class BookMarkMargin : AbstractMargin {
  private readonly TextBox _textBox;

  public BookMarkMargin(TextBox textBox) {
    _textBox = textBox;
  }

  protected override Size MeasureOverride(Size availableSize) {
    return new Size(16, 0);
  }

  public override void Render(DrawingContext drawingContext) {
    TextView textView = TextView;
    // Visual lines are read only when valid; otherwise nothing is drawn in this pass.
    if (textView is { VisualLinesValid: true }) {
      foreach (VisualLine line in textView.VisualLines) {
        int lineNumber = line.FirstDocumentLine.LineNumber;
        if (_textBox.HasBookmark(lineNumber)) {
          BookMark bookmark = _textBox.GetBookmark(lineNumber);
          Rect rect = new Rect(0, line.VisualTop, 16, line.Height);
          drawingContext.DrawRectangle(bookmark?.Color, null, rect);
        }
      }
    }
  }
}
