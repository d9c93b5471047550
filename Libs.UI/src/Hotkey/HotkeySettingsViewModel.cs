/*
 * Backs an editor for the shared hotkey list held by HotkeyManager.Instance. Choosing a hotkey
 * puts a clone of it into EditingHotkey, so edits change only the copy until they are saved. The
 * view model listens to the copy's PropertyChanged so that IsSaveEnabled is re-evaluated after
 * every edit. SaveHotkey checks the copy's gesture for a conflict, then adds it (when nothing is
 * selected) or updates it through the manager. It reports the outcome in StatusMessage and writes
 * the config only after a successful add or update.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia.Input;
using Libs.UI.Properties;
using ReactiveUI;

namespace Libs.UI.Hotkey;

/// <summary>
///     快捷键设置视图模型
/// </summary>
public class HotkeySettingsViewModel : ReactiveObject
{
    private HotkeyInfo? _selectedHotkey;
    /// <summary>
    /// Set in the constructor, so EditingHotkey starts non-null before any selection exists.
    /// </summary>
    private HotkeyInfo _editingHotkey;

    public HotkeySettingsViewModel()
    {
        _editingHotkey = new HotkeyInfo();
    }

    /// <summary>
    ///     所有已配置的快捷键
    /// </summary>
    public ObservableCollection<HotkeyInfo> Hotkeys => HotkeyManager.Instance.Hotkeys;

    /// <summary>
    ///     当前选中的快捷键
    /// </summary>
    public HotkeyInfo? SelectedHotkey
    {
        get => _selectedHotkey;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedHotkey, value);
            // With no selection, a blank HotkeyInfo is edited instead, which SaveHotkey then
            // treats as a new entry.
            EditingHotkey = _selectedHotkey?.Clone() ?? new HotkeyInfo();
            // 选中变化时检查按钮状态
            this.RaisePropertyChanged(nameof(IsSaveEnabled));
        }
    }

    /// <summary>
    ///     正在编辑的快捷键（副本）
    /// </summary>
    public HotkeyInfo EditingHotkey
    {
        get => _editingHotkey;
        set
        {
            // Assigning the current value again returns early, so the handler is never detached
            // and attached twice.
            if (_editingHotkey == value) return;

            // Detaching from the replaced copy stops its later changes from raising IsSaveEnabled
            // and stops it from holding a reference to this view model.
            if (_editingHotkey is not null)
                _editingHotkey.PropertyChanged -= _editingHotkey_PropertyChanged;
            this.RaiseAndSetIfChanged(ref _editingHotkey, value);
            if (_editingHotkey is not null)
                _editingHotkey.PropertyChanged += _editingHotkey_PropertyChanged;
            // 编辑的 HotkeyInfo 变化时检查按钮状态
            this.RaisePropertyChanged(nameof(IsSaveEnabled));
        }
    }

    private void _editingHotkey_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // 编辑内容变化时检查按钮状态
        this.RaisePropertyChanged(nameof(IsSaveEnabled));
    }

    /// <summary>
    ///     状态消息
    /// </summary>
    public string StatusMessage
    {
        get => _statusMessage;
        set => this.RaiseAndSetIfChanged(ref _statusMessage, value);
    }

    /// <summary>
    ///     是否有未保存的更改
    /// </summary>
    public bool IsSaveEnabled
    {
        get
        {
            if (SelectedHotkey == null) return false;
            // Compares the edited copy with the selected original through HotkeyInfo.Equals; a
            // freshly cloned copy is expected to compare equal, keeping save disabled until
            // something is edited.
            var s = !EditingHotkey.Equals(SelectedHotkey);
            return s;
        }
    }

    private string _statusMessage = string.Empty;

    /// <summary>
    ///     添加测试用的快捷键
    /// </summary>
    private void AddTestHotkeys()
    {
        // Appends straight to the shared collection, skipping both the AddHotkey and
        // IsHotkeyAvailable checks; each entry starts with its gesture equal to its default.
        HotkeyManager.Instance.Hotkeys.Add(new HotkeyInfo
        {
            Id = "test_copy",
            HotkeyGroupId = "editor",
            Name = "复制",
            Description = "复制选中的内容",
            KeyGesture = new KeyGesture(Key.C, KeyModifiers.Control),
            KeyGestureDefault = new KeyGesture(Key.C, KeyModifiers.Control),
            IsEnabled = true
        });

        HotkeyManager.Instance.Hotkeys.Add(new HotkeyInfo
        {
            Id = "test_paste",
            HotkeyGroupId = "editor",
            Name = "粘贴",
            Description = "粘贴剪贴板内容",
            KeyGesture = new KeyGesture(Key.V, KeyModifiers.Control),
            KeyGestureDefault = new KeyGesture(Key.V, KeyModifiers.Control),
            IsEnabled = true
        });

        HotkeyManager.Instance.Hotkeys.Add(new HotkeyInfo
        {
            Id = "test_save",
            HotkeyGroupId = "file",
            Name = "保存",
            Description = "保存当前文件",
            KeyGesture = new KeyGesture(Key.S, KeyModifiers.Control),
            KeyGestureDefault = new KeyGesture(Key.S, KeyModifiers.Control),
            IsEnabled = true
        });

        HotkeyManager.Instance.Hotkeys.Add(new HotkeyInfo
        {
            Id = "test_undo",
            HotkeyGroupId = "editor",
            Name = "撤销",
            Description = "撤销上一步操作",
            KeyGesture = new KeyGesture(Key.Z, KeyModifiers.Control),
            KeyGestureDefault = new KeyGesture(Key.Z, KeyModifiers.Control),
            IsEnabled = true
        });

        HotkeyManager.Instance.Hotkeys.Add(new HotkeyInfo
        {
            Id = "test_find",
            HotkeyGroupId = "editor",
            Name = "查找",
            Description = "查找文本",
            KeyGesture = new KeyGesture(Key.F, KeyModifiers.Control),
            KeyGestureDefault = new KeyGesture(Key.F, KeyModifiers.Control),
            IsEnabled = true
        });
    }

    /// <summary>
    ///     保存快捷键
    /// </summary>
    public void SaveHotkey()
    {
        // A copy with no gesture is ignored without setting any status message.
        if (EditingHotkey == null || EditingHotkey.KeyGesture == null)
            return;

        // 验证快捷键是否可用
        if (!HotkeyManager.Instance.IsHotkeyAvailable(EditingHotkey.KeyGesture, EditingHotkey.Id))
        {
            // On a conflict nothing is added or updated, and the config is not written.
            StatusMessage = Resource.HotkeyConflict;
            return;
        }

        bool result;
        if (SelectedHotkey == null)
        {
            // 新增
            result = HotkeyManager.Instance.AddHotkey(EditingHotkey);
            if (result)
            {
                // Going through the setter makes EditingHotkey a new clone of the added instance,
                // so later edits don't touch the list item, and IsSaveEnabled turns false.
                SelectedHotkey = EditingHotkey;
                StatusMessage = string.Format(Resource.HotkeySaved, EditingHotkey.Name);
            }
            else
            {
                StatusMessage = Resource.AddHotkeyFailed;
            }
        }
        else
        {
            // 更新
            result = HotkeyManager.Instance.UpdateHotkey(EditingHotkey);
            if (result)
            {
                StatusMessage = string.Format(Resource.HotkeyUpdated, EditingHotkey.Name, EditingHotkey.KeyGestureDisplayText);
            }
            else
            {
                StatusMessage = Resource.UpdateHotkeyFailed;
            }
        }

        // Raised for both outcomes because success or failure can change whether the copy still
        // differs from the selection.
        this.RaisePropertyChanged(nameof(IsSaveEnabled));
        if (result)
        {
            {
                // The returned value is neither awaited nor checked, so SaveHotkey can return
                // before the config is written.
                HotkeyManager.Instance.SaveConfigAsync();
            }
        }
    }
}
