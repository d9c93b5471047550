/*
 * Holds the options every text box reads: nullable on/off flags, a base font size and nullable
 * colours. Each setter goes through ReactiveUI's RaiseAndSetIfChanged, so PropertyChanged fires
 * only when a value actually changes, and EditorCoreCtrl relays that event to its editor. Colours
 * are stored in the settings JSON through ColorJsonConverter, and DefaultEncoding is left out of
 * the JSON. Reset writes the defaults back onto the same object, so editors bound to this instance
 * pick up the change without being rebound.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia.Media;
using ReactiveUI;

namespace EditorCore;

/// <summary>
/// Editor options shared by every text box. A null colour means the editor's built-in default.
/// </summary>
public class TextControlConfig : ReactiveObject
{
    /// <summary>
    /// The flags are bool? but each starts with a concrete value. Assigning the value a flag
    /// already holds raises nothing.
    /// </summary>
    private bool? _enableLineNumbers = true;
    public bool? EnableLineNumbers { get => _enableLineNumbers; set => this.RaiseAndSetIfChanged(ref _enableLineNumbers, value); }

    private bool? _isWordWrap = false;
    public bool? IsWordWrap { get => _isWordWrap; set => this.RaiseAndSetIfChanged(ref _isWordWrap, value); }

    private bool? _enableColumnSelection = true;
    public bool? EnableColumnSelection { get => _enableColumnSelection; set => this.RaiseAndSetIfChanged(ref _enableColumnSelection, value); }

    private bool? _highlightCurrentLine = true;
    public bool? HighlightCurrentLine { get => _highlightCurrentLine; set => this.RaiseAndSetIfChanged(ref _highlightCurrentLine, value); }

    private bool? _showEndOfLine = false;
    public bool? ShowEndOfLine { get => _showEndOfLine; set => this.RaiseAndSetIfChanged(ref _showEndOfLine, value); }

    private bool? _showSpaces = false;
    public bool? ShowSpaces { get => _showSpaces; set => this.RaiseAndSetIfChanged(ref _showSpaces, value); }

    private bool? _showTabs = false;
    public bool? ShowTabs { get => _showTabs; set => this.RaiseAndSetIfChanged(ref _showTabs, value); }

    private bool? _showBoxForControlCharacters = true;
    public bool? ShowBoxForControlCharacters { get => _showBoxForControlCharacters; set => this.RaiseAndSetIfChanged(ref _showBoxForControlCharacters, value); }

    private bool? _enableFolding = true;
    public bool? EnableFolding { get => _enableFolding; set => this.RaiseAndSetIfChanged(ref _enableFolding, value); }

    private bool? _enableScrollPreview = false;
    public bool? EnableScrollPreview { get => _enableScrollPreview; set => this.RaiseAndSetIfChanged(ref _enableScrollPreview, value); }

    /// <summary>
    /// Base size before zoom: EditorCoreCtrl.GetFontSize multiplies it by EditorInfo.Scale, so 14
    /// at a scale of 1.5 gives 21.
    /// </summary>
    private double _defaultFontSize = 14;
    public double DefaultFontSize { get => _defaultFontSize; set => this.RaiseAndSetIfChanged(ref _defaultFontSize, value); }

    /// <summary>
    /// Every colour starts as null and is read and written through ColorJsonConverter via the
    /// attribute on its property.
    /// </summary>
    private Color? _selectionColor;
    [JsonConverter(typeof(ColorJsonConverter))]
    public Color? SelectionColor { get => _selectionColor; set => this.RaiseAndSetIfChanged(ref _selectionColor, value); }

    private Color? _currentLineBackgroundColor;
    [JsonConverter(typeof(ColorJsonConverter))]
    public Color? CurrentLineBackgroundColor { get => _currentLineBackgroundColor; set => this.RaiseAndSetIfChanged(ref _currentLineBackgroundColor, value); }

    private Color? _currentLineBorderColor;
    [JsonConverter(typeof(ColorJsonConverter))]
    public Color? CurrentLineBorderColor { get => _currentLineBorderColor; set => this.RaiseAndSetIfChanged(ref _currentLineBorderColor, value); }

    private Color? _spellErrorBackgroundColor;
    [JsonConverter(typeof(ColorJsonConverter))]
    public Color? SpellErrorBackgroundColor { get => _spellErrorBackgroundColor; set => this.RaiseAndSetIfChanged(ref _spellErrorBackgroundColor, value); }

    private Color? _spellErrorStrokeColor;
    [JsonConverter(typeof(ColorJsonConverter))]
    public Color? SpellErrorStrokeColor { get => _spellErrorStrokeColor; set => this.RaiseAndSetIfChanged(ref _spellErrorStrokeColor, value); }

    /// <summary>
    /// Used for new documents and when nothing is detected; UTF-8 without a byte order mark.
    /// </summary>
    [JsonIgnore]
    public Encoding DefaultEncoding { get; set; } = new UTF8Encoding(false);

    /// <summary>
    /// Puts every option back to its default, in place, so editors bound to this instance follow.
    /// </summary>
    public void Reset()
    {
        // The fresh instance supplies the defaults from the field initializers, so they are
        // written in one place only. Assigning through the setters rather than the fields raises
        // PropertyChanged for each option that differs. An option added to the class must also be
        // copied here, or Reset leaves it as it is. DefaultEncoding is not copied and keeps its
        // current value.
        var d = new TextControlConfig();
        EnableLineNumbers = d.EnableLineNumbers;
        IsWordWrap = d.IsWordWrap;
        EnableColumnSelection = d.EnableColumnSelection;
        HighlightCurrentLine = d.HighlightCurrentLine;
        ShowEndOfLine = d.ShowEndOfLine;
        ShowSpaces = d.ShowSpaces;
        ShowTabs = d.ShowTabs;
        ShowBoxForControlCharacters = d.ShowBoxForControlCharacters;
        EnableFolding = d.EnableFolding;
        EnableScrollPreview = d.EnableScrollPreview;
        DefaultFontSize = d.DefaultFontSize;
        // The colours return to null, which means each editor's built-in colour.
        SelectionColor = d.SelectionColor;
        CurrentLineBackgroundColor = d.CurrentLineBackgroundColor;
        CurrentLineBorderColor = d.CurrentLineBorderColor;
        SpellErrorBackgroundColor = d.SpellErrorBackgroundColor;
        SpellErrorStrokeColor = d.SpellErrorStrokeColor;
    }
}

/// <summary>
/// Writes a colour as "#AARRGGBB" so the settings file reads back the same colour.
/// </summary>
public class ColorJsonConverter : JsonConverter<Color?>
{
    /// <summary>
    /// Any token other than a string, and any text that Color.TryParse rejects, gives null rather
    /// than an exception. A bad colour entry in the settings file therefore falls back to the
    /// built-in colour.
    /// </summary>
    public override Color? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var text = reader.TokenType == JsonTokenType.String ? reader.GetString() : null;
        return text != null && Color.TryParse(text, out var color) ? color : null;
    }

    /// <summary>
    /// A null colour is written as JSON null, so a colour that was cleared is still cleared when
    /// the settings are read back.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, Color? value, JsonSerializerOptions options)
    {
        if (value == null)
            writer.WriteNullValue();
        else
            writer.WriteStringValue(value.Value.ToString());
    }
}
