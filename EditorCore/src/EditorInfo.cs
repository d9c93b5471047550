using System.Text;
using ReactiveUI;
using TextMateSharp.Grammars;

namespace EditorCore;

/// <summary>
/// State of one editor that the status bar shows and changes: caret, counts, encoding, line
/// ending, language, zoom and modes. Each change raises PropertyChanged.
/// </summary>
public class EditorInfo : ReactiveObject
{
    private EditorType _editorType;
    public EditorType EditorType { get => _editorType; set => this.RaiseAndSetIfChanged(ref _editorType, value); }

    private int _currentLine = 1;
    public int CurrentLine { get => _currentLine; set => this.RaiseAndSetIfChanged(ref _currentLine, value); }

    private int _currentColumn = 1;
    public int CurrentColumn { get => _currentColumn; set => this.RaiseAndSetIfChanged(ref _currentColumn, value); }

    private int _selectedCharCount;
    public int SelectedCharCount { get => _selectedCharCount; set => this.RaiseAndSetIfChanged(ref _selectedCharCount, value); }

    private int _charCount;
    public int CharCount { get => _charCount; set => this.RaiseAndSetIfChanged(ref _charCount, value); }

    private int _wordCount;
    public int WordCount { get => _wordCount; set => this.RaiseAndSetIfChanged(ref _wordCount, value); }

    private bool _isModified;
    public bool IsModified { get => _isModified; set => this.RaiseAndSetIfChanged(ref _isModified, value); }

    private bool _isWordWrap;
    public bool IsWordWrap { get => _isWordWrap; set => this.RaiseAndSetIfChanged(ref _isWordWrap, value); }

    private bool _isInsertMode = true;
    public bool IsInsertMode { get => _isInsertMode; set => this.RaiseAndSetIfChanged(ref _isInsertMode, value); }

    /// <summary>
    /// A new document takes the platform's line break.
    /// </summary>
    private LineEnding _lineEnding = Environment.NewLine == "\r\n" ? LineEnding.CRLF : LineEnding.LF;
    public LineEnding LineEnding { get => _lineEnding; set => this.RaiseAndSetIfChanged(ref _lineEnding, value); }

    private Language _syntaxLanguage;
    public Language SyntaxLanguage { get => _syntaxLanguage; set => this.RaiseAndSetIfChanged(ref _syntaxLanguage, value); }

    private double _scale = 1.0;
    public double Scale { get => _scale; set => this.RaiseAndSetIfChanged(ref _scale, value); }

    private Encoding _textEncoding;
    public Encoding TextEncoding { get => _textEncoding; set => this.RaiseAndSetIfChanged(ref _textEncoding, value); }

    private string _morePositionInfo = "";
    public string MorePositionInfo { get => _morePositionInfo; set => this.RaiseAndSetIfChanged(ref _morePositionInfo, value); }

    /// <summary>
    /// Raised by SaveAsEncoding; the editor that owns this info writes its file in that encoding.
    /// </summary>
    public event EventHandler<Encoding> SaveAsEncodingEvent;

    public void SaveAsEncoding(Encoding encoding)
    {
        SaveAsEncodingEvent?.Invoke(this, encoding);
    }
}
