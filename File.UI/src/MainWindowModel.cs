/*
 * Exposes the window's split-layout and theme choices to the UI, reading and writing them through
 * the shared Setting.Instance. Both split flags derive from one SplitWindowType value, so each
 * setter raises change notifications for both. IsDark applies the theme to the running application
 * and stores the matching ColorMode, and the constructor replays any stored mode other than System
 * when the model is created.
 */
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Styling;
// ReSharper disable InconsistentNaming
using File.Model;
using ReactiveUI;

namespace File.UI;

public class MainWindowModel : ReactiveObject
{
    private bool              _isDark;
    public  bool              IsVertical
    {
        get => Setting.Instance.SplitWindowType == SplitWindowType.Vertical;
        set
        {
            // Clearing either flag sets None, so both flags then read false; setting one true
            // makes the other read false.
            if (value)
            {
                Setting.Instance.SplitWindowType = SplitWindowType.Vertical;
            }
            else
            {
                Setting.Instance.SplitWindowType = SplitWindowType.None;
            }

            this.RaisePropertyChanged(nameof(IsHorizontal));
            this.RaisePropertyChanged(nameof(IsVertical));
        }
    }

    public bool IsHorizontal
    {
        get => Setting.Instance.SplitWindowType == SplitWindowType.Horizontal;
        set
        {
            if (value)
            {
                Setting.Instance.SplitWindowType = SplitWindowType.Horizontal;
            }
            else
            {
                Setting.Instance.SplitWindowType = SplitWindowType.None;
            }

            this.RaisePropertyChanged(nameof(IsHorizontal));
            this.RaisePropertyChanged(nameof(IsVertical));
        }
    }

    [JsonIgnore]
    public bool IsLogin
    {
        get => false;
        // The getter always returns false; the setter stores nothing and only raises a
        // notification.
        set => this.RaisePropertyChanged(nameof(IsLogin));
    }

    public bool IsDark
    {
        get => _isDark;
        set
        {
            // Skipping unchanged values avoids reapplying the theme and rewriting ColorMode.
            if (_isDark == value)
            {
                return;
            }

            if (Application.Current != null)
            {
                Application.Current.RequestedThemeVariant = value ? ThemeVariant.Dark : ThemeVariant.Light;
            }

            this.RaiseAndSetIfChanged(ref _isDark, value);
            if (Setting.Instance != null)
            {
                if (value)
                {
                    Setting.Instance.ColorMode = ColorMode.Dark;
                }
                else
                {
                    Setting.Instance.ColorMode = ColorMode.Light;
                }
            }
        }
    }

    [JsonIgnore]
    public List<string> SkipOpenPath { get; set; } = new();

    public MainWindowModel()
    {
        // With a null Setting.Instance the comparison is null, not System, so this branch runs.
        // For Light, IsDark=false equals the default _isDark and the setter returns early, so the
        // Light theme must be requested explicitly below.
        if (Setting.Instance?.ColorMode != ColorMode.System)
        {
            IsDark = Setting.Instance?.ColorMode == ColorMode.Dark;
            if (Setting.Instance?.ColorMode == ColorMode.Light && Application.Current != null)
            {
                Application.Current.RequestedThemeVariant = ThemeVariant.Light;
            }
        }
    }
}
