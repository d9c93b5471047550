/*
 * Shared spell-check state for the editor. SetAllCheckResult wraps each incoming result in an
 * enabled model and clears earlier state. The colorizer then calls ContainSpellError for each line
 * to get character ranges to underline, and records each underlined visual element in
 * SpellErrorMap so GetCheckResult can map an element back to its result. RemoveSpellError strips
 * an element's underline and disables its result, so later ContainSpellError calls skip it.
 * ElementHasError recognises an underline by its stroke color.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using AvaloniaEdit;
using AvaloniaEdit.Rendering;
using CheckLib;
using EditorCore;

namespace TextControl;

/// <summary>
/// Line-relative start and end indices of one mark, both -1 until set.
/// </summary>
public class CheckResultMark {
  public int IndexBegin { get; set; } = -1;
  public int IndexEnd { get; set; } = -1;
  public CheckResultModel? CheckResultModel { get; set; }
}

public class CheckResultModel {
  public CheckResult? CheckResult { get; set; }
  /// <summary>
  /// When false, ContainSpellError no longer produces marks for this result.
  /// </summary>
  public bool IsEnable { get; set; } = true;
}

public class SpellErrorManager {

  public TextControlConfig? TextControlConfig { get; set; }

  public Dictionary<VisualLineElement, CheckResultModel>? SpellErrorMap { get; set; } = new();

  private static SpellErrorManager? _instance;

  /// <summary>
  /// Created on first access and reused afterwards.
  /// </summary>
  public static SpellErrorManager Instance {
    get {
      if (_instance == null)
        _instance = new SpellErrorManager();
      return _instance;
    }
  }

  private AllCheckResult? _allCheckResult;

  private List<CheckResultModel> _checkResultModels = new List<CheckResultModel>();

  public void SetAllCheckResult(AllCheckResult allCheckResult) {
    _allCheckResult = allCheckResult;
    // Old element mappings are dropped because they refer to the previous results.
    SpellErrorMap.Clear();
    _checkResultModels.Clear();
    if (_allCheckResult?.AllCheckResults?.Count > 0) {
      foreach (var result in _allCheckResult.AllCheckResults) {
        _checkResultModels.Add(new CheckResultModel() { CheckResult = result, IsEnable = true });
      }
    }
  }

  public CheckResult? GetCheckResult(VisualLineElement visualLineElement) {
    if (visualLineElement == null || SpellErrorMap == null || SpellErrorMap.Count <= 0) {
      return null;
    }
    if (SpellErrorMap.TryGetValue(visualLineElement, out var value)) {
      return value?.CheckResult;
    }
    return null;
  }

  public List<CheckResultMark> ContainSpellError(string lineText) {
    List<CheckResultMark> markList = new List<CheckResultMark>();
    if (_checkResultModels == null || _checkResultModels.Count <= 0) {
      return markList;
    }
    foreach (var resultModel in _checkResultModels) {
      var result = resultModel.CheckResult;
      if (result == null || !resultModel.IsEnable || string.IsNullOrEmpty(result.WrongSnippet)) {
        continue;
      }
      // Only the first occurrence of the snippet in the line is marked.
      int index = lineText.IndexOf(result.WrongSnippet);
      if (index >= 0) {
        // Shifts from the snippet start to the wrong word. For example, a snippet found at 10 with
        // Pos.IndexBegin 23 and PosSnippet.IndexBegin 20 gives 13.
        index = index + ((result.Pos?.IndexBegin ?? 0) - (result.PosSnippet?.IndexBegin ?? 0));
        // With Wrong length 2 the end is 15; if Wrong is null, the sum is null and the end becomes
        // 0.
        int endIndex = (index + result.Wrong?.Length).GetValueOrDefault();
        markList.Add(new CheckResultMark() { CheckResultModel = resultModel, IndexBegin = index, IndexEnd = endIndex });
      }
    }
    return markList;
  }

  public bool ElementHasError(VisualLineElement visualLineElement) {
    if (visualLineElement.TextRunProperties.TextDecorations?.Count > 0) {
      foreach (var item in visualLineElement.TextRunProperties.TextDecorations) {
        // Uses the same color rule as the colorizer: the configured stroke color, or ARGB
        // 200,255,0,0 when no config is set.
        if (item.Stroke != null && item.Stroke is SolidColorBrush brush && brush.Color == (TextControlConfig?.SpellErrorStrokeColor ?? Color.FromArgb(200, 255, 0, 0))) {
          return true;
        }
      }
    }
    return false;
  }

  //AvaloniaEdit.Rendering.TextView.Redraw很慢，因此紀錄已塗改的結果
  public void AddSpellErrorMap(VisualLineElement visualLineElement, CheckResultModel checkResultModel) {
    // The indexer replaces any earlier model stored for the same element.
    SpellErrorMap[visualLineElement] = checkResultModel;
  }

  //刪除CheckResult的錯誤字的底線
  public void RemoveSpellError(VisualLineElement visualLineElement) {
    foreach (var item in visualLineElement.TextRunProperties.TextDecorations) {
      if (item.Stroke != null && item.Stroke is SolidColorBrush brush && brush.Color == (TextControlConfig?.SpellErrorStrokeColor ?? Color.FromArgb(200, 255, 0, 0))) {
        // All decorations on the element are replaced with an empty collection, not only the
        // matching one.
        visualLineElement.TextRunProperties.SetTextDecorations(new TextDecorationCollection());
        break;
      }
    }
    if (SpellErrorMap.TryGetValue(visualLineElement, out var value)) {
      // Because the model is shared, disabling it stops this result from being marked on every
      // line.
      value.IsEnable = false;
      SpellErrorMap.Remove(visualLineElement);
    }
  }
}
