namespace EditorCore;

/// <summary>
/// The kind of editor a tab shows. The callers name the text editor PlainText, TextControl, Text
/// and TextEditor, and the hex view HexView and HexEditor: each group is one value.
/// </summary>
public enum EditorType
{
    PlainText,
    TextControl = PlainText,
    Text = PlainText,
    TextEditor = PlainText,
    RichText,
    HexView,
    HexEditor = HexView,
}
