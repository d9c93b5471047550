/*
 * Reactive view state for the main window: tool bar, status bar and folder view toggles, folder
 * view width, maximized and checking flags, and the light or dark theme. Setters go through
 * RaiseAndSetIfChanged, so bound views are notified only when a value actually changes. Members
 * marked JsonIgnore are computed or left out when WriterConfig serializes this model; the others
 * are saved and restored with the config.
 */
using System.Text.Json.Serialization;
using Avalonia.Styling;
using CheckLib;
using ReactiveUI;

namespace Writer.UI;

public class MainWindowModel : ReactiveObject
{
    private bool _showToolBar = true;

    private bool _showStatusBar = true;

    [JsonIgnore]
    public bool WithChecker
    {
        get
        {
            // The file probe runs again on every read, and any exception while building the path
            // or checking the file reads as false.
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckerNative.dll");
                return File.Exists(path);
            }
            catch
            {
                return false;
            }
        }
    }

    [JsonIgnore]
    public bool CanCheck => WithChecker;

    [JsonIgnore]
    public bool IsLogin
    {
        get => UserClient.Instance.IsLogin();
        // The setter stores nothing; assigning any value only raises a change notification so
        // bindings re-read the login state from UserClient.
        set => this.RaisePropertyChanged();
    }

    private bool _maximized;

    [JsonIgnore]
    public bool Maximized
    {
        get => _maximized;
        set => this.RaiseAndSetIfChanged(ref _maximized, value);
    }

    private bool _isChecking;

    public bool IsChecking
    {
        get => _isChecking;
        set => this.RaiseAndSetIfChanged(ref _isChecking, value);
    }

    public bool ShowToolBar
    {
        get => _showToolBar;
        set => this.RaiseAndSetIfChanged(ref _showToolBar, value);
    }

    private bool _showFolderView;

    public bool ShowFolderView
    {
        get => _showFolderView;
        set => this.RaiseAndSetIfChanged(ref _showFolderView, value);
    }

    public bool ShowStatusBar
    {
        get => _showStatusBar;
        set => this.RaiseAndSetIfChanged(ref _showStatusBar, value);
    }

    /// <summary>
    /// Default width used until a loaded config supplies one.
    /// </summary>
    private double _folderViewWidth = 250;

    public double FolderViewWidth
    {
        get => _folderViewWidth;
        set => this.RaiseAndSetIfChanged(ref _folderViewWidth, value);
    }

    /// <summary>
    /// Taken from the running application's actual theme when the model is constructed; false if
    /// there is no current application yet.
    /// </summary>
    private bool _isDark = Avalonia.Application.Current?.ActualThemeVariant == ThemeVariant.Dark;

    public bool IsDark
    {
        get => _isDark;
        set
        {
            // The theme request is applied before the field is compared, so it is sent even when
            // the value is unchanged; with no current application only the field changes.
            if (Avalonia.Application.Current is not null)
                Avalonia.Application.Current.RequestedThemeVariant = value
                    ? ThemeVariant.Dark
                    : ThemeVariant.Light;
            this.RaiseAndSetIfChanged(ref _isDark, value);
        }
    }
}
