/*
 * Acts as a read-only minimap editor that shares the main editor's document and shows it at a
 * fifth of its font size. Dragging inside the minimap scrolls the main editor by the drag distance
 * times the scale. The minimap's own scroll position is recomputed from the main editor's offsets
 * whenever the minimap's bounds change. Initialize must be called with a non-null editor before
 * use, because it reads that editor's document and font and hooks up the pointer handlers.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using AvaloniaEdit;
using Avalonia;
using Avalonia.Input;

namespace TextControl;

public class ScrollPreview : TextEditor {
  public static readonly StyledProperty<bool> IsVisibleProperty =
      AvaloniaProperty.Register<ScrollPreview, bool>("IsVisible", true);

  public bool IsVisible {
    get { return GetValue(IsVisibleProperty); }
    set { SetValue(IsVisibleProperty, value); }
  }

  private TextEditor? _mainEditor;
  private bool _isDragging = false;
  private Point _lastMousePosition;
  /// <summary>
  /// For example, a main font size of 14 becomes 2.8 here.
  /// </summary>
  private double _scale = 0.20;

  public ScrollPreview() {
  }

  public void Initialize(TextEditor? mainEditor) {
    _mainEditor = mainEditor;
    Document = _mainEditor.Document;
    IsReadOnly = true;
    Background = new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x2D));
    Foreground = new SolidColorBrush(Color.FromRgb(0xD4, 0xD4, 0xD4));
    HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
    VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
    FontFamily = _mainEditor.FontFamily;
    FontSize = _mainEditor.FontSize * _scale;
    ShowLineNumbers = false;
    PointerPressed += MiniMap_PointerPressed;
    PointerMoved += MiniMap_PointerMoved;
    PointerReleased += MiniMap_PointerReleased;
  }

  // 同步滾動位置
  private void SyncScrollPosition() {
    // While dragging, the minimap does not reposition itself.
    if (!_isDragging) {
      // A main offset of 500 becomes 100. The ?? fallback of 1 / 0.20 = 5 applies only when there
      // is no main editor.
      ScrollToVerticalOffset((_mainEditor?.VerticalOffset * _scale) ?? (1 / _scale));
      ScrollToHorizontalOffset((_mainEditor?.HorizontalOffset * _scale) ?? (1 / _scale));
    }
  }

  private void MiniMap_PointerPressed(object? sender, PointerPressedEventArgs e) {
    _isDragging = true;
    _lastMousePosition = e.GetPosition(this);
    // Capturing the pointer keeps move and release events arriving even when the cursor leaves the
    // control.
    e.Pointer.Capture(this);
  }

  private void MiniMap_PointerMoved(object? sender, PointerEventArgs e) {
    if (_isDragging) {
      if (_mainEditor != null) {
        var currentPosition = e.GetPosition(this);
        var delta = currentPosition - _lastMousePosition;

        // A 50-pixel drag downward scrolls the main editor 10 units, because the delta is
        // multiplied by the scale.
        _mainEditor.ScrollToVerticalOffset(_mainEditor.VerticalOffset + delta.Y * _scale);
        _mainEditor.ScrollToHorizontalOffset(_mainEditor.HorizontalOffset + delta.X * _scale);
        _lastMousePosition = currentPosition;
      }
    }
  }

  private void MiniMap_PointerReleased(object? sender, PointerReleasedEventArgs e) {
    _isDragging = false;
    e.Pointer.Capture(null);
  }

  protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
    base.OnPropertyChanged(change);
    // Scroll sync happens only on bounds changes, not on every scroll of the main editor.
    if (change.Property == Visual.BoundsProperty) {
      SyncScrollPosition();
    }
  }
}
