/*
 * Hosts an AvaloniaEdit editor inside an EditorCoreCtrl and ties it to the shared EditorInfo
 * status object, the TextControlConfig settings, a TextMate grammar installation and the
 * SpellErrorManager singleton. Files are read on a worker thread into a TextDocument, which is
 * then handed to the UI thread. Changes to EditorInfo (encoding, line ending, language, wrap,
 * scale, insert mode) flow back into the editor through one PropertyChanged handler. Caret moves
 * and pointer hover look up spelling-error elements on the visual line and drive a floating
 * WindowAction, whose accept or reject buttons edit the document. Every change to the current
 * document re-keys the line-number bookmarks and recomputes foldings, and keyboard shortcuts run
 * the line, case, indent and bookmark helpers.
 */
using AvaloniaEdit;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using AvaloniaEdit.Document;
using Avalonia;
using Avalonia.Controls;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;
using Avalonia.Input;
using Ursa.Controls;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.Media;
using CheckLib;
using EditorCore;
using AvaloniaEdit.Folding;
using Avalonia.Threading;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;
using AvaloniaEdit.Indentation;
using Avalonia.LogicalTree;
using AvaloniaEdit.TextMate;
using TextMateSharp.Grammars;
using TextControl.Properties;

namespace TextControl
{
    public partial class TextBox : EditorCoreCtrl
    {
        #region 成员

        /// <summary>
        /// TextMate grammar and theme hookup for textEditor. It is created in the constructor, its
        /// AppliedTheme event pushes theme colours into the editor, and it is disposed when the
        /// control is unloaded.
        /// </summary>
        private TextMate.Installation _textMateInstallation;
		
        /// <summary>
        /// Theme and grammar registry. It is also used to map file extensions and language ids to
        /// TextMate languages and scopes, and callers elsewhere use null-conditional access on it.
        /// </summary>
        private RegistryOptions _registryOptions;

        // 代码折叠相关成员
        private FoldingManager _foldingManager;
   
        /// <summary>
        /// Holds a BraceFoldingStrategy, an XmlFoldingStrategy or null. UpdateFolding type-tests it
        /// to call the right UpdateFoldings, because the field is typed as object.
        /// </summary>
        private object _foldingStrategy;

        /// <summary>
        /// Spell-check popup, created lazily by ShowActionWindow the first time an error is shown
        /// and then reused. It is hidden on focus loss or when the control turns invisible, and
        /// closed when the control leaves the logical tree.
        /// </summary>
        public WindowAction _windowAction;
      
        /// <summary>
        /// Error element under the caret, set by Caret_PositionChanged. The popup's accept and
        /// reject handlers read this field at click time, not the element that was passed when the
        /// popup was shown.
        /// </summary>
        private VisualLineElement _elementHasError;

        /// <summary>
        /// Added to the text view's line transformers so spelling errors get painted. It receives
        /// the same TextControlConfig as the manager.
        /// </summary>
        private SpellingErrorColorizer _spellingErrorColorizer;

        /// <summary>
        /// Last line ending applied by ChangeLineEnding. It is null until the first call, so the
        /// first request always runs the normalisation.
        /// </summary>
        private LineEnding? _lineEnding;

        // 鼠标悬浮存储
        private VisualLineElement _visualLineElementPrev;

        /// <summary>
        /// Background the hovered element had before TextView_PointerMoved recoloured it. It is
        /// paired with _visualLineElementPrev and restored on the next pointer move.
        /// </summary>
        private IBrush _brushPrev;

        public TextBoxModel Model { get; set; }

