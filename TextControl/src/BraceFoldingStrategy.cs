/*
 * Builds fold regions for multi-line brace blocks by scanning the text once. A stack pairs each
 * closing brace with the latest unmatched opening brace. The result, sorted by start offset, is
 * handed to a FoldingManager.
 */
using System;
using System.Collections.Generic;
using AvaloniaEdit.Document;
using AvaloniaEdit.Folding;

namespace TextControl;

public class BraceFoldingStrategy {
  public char OpeningBrace { get; set; }
  public char ClosingBrace { get; set; }

  public BraceFoldingStrategy() {
    OpeningBrace = '{';
    ClosingBrace = '}';
  }

  public void UpdateFoldings(FoldingManager manager, TextDocument document) {
    int firstErrorOffset;
    IEnumerable<NewFolding> newFoldings = CreateNewFoldings(document, out firstErrorOffset);
    manager.UpdateFoldings(newFoldings, firstErrorOffset);
  }

  public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset) {
    // -1 tells the FoldingManager that no parse error was found.
    firstErrorOffset = -1;
    return CreateNewFoldings(document);
  }

  public IEnumerable<NewFolding> CreateNewFoldings(ITextSource document) {
    List<NewFolding> foldings = new List<NewFolding>();
    Stack<int> startOffsets = new Stack<int>();
    // Offset just past the latest line break. A pair folds only when its opening brace lies before
    // this, meaning a line break came between the braces.
    int lastNewLineOffset = 0;
    char openingBrace = OpeningBrace;
    char closingBrace = ClosingBrace;
    for (int i = 0; i < document.TextLength; i++) {
      char c = document.GetCharAt(i);
      if (c == openingBrace)
        startOffsets.Push(i);
      else if (c == closingBrace && startOffsets.Count > 0) {
        // A closing brace with no pending opening brace is ignored, and opening braces still on
        // the stack at the end produce no folding.
        int startOffset = startOffsets.Pop();
        // don't fold if opening and closing brace are on the same line
        if (startOffset < lastNewLineOffset)
          foldings.Add(new NewFolding(startOffset, i + 1));
      }
      else if (c == '\n' || c == '\r')
        lastNewLineOffset = i + 1;
    }
    // Inner blocks close first, so they are added first. For example, inner 10..20 is added before
    // outer 0..50. Sorting restores start order, which the FoldingManager expects.
    foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
    return foldings;
  }
}
