/*
 * Underlines spell errors while lines are rendered. For each document line it asks
 * SpellErrorManager for mark ranges, applies one shared decoration collection to the matching
 * elements, and registers each element with the manager. Nothing is drawn until TextControlConfig
 * has been set, because that setter builds the decoration.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;
using CheckLib;
using EditorCore;

namespace TextControl;

public class SpellingErrorColorizer : DocumentColorizingTransformer {

  //避免海量的同種TextDecorationCollection，Clone()會在MovedLine觸發，造成判斷出問題
  private TextDecorationCollection? _collection;

  private TextControlConfig? _textControlConfig;
  public TextControlConfig? TextControlConfig {
    get => _textControlConfig;
    set {
      if (_textControlConfig != value) {
        _textControlConfig = value;
        // The decoration is rebuilt only when a different config object is assigned.
        _collection = new();
        var textDecoration = new Avalonia.Media.TextDecoration() {
          Stroke = new Avalonia.Media.SolidColorBrush(TextControlConfig?.SpellErrorStrokeColor ?? Color.FromArgb(200, 255, 0, 0), 1.0),
          StrokeThicknessUnit = Avalonia.Media.TextDecorationUnit.FontRecommended,
          StrokeThickness = 5.0,
          StrokeOffset = 2.0,
          StrokeOffsetUnit = Avalonia.Media.TextDecorationUnit.Pixel,
        };
        _collection.Add(textDecoration);
      }
    }
  }

  /// <summary>
  /// Being static, this single editor is the lock object for every colorizer instance, so
  /// ColorizeLine runs one line at a time across all of them.
  /// </summary>
  private static TextEditor staticTextBox = new TextEditor();

  public SpellingErrorColorizer() {
  }



  protected override void ColorizeLine(DocumentLine line) {

    if (_collection == null) {
      return;
    }

    lock (staticTextBox) {
      try {
        var _line = base.CurrentContext.Document.GetText(line);
        List<CheckResultMark> markList = SpellErrorManager.Instance.ContainSpellError(_line);
        foreach (var mark in markList) {

          if (mark.CheckResultModel != null) {
            // Line-relative indices are turned into document offsets. A line starting at 100 with
            // mark 13..15 changes offsets 113..115.
            base.ChangeLinePart(line.Offset + mark.IndexBegin, line.Offset + mark.IndexEnd, (VisualLineElement visualLineElement) => {
              visualLineElement.TextRunProperties.SetTextDecorations(_collection);
              SpellErrorManager.Instance.AddSpellErrorMap(visualLineElement, mark.CheckResultModel);
              return;
            });
          }
        }
      } catch (Exception ex) {
        // An exception stops the remaining marks of this line and is written to Trace instead of
        // propagating.
        System.Diagnostics.Trace.TraceError(ex.ToString()); // 記錄異常到跟踪日誌
      }
    }

  }

}