        /// <summary>
        /// Defaults to an empty string and binds one way from the source.
        /// </summary>
        public static readonly StyledProperty<string> TextProperty =
            AvaloniaProperty.Register<TextBox, string>(
                nameof(Text),
                defaultValue: string.Empty, 
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// Binds OneWayToSource, so a bound view model sees the loading state. LoadFileAsync sets
        /// it, and LoadFile or its error path clears it.
        /// </summary>
        public static readonly StyledProperty<bool> IsFileLoadingProperty =
            AvaloniaProperty.Register<TextBox, bool>(
                nameof(IsFileLoading), 
                false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWayToSource 
            );

        /// <summary>
        /// 编辑器文本内容属性
        /// </summary>
        public string Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
      
        public bool IsFileLoading
        {
            get => GetValue(IsFileLoadingProperty);
            set => SetValue(IsFileLoadingProperty, value);
        }

        #endregion 

        /// <summary>
        /// Falls back to 14 when the editor part does not exist yet.
        /// </summary>
        public override double GetEditorFontSize()
        {
            return textEditor?.FontSize ?? 14;
        }

        /// <summary>
        /// Writes straight to the editor; the next UpdateConfig run or Scale change replaces it
        /// with GetFontSize.
        /// </summary>
        public override void SetEditorFontSize(double fontSize)
        {
            textEditor.FontSize = fontSize;
        }

        #region 公共方法

        public TextBox()
        {
            // Model is created and subscribed before InitializeComponent. textEditor and
            // scrollPreview come from the markup and can only be used after that call.
            Model = new TextBoxModel();
           
            Model.PropertyChanged += Model_PropertyChanged;
            EditorInfo.EditorType = EditorType.TextControl;
            InitializeComponent();
            Unloaded += TextBox_Unloaded;
           
            #region 绑定事件

            // Caret line and column are mirrored into EditorInfo on every move, and the selection
            // length on every selection change.
            textEditor.TextArea.Caret.PositionChanged += (s, e) =>
            {
                EditorInfo.CurrentLine = textEditor.TextArea.Caret.Line;
                EditorInfo.CurrentColumn = textEditor.TextArea.Caret.Column;
            };
            textEditor.TextArea.SelectionChanged += (s, e) =>
            {
                EditorInfo.SelectedCharCount = textEditor.TextArea.Selection.Length;
            };
            EditorInfo.PropertyChanged += EditorInfo_PropertyChanged;
            // An encoding chosen elsewhere for saving is routed to SaveAsEncoding. The returned
            // task is not awaited.
            EditorInfo.SaveAsEncodingEvent += (sender, encoding) =>
            {
                SaveAsEncoding(encoding);
            };

            #endregion 绑定事件

            #region 拼写检查错误彩色显示

            // The colorizer and the shared SpellErrorManager.Instance both receive this control's
            // config. Any later instance that assigns the manager's config replaces this one's.
            _spellingErrorColorizer = new SpellingErrorColorizer();
            textEditor.TextArea.TextView.LineTransformers.Add(_spellingErrorColorizer);
            SpellErrorManager.Instance.TextControlConfig = TextControlConfig;
            if (_spellingErrorColorizer != null)
            {
                _spellingErrorColorizer.TextControlConfig = TextControlConfig;
            }

            // A second caret handler looks up spelling errors at the caret. Pointer moves give
            // hover highlighting, and losing focus hides the popup.
            textEditor.TextArea.Caret.PositionChanged += Caret_PositionChanged;
            textEditor.TextArea.TextView.PointerMoved += TextView_PointerMoved;
            // Only the document present now is hooked here. The DocumentChanged handler below
            // moves the subscription when LoadFile swaps documents.
            textEditor.TextArea.Document.Changed += Document_Changed;
            textEditor.TextArea.LostFocus += TextView_LostFocus;

            #endregion

            textEditor.FontSize = GetFontSize();
            textEditor.TextChanged += TextEditor_TextChanged;

            #region 文档缩略图
            // The preview is initialised only when it is enabled at construction. Later config
            // changes do not show or hide it here.
            if (TextControlConfig.EnableScrollPreview == true)
            {
                scrollPreview.Initialize(textEditor);
            }
            else
            {
                ((Visual)scrollPreview).IsVisible = false;
            }
            #endregion

            #region AvaloniaEdit设置项

            textEditor.Options.EnableHyperlinks = false;
            textEditor.Options.EnableEmailHyperlinks = false;
            textEditor.Options.EnableTextDragDrop = true;
            // The Insert key switches overwrite mode, and EditorInfo.IsInsertMode follows it.
            textEditor.Options.AllowToggleOverstrikeMode = true;
            // Uses an inverse mapping: overstrike on means insert mode off. The IsInsertMode
            // branch of EditorInfo_PropertyChanged writes the value back, so the two stay linked
            // both ways.
            textEditor.TextArea.GetObservable(TextArea.OverstrikeModeProperty).Subscribe(overstrike => EditorInfo.IsInsertMode = !overstrike);
            // The bookmark gutter is inserted at index 0, so it sits to the left of the other
            // margins, such as line numbers.
            textEditor.TextArea.LeftMargins.Insert(0, new BookMarkMargin(this));
            // Moves the Document_Changed subscription from the old document to the new one. This
            // keeps bookmarks and foldings tracking the text after a load.
            textEditor.DocumentChanged += (s, e) =>
            {
                if (e.OldDocument != null) e.OldDocument.Changed -= Document_Changed;
                if (e.NewDocument != null) e.NewDocument.Changed += Document_Changed;
            };
            SetupKeyBindings();

            #endregion 

            // Applies the config before the theme is installed. Later theme application writes the
            // selection and current-line brushes again, and a later UpdateConfig writes its own
            // values back; whichever runs last is what shows.
            UpdateConfig();

            #region 主题

            // The starting theme follows the application's current variant. The light variant
            // picks LightPlus; anything else, dark or unset, picks DarkPlus.
            _registryOptions = new RegistryOptions(Application.Current?.ActualThemeVariant == ThemeVariant.Light ? ThemeName.LightPlus : ThemeName.DarkPlus);
            _textMateInstallation = textEditor.InstallTextMate(_registryOptions);
             // UpdateTheme is called only after this subscription, so the theme it sets reaches
             // the editor through ApplyThemeColorsToEditor.
             _textMateInstallation.AppliedTheme += TextMateInstallationOnAppliedTheme;

            UpdateTheme();

            #region 主题设置
            // Live switching between light and dark is hooked only on Windows, and only when
            // platform settings exist. Elsewhere the theme picked at construction stays.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (Application.Current?.PlatformSettings != null)
                {
                    Application.Current.ActualThemeVariantChanged += Application_ActualThemeVariantChanged;
                }
            }
            #endregion

            #endregion 主题

            #region 窗体动作

            // Hides the popup whenever the control becomes invisible, so it does not float over
            // other content.
            this.GetObservable(IsVisibleProperty).Subscribe(isVisible =>
            {
                if (isVisible == false)
                {
                    _windowAction?.Hide();
                }
            });

            #endregion
        }

        /// <summary>
        /// Pushes the current config to the spell components and redraws, so error colouring uses
        /// it. It then reapplies all editor options.
        /// </summary>
        public override void TextControlConfigChanged()
        {
            SpellErrorManager.Instance.TextControlConfig = TextControlConfig; 
            if (_spellingErrorColorizer != null)
            {
                _spellingErrorColorizer.TextControlConfig = TextControlConfig;
                textEditor.TextArea.TextView.Redraw();
            }
            UpdateConfig();
        }

        /// <summary>
        /// Bookmarks are keyed by 1-based line number, the same numbering the caret uses.
        /// </summary>
        public bool HasBookmark(int lineNumber)
        {
            return Model.Bookmarks.ContainsKey(lineNumber);
        }

        /// <summary>
        /// Returns null when the line has no bookmark.
        /// </summary>
        public BookMark GetBookmark(int lineNumber)
        {
            return Model.Bookmarks.TryGetValue(lineNumber, out var bookmark) ? bookmark : null;
        }

        public void SelectAll()
        {
            textEditor.SelectAll();
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// Picks the TextMate theme from the current application variant. Setting it raises
        /// AppliedTheme, which recolours the editor.
        /// </summary>
        private void UpdateTheme()
        {
            if (Application.Current?.ActualThemeVariant == ThemeVariant.Light)
            {
                _textMateInstallation?.SetTheme(_registryOptions?.LoadTheme(ThemeName.LightPlus));
            }
            else
            {
                _textMateInstallation?.SetTheme(_registryOptions?.LoadTheme(ThemeName.DarkPlus));
            }
        }
       
        private void TextMateInstallationOnAppliedTheme(object sender, TextMate.Installation e) 
        {
            ApplyThemeColorsToEditor(e);
        }

        /// <summary>
        /// Each theme key that is missing or cannot be parsed has a fallback. Selection falls back
        /// to the application resource TextAreaSelectionBrush, if that is a brush. Current line
        /// falls back to the view's default highlight colours. Line numbers fall back to the editor
        /// foreground just set. Background and foreground have no fallback and keep their previous
        /// values.
        /// </summary>
        private void ApplyThemeColorsToEditor(TextMate.Installation e)
        {
            ApplyBrushAction(e, "editor.background", brush => textEditor.Background = brush);
            ApplyBrushAction(e, "editor.foreground", brush =>  textEditor.Foreground = brush);
            if (!ApplyBrushAction(e, "editor.selectionBackground", brush => textEditor.TextArea.SelectionBrush = brush))
            {
                // 默认值
                if (Application.Current.TryGetResource("TextAreaSelectionBrush", out var colorKey))
                {
                    if (colorKey is IBrush b)
                    {
                        textEditor.TextArea.SelectionBrush = b;
                    }
                }
            }
            if (!ApplyBrushAction(e, "editor.lineHighlightBackground", brush =>
                {
                    textEditor.TextArea.TextView.CurrentLineBackground = brush;
                    textEditor.TextArea.TextView.CurrentLineBorder = new Pen(brush);
                }))
            {
                textEditor.TextArea.TextView.SetDefaultHighlightLineColors();
            }

            if (!ApplyBrushAction(e, "editorLineNumber.foreground", brush =>  textEditor.LineNumbersForeground = brush))
            {
                // Uses the foreground assigned above, so line numbers match the text colour when
                // the theme has no line-number colour.
                textEditor.LineNumbersForeground = textEditor.Foreground;
            }
        }

        /// <summary>
        /// Returns true only when the key exists and its string parses as an Avalonia colour; the
        /// action then receives a new SolidColorBrush. For example, a key whose value is not a
        /// colour string returns false, and the caller's fallback runs.
        /// </summary>
        private bool ApplyBrushAction(TextMate.Installation e, string colorKeyNameFromJson, System.Action<IBrush> applyColorAction)
        {
            if (!e.TryGetThemeColor(colorKeyNameFromJson, out string colorString))
                return false;

            if (!Avalonia.Media.Color.TryParse(colorString, out Avalonia.Media.Color color))
                return false;

            var colorBrush = new SolidColorBrush(color);
            applyColorAction(colorBrush);
            return true;
        }

        private void Application_ActualThemeVariantChanged(object sender, EventArgs e)
        {
            UpdateTheme();
        }

        /// <summary>
        /// Detaches the application-wide theme handler so the application no longer references this
        /// control. It then clears the text and disposes the TextMate installation.
        /// </summary>
        private void TextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null)
            {
                Application.Current.ActualThemeVariantChanged -= Application_ActualThemeVariantChanged;
            }
            if (textEditor != null)
            {
                textEditor.Clear();
                _textMateInstallation?.Dispose();
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Any config property change reapplies all options and rebuilds folding for the first
        /// alias of the current language.
        /// </summary>
        protected override void TextControlConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateConfig();
            UpdateFoldingSetting(EditorInfo.SyntaxLanguage?.Aliases?.FirstOrDefault());
        }


