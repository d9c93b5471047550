/*
 * Base for every page on the settings screen: subclasses supply a display name and icon, may
 * override the empty default description, and raise PropertyChanged through OnPropertyChanged.
 */
using System.ComponentModel;

namespace Libs.UI;

/// <summary>
/// 设置项基类，实现扩展机制
/// </summary>
public abstract class SettingsItem : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    // ReSharper disable once UnusedAutoPropertyAccessor.Global
    public abstract string DisplayName { get; }

    // ReSharper disable once UnusedAutoPropertyAccessor.Global
    public abstract string Icon { get; } // FontIcon文字或图像资源名称

    public virtual string Description => "";
}
