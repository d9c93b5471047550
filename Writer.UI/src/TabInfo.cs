using System.ComponentModel;
using EditorCore;
using ReactiveUI;

namespace Writer.UI;

/// <summary>
/// One tab of the editor area: the file it shows and the editor control that shows it. The
/// header is the file name, or "Untitled", with a star while the text is modified.
/// </summary>
public class TabInfo : ReactiveObject
{
    private string _fullFileName;

    public string FullFileName
    {
        get => _fullFileName;
        set
        {
            this.RaiseAndSetIfChanged(ref _fullFileName, value);
            this.RaisePropertyChanged(nameof(Header));
        }
    }

    private EditorCoreCtrl _editorControl;

    /// <summary>
    /// Setting the control also makes its EditorInfo the tab's.
    /// </summary>
    public EditorCoreCtrl EditorControl
    {
        get => _editorControl;
        set
        {
            this.RaiseAndSetIfChanged(ref _editorControl, value);
            EditorInfo = value?.EditorInfo;
        }
    }

    private EditorInfo _editorInfo;

    public EditorInfo EditorInfo
    {
        get => _editorInfo;
        private set
        {
            if (_editorInfo != null)
                _editorInfo.PropertyChanged -= EditorInfo_PropertyChanged;
            this.RaiseAndSetIfChanged(ref _editorInfo, value);
            if (_editorInfo != null)
                _editorInfo.PropertyChanged += EditorInfo_PropertyChanged;
            this.RaisePropertyChanged(nameof(Header));
        }
    }

    private bool _isPinned;

    public bool IsPinned
    {
        get => _isPinned;
        set => this.RaiseAndSetIfChanged(ref _isPinned, value);
    }

    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    public string Header =>
        (string.IsNullOrEmpty(FullFileName) ? Properties.Resource.Untitled : Path.GetFileName(FullFileName))
        + (EditorInfo?.IsModified == true ? " *" : "");

    private void EditorInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(EditorCore.EditorInfo.IsModified))
            this.RaisePropertyChanged(nameof(Header));
    }

    /// <summary>
    /// The tab is leaving: it stops following its editor's state.
    /// </summary>
    public void Close()
    {
        IsSelected = false;
        if (_editorInfo != null)
            _editorInfo.PropertyChanged -= EditorInfo_PropertyChanged;
    }
}