        /// <summary>
        /// Copies the config into editor options. Nullable bool settings count as on only when
        /// exactly true, and null colours fall back to the fixed ARGB values written here.
        /// </summary>
        private void UpdateConfig()
        {
            textEditor.TextArea.TextView.Margin = new Thickness(5, 0, 0, 0);
            EditorInfo.IsWordWrap = TextControlConfig.IsWordWrap == true;
            textEditor.Options.HighlightCurrentLine = TextControlConfig.HighlightCurrentLine == true;
            textEditor.Options.EnableRectangularSelection = TextControlConfig.EnableColumnSelection == true;
            textEditor.Options.EnableHyperlinks = true;
            textEditor.Options.EnableEmailHyperlinks = true;

            textEditor.WordWrap = TextControlConfig.IsWordWrap == true;
            textEditor.TextArea.SelectionBrush = new SolidColorBrush(TextControlConfig.SelectionColor ?? Avalonia.Media.Color.FromArgb(250, 150, 198, 235));
            textEditor.TextArea.TextView.CurrentLineBackground = new SolidColorBrush(TextControlConfig.CurrentLineBackgroundColor ?? Avalonia.Media.Color.FromArgb(100,150,198,235));
            textEditor.TextArea.TextView.CurrentLineBorder = new Pen(new SolidColorBrush(TextControlConfig.CurrentLineBorderColor ?? Avalonia.Media.Color.FromArgb(100, 150, 198, 235)));
            textEditor.FontSize = GetFontSize();
            textEditor.ShowLineNumbers = TextControlConfig.EnableLineNumbers == true;
            textEditor.Options.ShowEndOfLine = TextControlConfig.ShowEndOfLine == true;
            textEditor.Options.ShowSpaces = TextControlConfig.ShowSpaces == true;
            textEditor.Options.ShowTabs = TextControlConfig.ShowTabs == true;
            textEditor.Options.ShowBoxForControlCharacters = TextControlConfig.ShowBoxForControlCharacters == true;

        }

        /// <summary>
        /// Dispatches on the property name string. The names must match EditorInfo's property names
        /// exactly, and properties not listed are ignored.
        /// </summary>
        private void EditorInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TextEncoding")
            {
                // A new encoding re-reads the open file from disk in that encoding, so unsaved
                // edits are replaced by the file content. With no file name, only the EditorInfo
                // value changes. The load task is not awaited.
                if (!string.IsNullOrEmpty(FullFileName))
                {
                    LoadFileAsync(FullFileName, EditorInfo.TextEncoding);
                }
            }
            else if (e.PropertyName == "IsWordWrap")
            {
                textEditor.WordWrap = EditorInfo.IsWordWrap;
            }
            else if (e.PropertyName == "LineEnding")
            {
                ChangeLineEnding(EditorInfo.LineEnding);
            }
            else if (e.PropertyName == "SyntaxLanguage")
            {
                SetSyntaxLanguage(EditorInfo.SyntaxLanguage);             
            }
            else if (e.PropertyName == "Scale")
            {
                textEditor.FontSize = GetFontSize();
            }
            else if (e.PropertyName == "IsInsertMode")
            {
                // Inverse of the overstrike subscription in the constructor.
                textEditor.TextArea.OverstrikeMode = !EditorInfo.IsInsertMode;
            }
        }

        /// <summary>
        /// Normalises every line break to the requested marker. Each break is first reduced to
        /// "\n", with "\r\n" handled before a lone "\r" so a CRLF pair becomes one break, not two;
        /// each is then expanded. Example: "a\r\nb\rc" becomes "a\nb\nc", and for CRLF
        /// "a\r\nb\r\nc". Unknown enum values use CRLF.
        /// </summary>
        private void ChangeLineEnding(LineEnding lineEnding)
        {
            if (_lineEnding == lineEnding)
                return;
            string lineEndMarker = lineEnding switch
            {
                LineEnding.CRLF => "\r\n",
                LineEnding.LF => "\n",
                LineEnding.CR => "\r",
                _ => "\r\n"
            };

            var text = textEditor.Text;
            string normalizedText = text
                .Replace("\r\n", "\n")
                .Replace("\r", "\n")
                .Replace("\n", lineEndMarker);
            // Text is reassigned only when something changed, which avoids a needless TextChanged
            // and a modified mark. Reassigning replaces the whole text.
            if (text != normalizedText)
            {
                textEditor.Text = normalizedText;
            }
            // Cached even when no rewrite happened, so a repeated request for the same ending does
            // nothing.
            _lineEnding = lineEnding;
        }

