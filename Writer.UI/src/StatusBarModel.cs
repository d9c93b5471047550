/*
 * Mirrors the state of the active editor into bindable status-bar strings. AttachEditorInfo moves
 * the PropertyChanged subscription to the new EditorInfo and fills the bar once through
 * UpdateEditorInfo. After that, each change raised by that editor runs UpdateEditorInfo again.
 * Scale and IsWordWrap also write back into CurrentEditorInfo, so changing them from the bar
 * changes the editor, and UpdateEditorInfo's own writes to them reach the same editor.
 */
using System.Linq;
using System.Text;
using EditorCore;
using ReactiveUI;
using TextMateSharp.Grammars;
using Writer.UI.Properties;

namespace Writer.UI;

public class StatusBarModel : ReactiveObject
{
    private bool _showLineColumnInfo = true;
    public bool ShowLineColumnInfo { get => _showLineColumnInfo; set => this.RaiseAndSetIfChanged(ref _showLineColumnInfo, value); }

    private string _morePositionInfo = "";
    public string MorePositionInfo { get => _morePositionInfo; set => this.RaiseAndSetIfChanged(ref _morePositionInfo, value); }

    private string _lineColumnInfo = "";
    public string LineColumnInfo { get => _lineColumnInfo; set => this.RaiseAndSetIfChanged(ref _lineColumnInfo, value); }

    private string _selectionInfo = "";
    public string SelectionInfo { get => _selectionInfo; set => this.RaiseAndSetIfChanged(ref _selectionInfo, value); }

    private string _charCount = "";
    public string CharCount { get => _charCount; set => this.RaiseAndSetIfChanged(ref _charCount, value); }

    private string _wordCount = "";
    public string WordCount { get => _wordCount; set => this.RaiseAndSetIfChanged(ref _wordCount, value); }

    private string _zoomLevel = "";
    public string ZoomLevel { get => _zoomLevel; set => this.RaiseAndSetIfChanged(ref _zoomLevel, value); }

    private double _scale = 1.0;
    public double Scale
    {
        get => _scale;
        set
        {
            // The write to CurrentEditorInfo below runs even when the value is unchanged, because
            // RaiseAndSetIfChanged only decides whether to notify.
            this.RaiseAndSetIfChanged(ref _scale, value);
            if(CurrentEditorInfo != null)
            {
                CurrentEditorInfo.Scale = value;
            }
        }
    }

    private string _fileType = "";
    public string SyntaxLanguage { get => _fileType; set => this.RaiseAndSetIfChanged(ref _fileType, value); }

    private string _lineEnding = "";
    public string LineEnding { get => _lineEnding; set => this.RaiseAndSetIfChanged(ref _lineEnding, value); }

    private string _encodingName = "";
    public string EncodingName { get => _encodingName; set => this.RaiseAndSetIfChanged(ref _encodingName, value); }

    /// <summary>
    /// This is a display string rather than a flag; an empty string means no mode label is shown.
    /// </summary>
    private string _isInsertMode = "";
    public string IsInsertMode { get => _isInsertMode; set => this.RaiseAndSetIfChanged(ref _isInsertMode, value); }

    public EditorInfo? CurrentEditorInfo { get; set; }

    /// <summary>
    /// Null means word wrap does not apply, which UpdateEditorInfo sets for non-text editors.
    /// </summary>
    private bool? _isWordWrap = true;
    public bool? IsWordWrap
    {
        get => _isWordWrap;
        set
        {
            this.RaiseAndSetIfChanged(ref _isWordWrap, value);
            if (CurrentEditorInfo != null)
            {
                // When the value is null, the editor receives false.
                CurrentEditorInfo.IsWordWrap = value ?? false;
            }
        }
    }
    public StatusBarModel()
    {
    }

    private void Clear()
    {
    }

