// Stand-in for the AvaloniaEdit.TextMate package, which is served only for Avalonia 12: the calls
// TextControl's TextBox makes (InstallTextMate, SetGrammar, SetTheme, AppliedTheme,
// TryGetThemeColor, Dispose), colouring the editor's lines with TextMateSharp's tokenizer.
using Avalonia.Media;
using Avalonia.Threading;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using TextMateSharp.Grammars;
using TextMateSharp.Internal.Grammars;
using TextMateSharp.Registry;
using TextMateSharp.Themes;

namespace AvaloniaEdit.TextMate;

public static class TextMate
{
    public static Installation InstallTextMate(this TextEditor editor, IRegistryOptions registryOptions)
    {
        return new Installation(editor, registryOptions);
    }

    /// <summary>
    /// One editor's grammar and theme. The grammar state at the end of each line is kept, so a
    /// line is tokenized from the state its previous line left; an edit drops the states from the
    /// edited line on.
    /// </summary>
    public class Installation : IDisposable
    {
        private readonly TextEditor _editor;
        private readonly Registry _registry;
        private readonly LineColorizer _colorizer;
        private readonly List<IStateStack> _endStates = new();
        private readonly Dictionary<int, IBrush> _brushes = new();
        private TextDocument _document;
        private IGrammar _grammar;
        private Theme _theme;

        /// <summary>
        /// Raised after SetTheme, so the editor can take the theme's own colours.
        /// </summary>
        public event EventHandler<Installation> AppliedTheme;

        public Installation(TextEditor editor, IRegistryOptions registryOptions)
        {
            _editor = editor;
            _registry = new Registry(registryOptions);
            _colorizer = new LineColorizer(this);
            _editor.TextArea.TextView.LineTransformers.Insert(0, _colorizer);
            _editor.DocumentChanged += Editor_DocumentChanged;
            AttachDocument(_editor.Document);
        }

        /// <summary>
        /// A null or empty scope name removes the grammar.
        /// </summary>
        public void SetGrammar(string scopeName)
        {
            _grammar = string.IsNullOrEmpty(scopeName) ? null : _registry.LoadGrammar(scopeName);
            _endStates.Clear();
            _editor.TextArea.TextView.Redraw();
        }

        public void SetTheme(IRawTheme theme)
        {
            _registry.SetTheme(theme);
            _theme = _registry.GetTheme();
            _brushes.Clear();
            _editor.TextArea.TextView.Redraw();
            AppliedTheme?.Invoke(this, this);
        }

        /// <summary>
        /// A colour of the theme's "colors" section, such as "editor.background".
        /// </summary>
        public bool TryGetThemeColor(string colorKey, out string colorString)
        {
            colorString = null;
            return _theme?.GetGuiColorDictionary()?.TryGetValue(colorKey, out colorString) == true;
        }

        public void Dispose()
        {
            _editor.TextArea.TextView.LineTransformers.Remove(_colorizer);
            _editor.DocumentChanged -= Editor_DocumentChanged;
            AttachDocument(null);
        }

        private void Editor_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            AttachDocument(_editor.Document);
        }

        private void AttachDocument(TextDocument document)
        {
            if (_document != null)
                _document.Changed -= Document_Changed;
            _document = document;
            if (_document != null)
                _document.Changed += Document_Changed;
            _endStates.Clear();
        }

        private void Document_Changed(object sender, DocumentChangeEventArgs e)
        {
            // The states from the edited line on are stale. Lines below may change colour too (an
            // opened comment, say), so the whole view is redrawn once the edit is through.
            var line = _document.GetLineByOffset(Math.Min(e.Offset, _document.TextLength)).LineNumber;
            if (_endStates.Count >= line)
                _endStates.RemoveRange(line - 1, _endStates.Count - line + 1);
            Dispatcher.UIThread.Post(() => _editor.TextArea.TextView.Redraw(), DispatcherPriority.Background);
        }

        private static readonly TimeSpan TimeLimit = TimeSpan.FromMilliseconds(500);

        private ITokenizeLineResult2 Tokenize(TextDocument document, int lineNumber)
        {
            // The states of all lines above are computed first, top down, and kept.
            while (_endStates.Count < lineNumber - 1)
            {
                var n = _endStates.Count + 1;
                var prev = n == 1 ? null : _endStates[n - 2];
                _endStates.Add(_grammar.TokenizeLine2(document.GetText(document.GetLineByNumber(n)), prev, TimeLimit).RuleStack);
            }
            var previous = lineNumber == 1 ? null : _endStates[lineNumber - 2];
            var result = _grammar.TokenizeLine2(document.GetText(document.GetLineByNumber(lineNumber)), previous, TimeLimit);
            if (_endStates.Count == lineNumber - 1)
                _endStates.Add(result.RuleStack);
            return result;
        }

        private IBrush GetBrush(int colorId)
        {
            if (_brushes.TryGetValue(colorId, out var brush))
                return brush;
            brush = Color.TryParse(_theme.GetColor(colorId), out var color) ? new SolidColorBrush(color) : null;
            _brushes[colorId] = brush;
            return brush;
        }

        private class LineColorizer : DocumentColorizingTransformer
        {
            private readonly Installation _owner;

            public LineColorizer(Installation owner)
            {
                _owner = owner;
            }

            protected override void ColorizeLine(DocumentLine line)
            {
                var owner = _owner;
                if (owner._grammar == null || owner._theme == null || CurrentContext.Document != owner._document)
                    return;
                var result = owner.Tokenize(owner._document, line.LineNumber);
                // Tokens come in pairs: the start index, then the attributes that hold the
                // theme's colour id and font style for the text up to the next start.
                var tokens = result.Tokens;
                for (var i = 0; i < tokens.Length; i += 2)
                {
                    var start = Math.Min(tokens[i], line.Length);
                    var end = i + 2 < tokens.Length ? Math.Min(tokens[i + 2], line.Length) : line.Length;
                    if (end <= start)
                        continue;
                    var foreground = EncodedTokenAttributes.GetForeground(tokens[i + 1]);
                    var fontStyle = EncodedTokenAttributes.GetFontStyle(tokens[i + 1]);
                    var brush = foreground > 0 ? owner.GetBrush(foreground) : null;
                    var italic = fontStyle > TextMateSharp.Themes.FontStyle.None && (fontStyle & TextMateSharp.Themes.FontStyle.Italic) != 0;
                    var bold = fontStyle > TextMateSharp.Themes.FontStyle.None && (fontStyle & TextMateSharp.Themes.FontStyle.Bold) != 0;
                    if (brush == null && !italic && !bold)
                        continue;
                    ChangeLinePart(line.Offset + start, line.Offset + end, element =>
                    {
                        if (brush != null)
                            element.TextRunProperties.SetForegroundBrush(brush);
                        if (italic || bold)
                        {
                            var typeface = element.TextRunProperties.Typeface;
                            element.TextRunProperties.SetTypeface(new Typeface(typeface.FontFamily,
                                italic ? Avalonia.Media.FontStyle.Italic : typeface.Style,
                                bold ? FontWeight.Bold : typeface.Weight));
                        }
                    });
                }
            }
        }
    }
}
