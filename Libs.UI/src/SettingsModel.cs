/*
 * Backs the settings screen. On construction it fills SettingsItems by calling every registered
 * factory, then selects the first item. Extensions must therefore register before a model is
 * created if their items are to appear. Reset forwards to each item that implements
 * IResettableSettings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Libs.UI;

public class SettingsModel : INotifyPropertyChanged
{
    public ObservableCollection<SettingsItem> SettingsItems
    {
        get;
    }

    private SettingsItem? _selectedItem;
    public  SettingsItem? SelectedItem
    {
        get => _selectedItem;
        set
        {
            // PropertyChanged is raised on every set, even when the same item is assigned again.
            _selectedItem = value;
            OnPropertyChanged(nameof(SelectedItem));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public SettingsModel()
    {
        // Must exist before LoadExtensionSettings adds to it; if no factory yields an item,
        // SelectedItem ends up null.
        SettingsItems = [];
        // 加载扩展设置
        LoadExtensionSettings();
        // 直接选择第一个项目
        SelectedItem = SettingsItems.FirstOrDefault();
    }

    /// <summary>
    /// 保存所有设置
    /// </summary>
    public void SaveSettings()
    {
        // 每个扩展设置项应该在其ViewModel中自行处理保存逻辑
    }

    /// <summary>
    /// 加载所有设置
    /// </summary>
    public void LoadSettings()
    {
        // 每个扩展设置项应该在其ViewModel初始化时自行加载
    }

    private void LoadExtensionSettings()
    {
        foreach (var factory in SettingsExtensionRegistry.GetSettingsItemFactories())
            {
            try
            {
                // A factory that throws or returns null is skipped silently, so one broken
                // extension cannot stop the rest from loading.
                var settingsItem = factory();
                if (settingsItem != null)
                {
                    SettingsItems.Add(settingsItem);
                }
            } catch (Exception)
            {
                // 忽略异常并继续处理其他扩展
            }
        }
    }

    /// <summary>
    /// 添加设置项（用于扩展）
    /// </summary>
    public void AddSettingsItem(SettingsItem settingsItem)
    {
        // Null and items already present (checked by Contains, which uses Equals) are ignored, so
        // adding the same item twice leaves one entry.
        if (settingsItem != null && !SettingsItems.Contains(settingsItem))
        {
            SettingsItems.Add(settingsItem);
        }
    }

    /// <summary>
    /// 移除设置项
    /// </summary>
    public bool RemoveSettingsItem(SettingsItem settingsItem)
    {
        return SettingsItems.Remove(settingsItem);
    }

    /// <summary>
    /// 重置项目到默认设置
    /// </summary>
    public void ResetToDefault()
    {
        // 重置扩展设置
        ResetExtensionSettings();
    }

    private void ResetExtensionSettings()
    {
        foreach (SettingsItem item in SettingsItems)
        {
            // Items that cannot be reset are passed over, and an exception from one reset does not
            // stop the loop.
            if (item is IResettableSettings resettable)
            {
                try
                {
                    resettable.ResetToDefault();
                } catch (Exception)
                {
                    // 忽略异常并继续处理其他扩展
                }
            }
        }
    }
}
