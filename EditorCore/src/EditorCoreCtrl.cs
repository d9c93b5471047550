using System.ComponentModel;
using System.Text;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CheckLib;

namespace EditorCore;

/// <summary>
/// Base control of every editor a tab can host: its EditorInfo, the shared options, the file it
/// shows and the commands the window sends it. The text box overrides what it does.
/// </summary>
public abstract class EditorCoreCtrl : UserControl
{
    /// <summary>
    /// The options each new editor starts with; the program points this at its saved settings.
    /// </summary>
    public static TextControlConfig DefaultTextControlConfig { get; set; } = new();

    public EditorInfo EditorInfo { get; } = new();

    public string FullFileName { get; set; }

    private TextControlConfig _textControlConfig;

    /// <summary>
    /// Setting another instance moves the change handler to it and calls TextControlConfigChanged.
    /// </summary>
    public TextControlConfig TextControlConfig
    {
        get => _textControlConfig;
        set
        {
            if (_textControlConfig == value)
                return;
            if (_textControlConfig != null)
                _textControlConfig.PropertyChanged -= OnTextControlConfigPropertyChanged;
            _textControlConfig = value;
            if (_textControlConfig != null)
                _textControlConfig.PropertyChanged += OnTextControlConfigPropertyChanged;
            TextControlConfigChanged();
        }
    }

    protected EditorCoreCtrl()
    {
        _textControlConfig = DefaultTextControlConfig ?? new TextControlConfig();
        _textControlConfig.PropertyChanged += OnTextControlConfigPropertyChanged;
    }

    private void OnTextControlConfigPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        TextControlConfig_PropertyChanged(sender, e);
    }

    protected virtual void TextControlConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
    }

    public virtual void TextControlConfigChanged()
    {
    }

    /// <summary>
    /// The configured font size times the editor's zoom.
    /// </summary>
    public double GetFontSize()
    {
        return (TextControlConfig?.DefaultFontSize ?? 14) * EditorInfo.Scale;
    }

    public virtual double GetEditorFontSize() => GetFontSize();

    public virtual void SetEditorFontSize(double fontSize)
    {
    }

    public Task LoadFileAsync(string fullFileName) => LoadFileAsync(fullFileName, null);

    public abstract Task LoadFileAsync(string fullFileName, Encoding fileEncoding);

    public virtual Task<bool> Save() => Task.FromResult(false);

    /// <summary>
    /// Asks for a file name, then saves under it. A cancelled dialog keeps the old name and
    /// returns false.
    /// </summary>
    public virtual async Task<bool> SaveAs()
    {
        var fileName = await SelectFileName();
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return false;
        }
        FullFileName = fileName;
        return await Save();
    }

    public virtual Task<bool> SaveAsEncoding(Encoding encoding) => Task.FromResult(false);

    /// <summary>
    /// The save dialog of the window holding this editor; null when cancelled or when the editor
    /// is in no window.
    /// </summary>
    protected virtual async Task<string> SelectFileName()
    {
        var storageProvider = TopLevel.GetTopLevel(this)?.StorageProvider;
        if (storageProvider == null)
        {
            return null;
        }
        var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = string.IsNullOrEmpty(FullFileName) ? null : Path.GetFileName(FullFileName),
        });
        return file?.TryGetLocalPath();
    }

    public virtual void CopyCommmand()
    {
    }

    public virtual void CutCommand()
    {
    }

    public virtual void PasteCommmand()
    {
    }

    public virtual void SelectAllCommmand()
    {
    }

    public virtual void UndoCommmand()
    {
    }

    public virtual void RedoCommmand()
    {
    }

    public virtual void SetEditorFocus()
    {
        Focus();
    }

    /// <summary>
    /// Shows the findings of a check in the editor.
    /// </summary>
    public virtual void SetAllCheckResult(AllCheckResult allCheckResult)
    {
    }

    public virtual string GetTextForCheck() => null;
}