        /// <summary>
        /// Any text change marks the editor modified and recounts words over the whole text. Tokens
        /// are split on whitespace and the listed ASCII and full-width punctuation. Inside each
        /// token, every code point in the listed ranges counts as a word of its own. Example: a
        /// token of three such characters followed by two Latin letters has chineseCount 3, adds 2,
        /// and counts as three words. A token with none of them counts as one.
        /// </summary>
        private void TextEditor_TextChanged(object sender, EventArgs e)
        {
            EditorInfo.IsModified = true;
            string[] words = textEditor.Text.Split(new[] { ' ', '\n', '\r', '\t',';',',','!', '"', '\'', ')', '(', '[', ']', '{', '}', '<', '>', '《','》', '“','”','‘','’','【','】','，','。','？','！'}, 
                StringSplitOptions.RemoveEmptyEntries);
            int wordCount = words.Length;
            foreach (var word in words)
            {
                int chineseCount = 0;
                for (int i = 0; i < word.Length; i++)
                {
                    // A surrogate pair is combined into one code point, and i is advanced past its
                    // low half, so a character above U+FFFF is tested and counted once.
                    int c = char.IsSurrogatePair(word, i) ? char.ConvertToUtf32(word, i++) : word[i];
                    if (c >= 0x4E00 && c <= 0x9FFF || 
                        c >= 0x3400 && c <= 0x4DBF ||
                        c >= 0x20000 && c <= 0x2A6DF ||
                        c >= 0x2A700 && c <= 0x2B73F ||
                        c >= 0x2B740 && c <= 0x2B81F ||
                        c >= 0x2B820 && c <= 0x2CEAF ||
                        c >= 0x2CEB0 && c <= 0x2EBEF ||
                        c >= 0xF900 && c <= 0xFAFF ||
                        c >= 0x2F800 && c <= 0x2FA1F)
                    {
                        chineseCount++;
                    }
                }
                if (chineseCount > 0)
                {
                    wordCount += chineseCount -1;
                }
            }
            
            // CharCount is the UTF-16 length, so a character outside the basic plane counts as two
            // here, unlike in the word count.
            EditorInfo.CharCount = textEditor.Document.TextLength;
            EditorInfo.WordCount = wordCount;
        }


