namespace Writer.UI.Properties;

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
///   A strongly typed resource class for looking up localized strings.
/// </summary>
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[DebuggerNonUserCode]
public class Resource
{
    private static ResourceManager? resourceMan;
    private static CultureInfo? resourceCulture;

    internal Resource()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("Writer.UI.Properties.Resource", typeof(Resource).Assembly);

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static CultureInfo? Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }

    /// <summary>
    ///   Looks up a localized string similar to Add to favorites.
    /// </summary>
    public static string AddToFavorite => ResourceManager.GetString("AddToFavorite", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Change to CR (Mac).
    /// </summary>
    public static string ChangeToCR => ResourceManager.GetString("ChangeToCR", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Change to CRLF (Windows).
    /// </summary>
    public static string ChangeToCRLF => ResourceManager.GetString("ChangeToCRLF", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Change to LF (Unix).
    /// </summary>
    public static string ChangeToLF => ResourceManager.GetString("ChangeToLF", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to characters.
    /// </summary>
    public static string Character_Character => ResourceManager.GetString("Character_Character", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Clear all {0}.
    /// </summary>
    public static string ClearAllHistory => ResourceManager.GetString("ClearAllHistory", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Clear all {0}?.
    /// </summary>
    public static string ClearAllHistorySure => ResourceManager.GetString("ClearAllHistorySure", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Col.
    /// </summary>
    public static string Column => ResourceManager.GetString("Column", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Copyright © Renrirex.
    /// </summary>
    public static string CopyRight => ResourceManager.GetString("CopyRight", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Delete.
    /// </summary>
    public static string Delete => ResourceManager.GetString("Delete", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Delete history.
    /// </summary>
    public static string DeleteHistory => ResourceManager.GetString("DeleteHistory", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Error.
    /// </summary>
    public static string Error => ResourceManager.GetString("Error", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Favorites.
    /// </summary>
    public static string Favorites => ResourceManager.GetString("Favorites", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Files.
    /// </summary>
    public static string FileHistory => ResourceManager.GetString("FileHistory", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to The file does not exist..
    /// </summary>
    public static string FileNotExists => ResourceManager.GetString("FileNotExists", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Folders.
    /// </summary>
    public static string FolderHistory => ResourceManager.GetString("FolderHistory", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to The folder does not exist..
    /// </summary>
    public static string FolderNotExists => ResourceManager.GetString("FolderNotExists", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Hex view.
    /// </summary>
    public static string HexView => ResourceManager.GetString("HexView", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Insert.
    /// </summary>
    public static string Insert => ResourceManager.GetString("Insert", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Ln.
    /// </summary>
    public static string Line => ResourceManager.GetString("Line", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Overwrite.
    /// </summary>
    public static string Modify => ResourceManager.GetString("Modify", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Open folder.
    /// </summary>
    public static string OpenFolderTitle => ResourceManager.GetString("OpenFolderTitle", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Reopen with encoding.
    /// </summary>
    public static string OpenWithEncoding => ResourceManager.GetString("OpenWithEncoding", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Open with Writer.
    /// </summary>
    public static string OpenWithRenrirex => ResourceManager.GetString("OpenWithRenrirex", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Plain text.
    /// </summary>
    public static string PlainText => ResourceManager.GetString("PlainText", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Writer.
    /// </summary>
    public static string ProductName => ResourceManager.GetString("ProductName", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Language.
    /// </summary>
    public static string ProgramLanguage => ResourceManager.GetString("ProgramLanguage", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Remove from favorites.
    /// </summary>
    public static string RemoveFromFavorite => ResourceManager.GetString("RemoveFromFavorite", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Rich text.
    /// </summary>
    public static string RichText => ResourceManager.GetString("RichText", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to The document has been modified. Save it?.
    /// </summary>
    public static string SaveFirst => ResourceManager.GetString("SaveFirst", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Save.
    /// </summary>
    public static string SaveFirstTitle => ResourceManager.GetString("SaveFirstTitle", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Save with encoding.
    /// </summary>
    public static string SaveWithEncoding => ResourceManager.GetString("SaveWithEncoding", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Selected.
    /// </summary>
    public static string Selected => ResourceManager.GetString("Selected", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Settings.
    /// </summary>
    public static string SettingTitle => ResourceManager.GetString("SettingTitle", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Background.
    /// </summary>
    public static string Setting_BackgroundColor => ResourceManager.GetString("Setting_BackgroundColor", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Border.
    /// </summary>
    public static string Setting_BorderColor => ResourceManager.GetString("Setting_BorderColor", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Column selection.
    /// </summary>
    public static string Setting_ColumnSelection => ResourceManager.GetString("Setting_ColumnSelection", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Current line.
    /// </summary>
    public static string Setting_CurrentLine => ResourceManager.GetString("Setting_CurrentLine", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Font size.
    /// </summary>
    public static string Setting_DefaultFontSize => ResourceManager.GetString("Setting_DefaultFontSize", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Editor.
    /// </summary>
    public static string Setting_Editor => ResourceManager.GetString("Setting_Editor", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Folding.
    /// </summary>
    public static string Setting_Folding => ResourceManager.GetString("Setting_Folding", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to General.
    /// </summary>
    public static string Setting_General => ResourceManager.GetString("Setting_General", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Highlight current line.
    /// </summary>
    public static string Setting_HighlightCurrentLine => ResourceManager.GetString("Setting_HighlightCurrentLine", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Line numbers.
    /// </summary>
    public static string Setting_LineNumbers => ResourceManager.GetString("Setting_LineNumbers", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Reset.
    /// </summary>
    public static string Setting_Reset => ResourceManager.GetString("Setting_Reset", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Scroll preview (new tabs).
    /// </summary>
    public static string Setting_ScrollPreview => ResourceManager.GetString("Setting_ScrollPreview", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Selection.
    /// </summary>
    public static string Setting_SelectionColor => ResourceManager.GetString("Setting_SelectionColor", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Show control characters.
    /// </summary>
    public static string Setting_ShowBoxForControlCharacters => ResourceManager.GetString("Setting_ShowBoxForControlCharacters", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Show end of line.
    /// </summary>
    public static string Setting_ShowEndOfLine => ResourceManager.GetString("Setting_ShowEndOfLine", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Show in the Explorer menu of files.
    /// </summary>
    public static string Setting_ShowFileContextMenu => ResourceManager.GetString("Setting_ShowFileContextMenu", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Show in the Explorer menu of folders.
    /// </summary>
    public static string Setting_ShowFolderContextMenu => ResourceManager.GetString("Setting_ShowFolderContextMenu", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Show spaces.
    /// </summary>
    public static string Setting_ShowSpaces => ResourceManager.GetString("Setting_ShowSpaces", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Show tabs.
    /// </summary>
    public static string Setting_ShowTabs => ResourceManager.GetString("Setting_ShowTabs", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Check findings.
    /// </summary>
    public static string Setting_SpellError => ResourceManager.GetString("Setting_SpellError", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Underline.
    /// </summary>
    public static string Setting_StrokeColor => ResourceManager.GetString("Setting_StrokeColor", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Word wrap.
    /// </summary>
    public static string Setting_WordWrap => ResourceManager.GetString("Setting_WordWrap", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Close.
    /// </summary>
    public static string Tab_Close => ResourceManager.GetString("Tab_Close", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Close all.
    /// </summary>
    public static string Tab_CloseAll => ResourceManager.GetString("Tab_CloseAll", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Close others.
    /// </summary>
    public static string Tab_CloseOthers => ResourceManager.GetString("Tab_CloseOthers", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Copy path.
    /// </summary>
    public static string Tab_CopyPath => ResourceManager.GetString("Tab_CopyPath", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Open folder in file manager.
    /// </summary>
    public static string Tab_OpenInFileManager => ResourceManager.GetString("Tab_OpenInFileManager", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Open in new window.
    /// </summary>
    public static string Tab_OpenInNewWindow => ResourceManager.GetString("Tab_OpenInNewWindow", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Pin / unpin.
    /// </summary>
    public static string Tab_Pin => ResourceManager.GetString("Tab_Pin", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Reveal in folder panel.
    /// </summary>
    public static string Tab_RevealInFolder => ResourceManager.GetString("Tab_RevealInFolder", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to History.
    /// </summary>
    public static string ToolTip_History => ResourceManager.GetString("ToolTip_History", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Total.
    /// </summary>
    public static string Totally => ResourceManager.GetString("Totally", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Untitled.
    /// </summary>
    public static string Untitled => ResourceManager.GetString("Untitled", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to words.
    /// </summary>
    public static string Word_Word => ResourceManager.GetString("Word_Word", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Wrap.
    /// </summary>
    public static string Wrap => ResourceManager.GetString("Wrap", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to File.
    /// </summary>
    public static string Menu_File => ResourceManager.GetString("Menu_File", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to New.
    /// </summary>
    public static string Menu_New => ResourceManager.GetString("Menu_New", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Open....
    /// </summary>
    public static string Menu_Open => ResourceManager.GetString("Menu_Open", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Open folder....
    /// </summary>
    public static string Menu_OpenFolder => ResourceManager.GetString("Menu_OpenFolder", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Save.
    /// </summary>
    public static string Menu_Save => ResourceManager.GetString("Menu_Save", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Save as....
    /// </summary>
    public static string Menu_SaveAs => ResourceManager.GetString("Menu_SaveAs", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Save all.
    /// </summary>
    public static string Menu_SaveAll => ResourceManager.GetString("Menu_SaveAll", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Exit.
    /// </summary>
    public static string Menu_Exit => ResourceManager.GetString("Menu_Exit", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Edit.
    /// </summary>
    public static string Menu_Edit => ResourceManager.GetString("Menu_Edit", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Undo.
    /// </summary>
    public static string Menu_Undo => ResourceManager.GetString("Menu_Undo", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Redo.
    /// </summary>
    public static string Menu_Redo => ResourceManager.GetString("Menu_Redo", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to View.
    /// </summary>
    public static string Menu_View => ResourceManager.GetString("Menu_View", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Folder panel.
    /// </summary>
    public static string Menu_FolderView => ResourceManager.GetString("Menu_FolderView", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Dark theme.
    /// </summary>
    public static string Menu_DarkTheme => ResourceManager.GetString("Menu_DarkTheme", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Tool bar.
    /// </summary>
    public static string Menu_ToolBar => ResourceManager.GetString("Menu_ToolBar", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Status bar.
    /// </summary>
    public static string Menu_StatusBar => ResourceManager.GetString("Menu_StatusBar", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Tools.
    /// </summary>
    public static string Menu_Tools => ResourceManager.GetString("Menu_Tools", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Check.
    /// </summary>
    public static string Menu_Check => ResourceManager.GetString("Menu_Check", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Settings....
    /// </summary>
    public static string Menu_Settings => ResourceManager.GetString("Menu_Settings", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Help.
    /// </summary>
    public static string Menu_Help => ResourceManager.GetString("Menu_Help", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to About.
    /// </summary>
    public static string Menu_About => ResourceManager.GetString("Menu_About", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Check update.
    /// </summary>
    public static string Menu_CheckUpdate => ResourceManager.GetString("Menu_CheckUpdate", resourceCulture)!;
}