    public void UpdateEditorInfo(EditorInfo editorInfo)
    {
        // Hex view hides the position block; the four strings below then keep whatever values they
        // last held.
        ShowLineColumnInfo = editorInfo.EditorType != EditorType.HexView;

        if (ShowLineColumnInfo)
        {
            LineColumnInfo = $"{Resource.Line}: {editorInfo.CurrentLine:N0}  {Resource.Column}: {editorInfo.CurrentColumn:N0}";
            SelectionInfo = $"{Resource.Selected} {editorInfo.SelectedCharCount:N0}";
            CharCount = $"{Resource.Totally} {editorInfo.CharCount:N0} {Resource.Character_Character}";
            WordCount = $"{editorInfo.WordCount:N0} {Resource.Word_Word}";
        }


        MorePositionInfo = editorInfo.MorePositionInfo;
        // The int cast truncates rather than rounds, so a scale of 1.257 gives 125.7, which shows
        // as 125%.
        ZoomLevel = $"{(int)(editorInfo.Scale * 100)}%";
        Scale = editorInfo.Scale;

        // 默认编辑模式
        if (editorInfo.IsInsertMode)
        {
            //是插入模式
            if (editorInfo.EditorType == EditorType.HexView)
            {
                IsInsertMode = $"{Resource.Insert}";
            }
            else
            {
                //其它编辑器不需要显示这些提示
                IsInsertMode = "";
            }
        }
        else
        {
            //修改模式
            IsInsertMode = $"{Resource.Modify}";
        }

        switch (editorInfo.EditorType)
        {
            case EditorType.PlainText:
            {
                var lanuage = editorInfo.SyntaxLanguage;

                // FirstOrDefault returns null for an empty alias list, so both a null language and
                // a language with no aliases show the PlainText label.
                SyntaxLanguage = lanuage?.Aliases.FirstOrDefault() ?? Resource.PlainText;
                break;
            }
            case EditorType.RichText:
            {
                SyntaxLanguage = $"{Resource.RichText}";
                break;
            }
            case EditorType.HexView:
            {
                SyntaxLanguage = $"{Resource.HexView}";
                break;
            }
            default:
            {
                SyntaxLanguage = "";
                break;
            }
        }

        if (editorInfo.EditorType is EditorType.PlainText)
        {
            // Any value other than Windows or Unix is shown as CR.
            LineEnding = editorInfo.LineEnding switch
            {
                EditorCore.LineEnding.Windows => "CRLF (Windows)",
                EditorCore.LineEnding.Unix => "LF (Unix)",
                _ => "CR (Mac)"
            };

            EncodingName = editorInfo.TextEncoding?.EncodingName ?? "";
            // A UTF8Encoding's EncodingName is the same with or without a byte-order mark, so the
            // label is taken from whether GetPreamble returns bytes instead.
            if (editorInfo.TextEncoding is UTF8Encoding)
            {
                if (editorInfo.TextEncoding.GetPreamble().Length > 0)
                {
                    EncodingName = $"UTF-8 with BOM";
                }
                else
                {
                    EncodingName = $"UTF-8";
                }
            }

            // This is reached when TextEncoding is null, and it falls back to the configured
            // default encoding's name.
            if (string.IsNullOrWhiteSpace(EncodingName))
            {
                EncodingName = WriterConfig.Instance.TextControlConfig.DefaultEncoding.EncodingName;
            }

            IsWordWrap = editorInfo.IsWordWrap;
        }
        else
        {
            //只有文本编辑器才有行结束符
            LineEnding = "";
            //只有文本编辑器才纯文本编码
            EncodingName = "";
            //只有文本编辑器才纯自动换行
            IsWordWrap = null;
        }
    }

    public void AttachEditorInfo(EditorInfo editorInfo)
    {
        // Unsubscribing first stops the previous editor from driving the bar. Attaching the same
        // instance again leaves it with exactly one handler.
        if (CurrentEditorInfo != null)
            CurrentEditorInfo.PropertyChanged -= EditorInfo_PropertyChanged;
        // This is set before UpdateEditorInfo so that the Scale and IsWordWrap setters write to
        // the new editor rather than the old one.
        CurrentEditorInfo = editorInfo;
        UpdateEditorInfo(editorInfo);
        // Any property change on the current editor rebuilds every field of the bar.
        editorInfo.PropertyChanged += EditorInfo_PropertyChanged;
    }

    private void EditorInfo_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The sender is ignored; CurrentEditorInfo is read instead, and it is the editor the
        // handler was attached to.
        UpdateEditorInfo(CurrentEditorInfo);
    }
}