        /// <summary>
        /// Keeps the popup open when focus left because the user clicked into it; otherwise hides
        /// it.
        /// </summary>
        private void TextView_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_windowAction != null && _windowAction.IsPointerOver == false)
            {
                _windowAction?.Hide();
            }
        }
  
        /// <summary>
        /// Closes the popup window, not just hides it, when the control leaves the logical tree.
        /// </summary>
        protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromLogicalTree(e);
            _windowAction?.Close();
        }

        /// <summary>
        /// Finds a spelling-error element at the caret and shows the popup under it, or hides the
        /// popup when there is none. An element matches when the caret's visual column lies within
        /// it, both ends included. Example: an element at visual column 4 with length 5 matches
        /// columns 4 through 9.
        /// </summary>
        private void Caret_PositionChanged(object sender, EventArgs e)
        {
            if (textEditor == null)
                return;
            var position = this.textEditor.TextArea.Caret.Position;
            int lineNumber = position.Line;
            DocumentLine line = textEditor.Document.GetLineByNumber(lineNumber);
            // GetVisualLine returns null for a line that is not currently laid out. In that case
            // no error is looked up and the popup is hidden.
            var visualLine = textEditor.TextArea.TextView.GetVisualLine(lineNumber);

            _elementHasError = null;
            if (visualLine != null)
            {
                for (var i = 0; i < visualLine.Elements.Count; i++)
                {
                    var visualLineElement = visualLine.Elements[i];
                    if (visualLineElement.VisualColumn + visualLineElement.VisualLength >= textEditor.TextArea.Caret.VisualColumn &&
                        visualLineElement.VisualColumn <= textEditor.TextArea.Caret.VisualColumn)
                    {
                        if (SpellErrorManager.Instance.ElementHasError(visualLineElement))
                        {
                            _elementHasError = visualLineElement;
                            break;
                        }
                    }
                    // When the caret sits exactly at the end of an element without an error, the
                    // next element is also checked. In the example above, with the caret at column
                    // 9, an error word starting at column 9 is still found.
                    if (_elementHasError == null && (visualLineElement.VisualColumn + visualLineElement.VisualLength == textEditor.TextArea.Caret.VisualColumn) && i < visualLine.Elements.Count - 1)
                    {
                        // 最后一个单词
                        var visualLineElementNext = visualLine.Elements[i + 1];
                        if (SpellErrorManager.Instance.ElementHasError(visualLineElementNext))
                        {
                            _elementHasError = visualLineElementNext;
                            break;
                        }
                        
                    }
                }
            }
            if (_elementHasError != null && visualLine != null)
            {
                // The point is the bottom of the caret line in view coordinates. It is made
                // relative to the viewport by subtracting the scroll offset, then converted to
                // screen pixels for the popup.
                var pos = new TextViewPosition(textEditor.TextArea.Caret.Line, textEditor.TextArea.Caret.Column);
                var point = this.textEditor.TextArea.TextView.GetVisualPosition(pos, VisualYPosition.LineBottom) - textEditor.TextArea.TextView.ScrollOffset;
                var screenPoint = this.textEditor.TextArea.TextView.PointToScreen(point);

                ShowActionWindow(_elementHasError, screenPoint);
            }
            else
            {
                _windowAction?.Hide();
            }
        }

        // 执行动作
        private void DoAction(VisualLineElement element, CheckResult checkResult, bool accept)
        {
            // Applies or dismisses one spelling result. On accept, the element's document range
            // starts at its visual line's StartOffset plus RelativeTextOffset and spans
            // DocumentLength characters. Delete replaces that range with nothing; Replace uses the
            // first word of the first suggestion, or empty text if there is none. Exceptions are
            // traced, not thrown.
            try
            {
                if (element != null && checkResult != null)
                {
                    if (accept)
                    {
                        if (element is VisualLineText visualLineText)
                        {
                            for (int i = 0; i < visualLineText.ParentVisualLine.Elements.Count; i++)
                            {
                                if (visualLineText.ParentVisualLine.Elements[i] == element)
                                {
                                    break;
                                }
                            }

                            if (checkResult.ActionType == ActionType.Delete)
                            {
                                textEditor.Document.Replace(visualLineText.ParentVisualLine.StartOffset + visualLineText.RelativeTextOffset,
                               visualLineText.DocumentLength, new StringTextSource(""));
                            }
                            else if (checkResult.ActionType == ActionType.Replace)
                            {
                                string replaceWord = checkResult.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word ?? "";
                                textEditor.Document.Replace(visualLineText.ParentVisualLine.StartOffset + visualLineText.RelativeTextOffset,
                                    visualLineText.DocumentLength, new StringTextSource(replaceWord));
                            }
                            else if (checkResult.ActionType == ActionType.Insert)
                            {
                                // For Insert, IndexInsert is made relative to Pos.IndexBegin. The
                                // first suggestion is inserted into Wrong at that index, and the
                                // result replaces the element's range. Example: IndexBegin 10,
                                // IndexInsert 13 and Wrong "abcdef" give index2 3 and "abc" + word
                                // + "def". A null Pos makes the lifted comparison false, so
                                // nothing is inserted.
                                if (checkResult.IndexInsert != null && checkResult.IndexInsert >= checkResult.Pos?.IndexBegin)
                                {
                                    var index2 = checkResult.IndexInsert - checkResult.Pos?.IndexBegin;
                                    if (index2 != null && checkResult.Wrong != null && checkResult.Wrong.Length > index2.Value)
                                    {
                                        var word = checkResult.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word ?? "";
                                        var wordNew = checkResult.Wrong.Insert(index2.Value, word);
                                        textEditor.Document.Replace(visualLineText.ParentVisualLine.StartOffset + visualLineText.RelativeTextOffset,
                                            visualLineText.DocumentLength, new StringTextSource(wordNew));
                                    }
                                }
                            }
                        }
                    }
                    // Reached for both accept and reject, so reject only clears the marking and
                    // leaves the text as it is.
                    SpellErrorManager.Instance.RemoveSpellError(element);
                    textEditor.TextArea.TextView.InvalidateVisual();
                    textEditor.TextArea.TextView.Redraw();
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError(exception.ToString());
            }
        }

       
        /// <summary>
        /// Replaces the shared manager's results and redraws, so the colorizer paints the new
        /// errors.
        /// </summary>
        public override void SetAllCheckResult(AllCheckResult allCheckResult)
        {
            SpellErrorManager.Instance.SetAllCheckResult(allCheckResult);
            textEditor.TextArea.TextView.Redraw();
        }

        /// <summary>
        /// Returns null when the editor part is missing.
        /// </summary>
        public override string GetTextForCheck()
        {
            return textEditor?.Text;
        }
        
        /// <summary>
        /// Centres the popup horizontally on the screen point, using 200 pixels as the width when
        /// Width is NaN or not positive. Example: X 500 with the fallback width gives a left edge
        /// of 400. The window is created once and then only moved, given the new result and shown.
        /// </summary>
        private void ShowActionWindow(VisualLineElement element, PixelPoint screenPoint)
        {
            CheckResult checkResult = SpellErrorManager.Instance.GetCheckResult(element);

            PixelPoint? pos = null;

            if (_windowAction == null)
            {
                _windowAction = new WindowAction();
                // Accept and reject read _elementHasError when clicked, so they act on the error
                // the caret sits on at that moment.
                _windowAction.EventAccept += (s, e) =>
                {
                    DoAction(_elementHasError, SpellErrorManager.Instance.GetCheckResult(_elementHasError), true);
                };
                _windowAction.EventReject += (s, e) =>
                {
                    DoAction(_elementHasError, SpellErrorManager.Instance.GetCheckResult(_elementHasError), false);
                };

                EventHandler? handler = null;

                // A self-removing handler: `handler` must already hold the delegate to unsubscribe
                // it, which is why it is declared as null first. It reads `pos`, which this same
                // call assigns further down before Show, and reapplies that position on the first
                // open.
                handler = (sender, e) =>
                {
                    if (pos != null)
                    {
                        _windowAction.Position = pos.Value;
                    }
                    if (handler != null)
                    {
                        _windowAction.Opened -= handler;
                    }
                };

                _windowAction.Opened += handler;
            }

            double ctlWidth = this._windowAction.Width;
            if (double.IsNaN(ctlWidth) || ctlWidth <= 0)
            {
                ctlWidth = 200;
            }
            pos = new PixelPoint((int)(screenPoint.X - ctlWidth / 2), screenPoint.Y);
            _windowAction.Position = pos.Value;

            _windowAction.Model.CheckResult = checkResult;
            _windowAction.Show();
        }


        /// <summary>
        /// First restores the background of the previously hovered element. It then tints the error
        /// element under the pointer with SpellErrorBackgroundColor or a fixed fallback. Unlike the
        /// caret lookup, the column test here is half-open: an element at column 4 with length 5
        /// covers columns 4 to 8.
        /// </summary>
        private void TextView_PointerMoved(object sender, PointerEventArgs e)
        {
            if (_visualLineElementPrev != null)
            {
                _visualLineElementPrev.BackgroundBrush = _brushPrev;
                _visualLineElementPrev = null;
                _brushPrev = null;
                textEditor.TextArea.TextView.InvalidateVisual();
            }
            // The pointer position is moved into document space by adding the scroll offset, which
            // GetVisualLineFromVisualTop works in.
            var pos = e.GetPosition(this.textEditor.TextArea.TextView) + textEditor.TextArea.TextView.ScrollOffset;
            var line = textEditor.TextArea.TextView.GetVisualLineFromVisualTop(pos.Y);  
            if (line != null)
            {
                var column = line.GetVisualColumnFloor(pos);
                
                foreach (var element in line.Elements)
                {
                    if (element.VisualColumn + element.VisualLength > column && element.VisualColumn <= column)
                    {
                        if (SpellErrorManager.Instance.ElementHasError(element))
                        {
                            _visualLineElementPrev = element;
                            _brushPrev = element.BackgroundBrush;
                            element.BackgroundBrush = new SolidColorBrush(TextControlConfig.SpellErrorBackgroundColor ?? Avalonia.Media.Color.FromArgb(30, 255, 0, 0));
                            textEditor.TextArea.TextView.InvalidateVisual();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over the registry's available languages by exact id. Returns null for an
        /// empty id, a missing registry or no match.
        /// </summary>
        public Language GetLanguageByLangageId(string languageId)
        {
            if (string.IsNullOrEmpty(languageId) || _registryOptions == null)
                return null;
            var langages = _registryOptions.GetAvailableLanguages();
            foreach (var l in langages)
            {
                if (l.Id == languageId)
                {
                    return l;
                }
            }
            return null;
        }


        /// <summary>
        /// A null language clears the grammar by passing an empty scope. Otherwise the language's
        /// scope is installed and the layout is refreshed. Folding is then updated from the first
        /// alias; a null or alias-less language leaves the folding setup as it was, unless folding
        /// is disabled in the config.
        /// </summary>
        public void SetSyntaxLanguage(Language language)
        {
            if (language == null)
            {
                _textMateInstallation?.SetGrammar(""); 
            }
            else
            {
                var scopeName = _registryOptions?.GetScopeByLanguageId(language.Id);
                _textMateInstallation?.SetGrammar(scopeName);
                textEditor.UpdateLayout();
            }
            UpdateFoldingSetting(language?.Aliases?.FirstOrDefault());
           
        }

        // 代码折叠相关方法
        private void UpdateFoldingSetting(string language)
        {
            // Rebuilds folding and indentation for a language alias. When folding is disabled in
            // the config, any existing manager is uninstalled first. With folding on, XML gets XML
            // folding, the four brace languages get brace folding with C#-style indentation, and
            // others get default indentation and no folding manager. Failures are traced.
            try
            {
                // 禁用折叠时卸载现有折叠
                if (TextControlConfig.EnableFolding != true && _foldingManager != null)
                {
                    FoldingManager.Uninstall(_foldingManager);
                    textEditor.TextArea.IndentationStrategy = null;
                    _foldingStrategy = null;
                    _foldingManager = null;
                }

                if (string.IsNullOrEmpty(language))
                    return;

                // 根据语言设置相应的折叠策略
                if (TextControlConfig.EnableFolding == true)
                {
                    switch (language)
                    {
                        // Matches are exact, case-sensitive alias strings; an alias spelled any
                        // other way falls to the default case.
                        case "XML":
                            textEditor.TextArea.IndentationStrategy = new AvaloniaEdit.Indentation.DefaultIndentationStrategy();
                            _foldingStrategy = new XmlFoldingStrategy();
                            break;
                        case "C#":
                        case "C++":
                        case "PHP":
                        case "Java":
                            textEditor.TextArea.IndentationStrategy = new AvaloniaEdit.Indentation.CSharp.CSharpIndentationStrategy(textEditor.Options);
                            _foldingStrategy = new BraceFoldingStrategy();
                            break;
                        default:
                            textEditor.TextArea.IndentationStrategy = new DefaultIndentationStrategy();
                            _foldingStrategy = null;
                            break;
                    }
                    if (_foldingStrategy != null)
                    {
                        // 只有当折叠管理器不存在时才创建
                        if (_foldingManager == null)
                        {
                            // The manager is installed once and reused across language changes
                            // that keep folding.
                            _foldingManager = FoldingManager.Install(textEditor.TextArea);
                        }
                        // Runs a first fold computation right away; later ones come from
                        // Document_Changed.
                        UpdateFolding();
                    }
                    else if (_foldingManager != null)
                    {
                        FoldingManager.Uninstall(_foldingManager);
                        _foldingManager = null;
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError(exception.ToString());
            }
        }

        /// <summary>
        /// Runs on a worker thread, started by LoadFileAsync. ExtractText.GetText is tried first.
        /// When it returns text, that text is loaded with the default encoding and the file name is
        /// dropped, so a later Save goes through SaveAs. Otherwise the encoding is the caller's,
        /// else the detected one, else the config default, and the file is read as plain text.
        /// </summary>
        public void LoadFile(string fullFileName, Encoding fileEncoding,Thread uiThread)
        {
              
            Encoding encoding = TextControlConfig.DefaultEncoding;
            var content = ExtractText.GetText(fullFileName);
            if (string.IsNullOrEmpty(content))
            {
                encoding = fileEncoding ?? FileDetect.DetectFileEncoding(fullFileName) ?? TextControlConfig.DefaultEncoding;
                content = File.ReadAllText(fullFileName, encoding);
            }
            else
            {
                fullFileName = "";
            }

            // The document is built off the UI thread. SetOwnerThread hands it to the thread
            // captured by LoadFileAsync, so the editor can use it there.
            var doc = new TextDocument(content);

            if (uiThread != null)
            {
                doc.SetOwnerThread(uiThread);
            }

            Dispatcher.UIThread.Invoke(() =>
            {
                // The EditorInfo handler is detached while TextEncoding is set, so it does not
                // reload FullFileName. FullFileName is assigned only further down this block.
                EditorInfo.PropertyChanged -= EditorInfo_PropertyChanged;
                EditorInfo.TextEncoding = encoding;
                EditorInfo.PropertyChanged += EditorInfo_PropertyChanged;
                textEditor.Encoding = encoding;
                // Assigning the document raises the editor's DocumentChanged, which moves the
                // Document_Changed subscription to doc.
                textEditor.Document = doc;
                textEditor.IsModified = false;
                // Reset after the swap, so a modified mark set while the new text arrives does not
                // stay.
                EditorInfo.IsModified = false;
                IsFileLoading = false;
                // CRLF is tested first, because any text containing "\r\n" also contains '\n'.
                // Text with no line break leaves LineEnding unchanged. The assignment reaches
                // ChangeLineEnding through EditorInfo_PropertyChanged, which rewrites mixed
                // endings to the one detected.
                if (textEditor.Text.Contains("\r\n"))
                {
                    EditorInfo.LineEnding = LineEnding.CRLF;
                }
                else if (textEditor.Text.Contains('\n'))
                {
                    EditorInfo.LineEnding = LineEnding.LF;
                }
                else if (textEditor.Text.Contains('\r'))
                {
                    EditorInfo.LineEnding = LineEnding.CR;
                }

                FullFileName = fullFileName;
                // The language comes from the lower-cased extension. The empty name used for
                // extracted text gives an empty extension.
                var ext = Path.GetExtension(fullFileName)?.ToLower();
                EditorInfo.SyntaxLanguage = _registryOptions?.GetLanguageByExtension(ext);
            });
        }

        // 作为异步方法
        public override async Task LoadFileAsync(string fullFileName, Encoding fileEncoding)
        {
            // Returns at once for an empty name and throws for a missing file. Otherwise it starts
            // watching the file, marks loading and reads the file on a pool thread. The thread
            // captured before Task.Run is the caller's and becomes the document owner. Load errors
            // are traced and shown in a message box on the UI thread but not rethrown, so the
            // returned task completes normally.
            if ( string.IsNullOrEmpty(fullFileName))
                return;

            if (!File.Exists(fullFileName))
            {
                throw new FileNotFoundException("文件不存在", fullFileName);
            }

            Model.InitializeFileWatcher(fullFileName);
            IsFileLoading = true;
            var thread = Thread.CurrentThread;
            await Task.Run(() =>
            {
                try
                {
                    LoadFile(fullFileName, fileEncoding, thread);
                }
                catch (Exception e)  // 添加异常处理
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        IsFileLoading = false;
                        MessageBox.ShowAsync(e.Message, Resource.Error, MessageBoxIcon.Error);
                    });
                    Trace.TraceError(e.ToString());
                }
            });
        }

        public override async Task<bool> Save()
        {
            // With no file name, saving goes to SaveAs. Otherwise the whole text is written with
            // the current encoding or the config default. The modified flag is cleared only on
            // success; a failure shows the message and returns false.
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                return await SaveAs();
            }
            try
            {
                File.WriteAllText(FullFileName, textEditor?.Text ?? "", EditorInfo.TextEncoding ?? TextControlConfig.DefaultEncoding);
                EditorInfo.IsModified = false;
                return true;
            }
            catch (Exception e)
            { 
                 await MessageBox.ShowAsync(e.Message ?? "", Resource.Error, MessageBoxIcon.Error);
            }
            return false;
        }

        
        public override async Task<bool> SaveAsEncoding(Encoding encoding)
        {
            // A file name is asked for only when none is set, and a cancelled dialog returns
            // false.
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                var fileName = await SelectFileName();
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return false;
                }

                FullFileName = fileName;
            }

            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                return false;
            }

            try
            {
                File.WriteAllText(FullFileName, textEditor?.Text ?? "", encoding);
                EditorInfo.IsModified = false;
                // Stored after a successful write. If EditorInfo raises the change,
                // EditorInfo_PropertyChanged reloads the file just written in this encoding.
                EditorInfo.TextEncoding = encoding;
                return true;
            }
            catch (Exception e)
            { 
                 await MessageBox.ShowAsync(e.Message ?? "", Resource.Error, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Recomputes all foldings from the whole document. It is called on every document change,
        /// and does nothing when either the manager or the strategy is null.
        /// </summary>
        private void UpdateFolding()
        {
            try
            {
                if (_foldingManager != null && _foldingStrategy != null)
                {
                    if (_foldingStrategy is BraceFoldingStrategy)
                    {
                        ((BraceFoldingStrategy)_foldingStrategy).UpdateFoldings(_foldingManager, textEditor.Document);
                    }
                    if (_foldingStrategy is XmlFoldingStrategy)
                    {
                       ((XmlFoldingStrategy)_foldingStrategy).UpdateFoldings(_foldingManager, textEditor.Document);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
        }

        /// <summary>
        /// Modifiers are compared with ==, so an extra modifier breaks a match. The exception is
        /// F2: any combination other than Shift alone goes to the next bookmark.
        /// </summary>
        private void SetupKeyBindings()
        {
            // 添加快捷键支持
            textEditor.KeyDown += (s, e) =>
            {
                if (e.Key == Key.B && e.KeyModifiers == KeyModifiers.Control)
                {
                    // 切换书签
                    ToggleBookmark();
                    e.Handled = true;
                }
                else if (e.Key == Key.F2 && e.KeyModifiers != KeyModifiers.Shift)
                {
                    // 前往下一个书签
                    GotoNextBookmark();
                    e.Handled = true;
                }
                else if (e.Key == Key.F2 && e.KeyModifiers == KeyModifiers.Shift)
                {
                    // 前往上一个书签
                    GotoPreviousBookmark();
                    e.Handled = true;
                }
                else if (e.Key == Key.Oem2 && e.KeyModifiers == KeyModifiers.Control)
                {
                    // 切换注释
                    ToggleComment();
                    e.Handled = true;
                }
                else if (e.Key == Key.U && e.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift))
                {
                    // 大写转换
                    TransformCase(true);
                    e.Handled = true;
                }
                else if (e.Key == Key.U && e.KeyModifiers == KeyModifiers.Control)
                {
                    // 小写转换
                    TransformCase(false);
                    e.Handled = true;
                }
                else if (e.Key == Key.D && e.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift))
                {
                    // 复制行
                    DuplicateLine();
                    e.Handled = true;
                }
                else if (e.Key == Key.K && e.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift))
                {
                    // 删除行
                    DeleteLine();
                    e.Handled = true;
                }
                else if (e.Key == Key.Up && e.KeyModifiers == KeyModifiers.Alt)
                {
                    // 上移行
                    MoveLineUp();
                    e.Handled = true;
                }
                else if (e.Key == Key.Down && e.KeyModifiers == KeyModifiers.Alt)
                {
                    // 下移行
                    MoveLineDown();
                    e.Handled = true;
                }
                else if (e.Key == Key.I && e.KeyModifiers == KeyModifiers.Control)
                {
                    // 自动缩进
                    AutoIndent();
                    e.Handled = true;
                }
            };
        }
        
        /// <summary>
        /// Bookmarks are re-keyed before foldings are recomputed. Both run synchronously for every
        /// change to the current document.
        /// </summary>
        private void Document_Changed(object sender, DocumentChangeEventArgs e)
        {
            UpdateBookmarkPositions(e);
            UpdateFolding();
        }

        #region 新供能方法

        private void ToggleBookmark()
        {
            // Toggles by caret line. A new bookmark stores the offset of the line's first column,
            // which UpdateBookmarkPositions later uses to find its line.
            int line = textEditor.TextArea.Caret.Line;
            if (HasBookmark(line))
            {
                Model.Bookmarks.Remove(line);
            }
            else
            {
                int offset = textEditor.Document.GetOffset(line, 1);
                Model.Bookmarks[line] = new BookMark(line, offset, "");
            }
            textEditor.TextArea.TextView.InvalidateVisual();
            // The margin draws the marks, so it is redrawn too.
            foreach (var margin in textEditor.TextArea.LeftMargins.OfType<BookMarkMargin>())
            {
                margin.InvalidateVisual();
            }
        }

        private void GotoNextBookmark()
        {
            // Wraps around: when no bookmark lies after the caret line, it jumps to the smallest
            // line key. The caret goes to column 1 and the view scrolls there.
            if (Model.Bookmarks.Count == 0) return;
            
            int currentLine = textEditor.TextArea.Caret.Line;
            int nextLine = Model.Bookmarks.Keys
                .Where(line => line > currentLine)
                .DefaultIfEmpty(Model.Bookmarks.Keys.Min())
                .First();
            
            textEditor.TextArea.Caret.Line = nextLine;
            textEditor.TextArea.Caret.Column = 1;
            textEditor.ScrollTo(nextLine, 0);
        }

        private void GotoPreviousBookmark()
        {
            // Mirror of the forward search: when no bookmark lies before the caret line, it wraps
            // to the largest line key.
            if (Model.Bookmarks.Count == 0) return;
            
            int currentLine = textEditor.TextArea.Caret.Line;
            int prevLine = Model.Bookmarks.Keys
                .Where(line => line < currentLine)
                .DefaultIfEmpty(Model.Bookmarks.Keys.Max())
                .Last();
            
            textEditor.TextArea.Caret.Line = prevLine;
            textEditor.TextArea.Caret.Column = 1;
            textEditor.ScrollTo(prevLine, 0);
        }

        private void UpdateBookmarkPositions(DocumentChangeEventArgs e)
        {
            // 更新书签位置
            foreach (var bookmark in Model.Bookmarks.Values)
            {
                bookmark.UpdatePosition(e);
            }
            
            // 重新排序书签
            var doc = textEditor.Document;
            var updatedBookmarks = Model.Bookmarks.Values.ToList();
            Model.Bookmarks.Clear();
            
            foreach (var bookmark in updatedBookmarks)
            {
                // Clamped into 0..TextLength so GetLineByOffset stays in range. Example: an offset
                // of 120 after the text shrinks to 100 becomes 100, on the last line. If two
                // bookmarks land on one line, the later one in the list replaces the earlier.
                bookmark.Offset = Math.Clamp(bookmark.Offset, 0, doc.TextLength);
                int newLine = doc.GetLineByOffset(bookmark.Offset).LineNumber;
                bookmark.LineNumber = newLine;
                Model.Bookmarks[newLine] = bookmark;
            }
        }

        private void ToggleComment()
        {
            var selection = textEditor.TextArea.Selection;
            int startLine, endLine;
            
            if (selection.IsEmpty)
            {
                startLine = endLine = textEditor.TextArea.Caret.Line;
            }
            else
            {
                startLine = textEditor.Document.GetLineByOffset(selection.SurroundingSegment.Offset).LineNumber;
                endLine = textEditor.Document.GetLineByOffset(selection.SurroundingSegment.EndOffset).LineNumber;
            }
            
            using (textEditor.Document.RunUpdate())
            {
                for (int line = startLine; line <= endLine; line++)
                {
                    var docLine = textEditor.Document.GetLineByNumber(line);
                    textEditor.TextArea.IndentationStrategy.IndentLine(textEditor.Document, docLine);
                }
            }
        }

        private void TransformCase(bool toUpper)
        {
            // Works on the selection's surrounding segment, so for a rectangular selection
            // everything between its first and last offset changes case. Culture-sensitive ToUpper
            // and ToLower are used, and an empty selection does nothing.
            var selection = textEditor.TextArea.Selection;
            if (selection.IsEmpty) return;
            
            string text = textEditor.Document.GetText(selection.SurroundingSegment);
            string newText = toUpper ? text.ToUpper() : text.ToLower();
            
            textEditor.Document.Replace(selection.SurroundingSegment.Offset, 
                                      selection.SurroundingSegment.Length, 
                                      newText);
        }

        private void DuplicateLine()
        {
            // The copy is inserted before the line's delimiter, preceded by Environment.NewLine.
            // It therefore appears below the original, and the new break is the platform newline,
            // not necessarily the document's.
            int line = textEditor.TextArea.Caret.Line;
            var docLine = textEditor.Document.GetLineByNumber(line);
            string text = textEditor.Document.GetText(docLine.Offset, docLine.Length);
            textEditor.Document.Insert(docLine.EndOffset, Environment.NewLine + text);
        }

        private void DeleteLine()
        {
            int line = textEditor.TextArea.Caret.Line;
            var docLine = textEditor.Document.GetLineByNumber(line);
            int start = docLine.Offset;
            int end = docLine.EndOffset;
            
            if (line < textEditor.Document.LineCount)
            {
                end += docLine.DelimiterLength;
            }
            else if (line > 1)
            {
                start -= docLine.PreviousLine.DelimiterLength;
            }
            
            textEditor.Document.Remove(start, end - start);
        }

        private void MoveLineUp()
        {
            // Swaps the text of the caret line and the line above without touching the delimiters.
            // Both replacements happen inside one RunUpdate, so they form a single update and undo
            // step. The earlier line is replaced first; currentLine is a live DocumentLine whose
            // Offset follows that edit. The caret then moves up one line.
            int line = textEditor.TextArea.Caret.Line;
            if (line <= 1) return;
            
            var currentLine = textEditor.Document.GetLineByNumber(line);
            var prevLine = textEditor.Document.GetLineByNumber(line - 1);
            
            string currText = textEditor.Document.GetText(currentLine.Offset, currentLine.Length);
            string prevText = textEditor.Document.GetText(prevLine.Offset, prevLine.Length);
            
            using (textEditor.Document.RunUpdate())
            {
                textEditor.Document.Replace(prevLine.Offset, prevLine.Length, currText);
                textEditor.Document.Replace(currentLine.Offset, currentLine.Length, prevText);
            }
            
            textEditor.TextArea.Caret.Line--;
        }

        private void MoveLineDown()
        {
            // Same swap with the line below. The later line is replaced first, so currentLine's
            // offset is not affected by that edit.
            int line = textEditor.TextArea.Caret.Line;
            if (line >= textEditor.Document.LineCount) return;
            
            var currentLine = textEditor.Document.GetLineByNumber(line);
            var nextLine = textEditor.Document.GetLineByNumber(line + 1);
            
            string currText = textEditor.Document.GetText(currentLine.Offset, currentLine.Length);
            string nextText = textEditor.Document.GetText(nextLine.Offset, nextLine.Length);
            
            using (textEditor.Document.RunUpdate())
            {
                textEditor.Document.Replace(nextLine.Offset, nextLine.Length, currText);
                textEditor.Document.Replace(currentLine.Offset, currentLine.Length, nextText);
            }
            
            textEditor.TextArea.Caret.Line++;
        }

        private void AutoIndent()
        {
            // Re-indents the caret line, or every line the selection touches, with the strategy
            // chosen by UpdateFoldingSetting. The end line comes from the segment's EndOffset, so
            // a selection ending at the start of a line includes that line.
            var selection = textEditor.TextArea.Selection;
            int startLine, endLine;
            
            if (selection.IsEmpty)
            {
                startLine = endLine = textEditor.TextArea.Caret.Line;
            }
            else
            {
                startLine = textEditor.Document.GetLineByOffset(selection.SurroundingSegment.Offset).LineNumber;
                endLine = textEditor.Document.GetLineByOffset(selection.SurroundingSegment.EndOffset).LineNumber;
            }
            
            using (textEditor.Document.RunUpdate())
            {
                for (int line = startLine; line <= endLine; line++)
                {
                    var docLine = textEditor.Document.GetLineByNumber(line);
                    textEditor.TextArea.IndentationStrategy.IndentLine(textEditor.Document, docLine);
                }
            }
        }

        /// <summary>
        /// Runs the editor's routed clipboard commands against the text area, so they act on its
        /// selection.
        /// </summary>
        public override void CopyCommmand() =>
            ApplicationCommands.Copy.Execute(null, textEditor.TextArea);
        public override void CutCommand() =>
            ApplicationCommands.Cut.Execute(null, textEditor.TextArea);
        public override void PasteCommmand() =>
            ApplicationCommands.Paste.Execute(null, textEditor.TextArea);

        
        public override void SelectAllCommmand()
        {
            // Posted to the UI dispatcher, so it can be called from any thread; the action runs
            // later, not before this method returns.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                textEditor.SelectAll();
            });
        }

        public override void UndoCommmand()
        {
            // Undo and redo are posted the same way as select-all.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                textEditor.Undo();
            });   
        }

        public override void RedoCommmand()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                textEditor.Redo();
            });
        }

        public override void SetEditorFocus()
        {
            // Focus goes to the text area, not the outer editor. The null-conditional calls cover
            // the case where the parts do not exist yet.
            textEditor?.TextArea?.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
        }

        #endregion

        #endregion
        
    }
}
