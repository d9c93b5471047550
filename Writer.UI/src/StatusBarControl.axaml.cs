/*
 * Code-behind for a status bar that acts on the current editor through Model.CurrentEditorInfo and
 * EditorArea. The insert-mode click toggles a setting directly. The syntax-language, line-ending
 * and encoding clicks each build a new ContextMenu and open it above their button. The line-ending
 * and encoding item handlers check for a current editor only when the item is clicked. The
 * line/column, selection, word-count and position-info handlers have empty bodies.
 */
using System.Text;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TextMateSharp.Grammars;
using Ursa.Controls;
using static Avalonia.Controls.Expander;

namespace Writer.UI;

public partial class StatusBarControl : UserControl
{
    /// <summary>
    /// When this is null, the syntax-language menu items do nothing, because they call it through
    /// ?.
    /// </summary>
    public EditorArea? EditorArea { get; set; }

    public StatusBarModel Model { get; set; } = new StatusBarModel();

    public StatusBarControl()
    {
        InitializeComponent();
    }

    public void OnLineColumnClick()
    {
    }

    public void OnSelectionClick()
    {
    }

    public void OnWordCountClick()
    {
    }

    public void OnMorePositionInfoClick()
    {
    }

    /// <summary>
    /// 插入模式开关
    /// </summary>
    public void OnIsInsertModeClick()
    {
        if (Model.CurrentEditorInfo is not null)
        {
            // Does nothing when no editor is current.
            Model.CurrentEditorInfo.IsInsertMode = !Model.CurrentEditorInfo.IsInsertMode;
        }
    }

    public void OnSyntaxLanguageClick()
    {
        // Without a current editor no menu opens at all, unlike the line-ending and encoding
        // menus, which open anyway.
        if (Model.CurrentEditorInfo is null)
        {
            return;
        }
        var m = new ContextMenu();
        var hexView = new MenuItem() { Header = Writer.UI.Properties.Resource.HexView };
        hexView.Click += (s, e) =>
        {
            EditorArea?.SwitchEditorType(EditorCore.EditorType.HexEditor);
        };
        m.Items.Add(hexView);
        var plainText = new MenuItem() { Header = Writer.UI.Properties.Resource.PlainText };
        plainText.Click += (s, e) =>
        {
            EditorArea?.SwitchEditorType(EditorCore.EditorType.TextEditor);
        };
        m.Items.Add(plainText);
        var programLanguage = new MenuItem() { Header = Writer.UI.Properties.Resource.ProgramLanguage };
        m.Items.Add(programLanguage);
        // A new TextMateSharp registry is built on every click, and its available languages become
        // submenu items under the program-language entry.
        var registryOptions = new RegistryOptions(ThemeName.LightPlus);
        foreach (var language in registryOptions.GetAvailableLanguages())
        {
            // The label is the language's first alias, or null if it has no aliases.
            var alias = language.Aliases.FirstOrDefault();
            var subLanguage = new MenuItem() { Header = alias };
            subLanguage.Click += (s, e) =>
            {
                // Each item passes its own language because a foreach variable is fresh on every
                // iteration, so the closures do not share one value.
                EditorArea?.SwitchEditorType(EditorCore.EditorType.TextEditor, language);
            };
            programLanguage.Items.Add(subLanguage);
        }
        // Top placement opens the menu above the status bar button rather than below it.
        m.Placement = PlacementMode.Top;
        m.Open(btnSyntaxLanguage);
    }

    public void OnLineEndingClick()
    {
        var m = new ContextMenu();
        var crlf = new MenuItem() { Header = Writer.UI.Properties.Resource.ChangeToCRLF };
        var lf = new MenuItem() { Header = Writer.UI.Properties.Resource.ChangeToLF };
        var cr = new MenuItem() { Header = Writer.UI.Properties.Resource.ChangeToCR };

        crlf.Click += (s, e) =>
        {
            if (Model.CurrentEditorInfo is not null)
            {
                Model.CurrentEditorInfo.LineEnding = EditorCore.LineEnding.CRLF;
            }
        };
        lf.Click += (s, e) =>
        {
            if (Model.CurrentEditorInfo is not null)
            {
                Model.CurrentEditorInfo.LineEnding = EditorCore.LineEnding.LF;
            }
        };
        cr.Click += (s, e) =>
        {
            if (Model.CurrentEditorInfo is not null)
            {
                Model.CurrentEditorInfo.LineEnding = EditorCore.LineEnding.CR;
            }
        };

        m.Items.Add(crlf);
        m.Items.Add(lf);
        m.Items.Add(cr);
        m.Placement = PlacementMode.Top;
        m.Open(btnLineEnding);
    }

    public void OnEncodingClick()
    {
        var m = new ContextMenu();
        var openWithEncoding = new MenuItem() { Header = Writer.UI.Properties.Resource.OpenWithEncoding };
        var saveWithEncoding = new MenuItem() { Header = Writer.UI.Properties.Resource.SaveWithEncoding };
        // Registering this provider makes the code-page encodings available to GetEncodings and
        // GetEncoding on .NET.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var encodings = Encoding.GetEncodings()
            .Select(e => Encoding.GetEncoding(e.Name))
            .OrderBy(e => e.EncodingName);
        // UTF-8 is listed first in two fixed variants: false writes no byte-order mark and true
        // writes one. Separators then divide these two entries from the sorted list.
        AddMenu(openWithEncoding, saveWithEncoding, new UTF8Encoding(false), $"UTF-8");
        AddMenu(openWithEncoding, saveWithEncoding, new UTF8Encoding(true), $"UTF-8 with BOM");
        openWithEncoding.Items.Add(new Separator());
        saveWithEncoding.Items.Add(new Separator());
        foreach (var encoding in encodings)
        {
            // UTF8Encoding instances are skipped so that UTF-8 appears only through the two fixed
            // entries.
            if (encoding is UTF8Encoding) continue;
            AddMenu(openWithEncoding, saveWithEncoding, encoding);
        }
        m.Items.Add(openWithEncoding);
        m.Items.Add(saveWithEncoding);
        m.Placement = PlacementMode.Top;
        m.Open(btnEncodingName);
    }

    /// <summary>
    /// Adds one matching item to both submenus. The label is encodingName when it is given,
    /// otherwise encoding.EncodingName. For example, new UTF8Encoding(true) shows "UTF-8 with BOM".
    /// </summary>
    private void AddMenu(MenuItem openWithEncoding,MenuItem saveWithEncoding, Encoding encoding, string? encodingName = null)
    {
        var openWithEncodingItem = new MenuItem() { Header = encodingName ?? encoding.EncodingName };
        openWithEncodingItem.Click += (s, e) =>
        {
            if (Model.CurrentEditorInfo is not null)
            {
                // Opening updates both the displayed name and the editor's TextEncoding. Saving
                // only calls SaveAsEncoding and leaves EncodingName unchanged.
                Model.EncodingName = encodingName ?? encoding.EncodingName;
                Model.CurrentEditorInfo.TextEncoding = encoding;
            }
        };
        openWithEncoding.Items.Add(openWithEncodingItem);

        var saveWithEncodingItem = new MenuItem() { Header = encodingName ?? encoding.EncodingName };
        saveWithEncodingItem.Click += (s, e) =>
        {
            Model.CurrentEditorInfo?.SaveAsEncoding(encoding);
        };
        saveWithEncoding.Items.Add(saveWithEncodingItem);
    }
}
