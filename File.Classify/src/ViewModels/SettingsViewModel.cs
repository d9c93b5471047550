/*
 * Holds editable copies of the application settings. The constructor fills the properties from the
 * service's current configuration and keeps that object for Cancel. Save writes every property
 * back through UpdateConfigurationAsync and raises SettingsSaved with the resulting configuration,
 * while Reset and Import reload the properties from the service after it changes. Exceptions from
 * the service calls are caught and dropped, so a failed save, reset, import or export raises no
 * event and gives no message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using File.Classify.Models;
using File.Classify.Services;

namespace File.Classify.ViewModels;

public class SettingsViewModel : ViewModelBase
{
    private readonly ConfigurationService _configurationService;
    /// <summary>
    /// This is the configuration object captured at construction. Cancel reloads from it and does
    /// not re-read the service.
    /// </summary>
    private AppConfiguration _originalConfig;
    private bool _autoClassificationEnabled;
    private bool _startMinimized;
    private bool _startWithSystem;
    private int _processDelay;
    private int _maxConcurrentTasks;
    private string _theme = "Auto";
    private string _language = "zh-CN";
    private LogLevel _logLevel;

    public SettingsViewModel(ConfigurationService configurationService)
    {
        _configurationService = configurationService;
        _originalConfig = _configurationService.CurrentConfig;

        InitializeOptions();
        LoadFromConfiguration(_originalConfig);
    }

    public bool AutoClassificationEnabled
    {
        get => _autoClassificationEnabled;
        set => SetProperty(ref _autoClassificationEnabled, value);
    }

    public bool StartMinimized
    {
        get => _startMinimized;
        set => SetProperty(ref _startMinimized, value);
    }

    public bool StartWithSystem
    {
        get => _startWithSystem;
        set => SetProperty(ref _startWithSystem, value);
    }

    public int ProcessDelay
    {
        get => _processDelay;
        // Values below 100 are raised to 100 before the change check, so setting 50 stores 100.
        set => SetProperty(ref _processDelay, Math.Max(100, value));
    }

    public int MaxConcurrentTasks
    {
        get => _maxConcurrentTasks;
        // The value is clamped to 1..20, so 0 becomes 1 and 25 becomes 20.
        set => SetProperty(ref _maxConcurrentTasks, Math.Max(1, Math.Min(20, value)));
    }

    public string Theme
    {
        get => _theme;
        set => SetProperty(ref _theme, value);
    }

    public string Language
    {
        get => _language;
        set => SetProperty(ref _language, value);
    }

    public LogLevel LogLevel
    {
        get => _logLevel;
        set => SetProperty(ref _logLevel, value);
    }

    /// <summary>
    /// The keys are the values stored in Theme, Language and LogLevel, and the values are display
    /// text. InitializeOptions replaces these empty instances in the constructor.
    /// </summary>
    public Dictionary<string, string> ThemeOptions { get; private set; } = new();
    public Dictionary<string, string> LanguageOptions { get; private set; } = new();
    public Dictionary<LogLevel, string> LogLevelOptions { get; private set; } = new();

    public async void SaveCommand()
    {
        await SaveSettings();
    }

    public void CancelCommand()
    {
        Cancel();
    }

    public async void ResetCommand()
    {
        await ResetToDefaults();
    }

    public async void ImportCommand()
    {
        await ImportConfiguration();
    }

    public async void ExportCommand()
    {
        await ExportConfiguration();
    }



    public event EventHandler<AppConfiguration>? SettingsSaved;
    public event EventHandler? Cancelled;

    private void InitializeOptions()
    {
        ThemeOptions = new Dictionary<string, string>
        {
            ["Auto"] = "跟随系统",
            ["Light"] = "浅色",
            ["Dark"] = "深色"
        };

        LanguageOptions = new Dictionary<string, string>
        {
            ["zh-CN"] = "简体中文",
            ["en-US"] = "English"
        };

        LogLevelOptions = new Dictionary<LogLevel, string>
        {
            [LogLevel.Trace] = "详细",
            [LogLevel.Debug] = "调试",
            [LogLevel.Information] = "信息",
            [LogLevel.Warning] = "警告",
            [LogLevel.Error] = "错误",
            [LogLevel.Critical] = "严重"
        };
    }

    /// <summary>
    /// Assignment goes through the property setters, so the ProcessDelay and MaxConcurrentTasks
    /// clamps also apply to loaded values and each changed property raises a notification.
    /// </summary>
    private void LoadFromConfiguration(AppConfiguration config)
    {
        AutoClassificationEnabled = config.AutoClassificationEnabled;
        StartMinimized = config.StartMinimized;
        StartWithSystem = config.StartWithSystem;
        ProcessDelay = config.ProcessDelay;
        MaxConcurrentTasks = config.MaxConcurrentTasks;
        Theme = config.Theme;
        Language = config.Language;
        LogLevel = config.LogLevel;
    }

    /// <summary>
    /// The callback copies all eight properties onto the configuration the service passes in.
    /// SettingsSaved then receives CurrentConfig, read after the update completes.
    /// </summary>
    private async Task SaveSettings()
    {
        try
        {
            await _configurationService.UpdateConfigurationAsync(config =>
            {
                config.AutoClassificationEnabled = AutoClassificationEnabled;
                config.StartMinimized = StartMinimized;
                config.StartWithSystem = StartWithSystem;
                config.ProcessDelay = ProcessDelay;
                config.MaxConcurrentTasks = MaxConcurrentTasks;
                config.Theme = Theme;
                config.Language = Language;
                config.LogLevel = LogLevel;
            });

            SettingsSaved?.Invoke(this, _configurationService.CurrentConfig);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Restores the values captured at construction and raises Cancelled without calling the
    /// service.
    /// </summary>
    private void Cancel()
    {
        LoadFromConfiguration(_originalConfig);
        Cancelled?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// After the service resets, the properties are reloaded from CurrentConfig, and SettingsSaved
    /// is not raised.
    /// </summary>
    private async Task ResetToDefaults()
    {
        try
        {
            await _configurationService.ResetToDefaultAsync();
            LoadFromConfiguration(_configurationService.CurrentConfig);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reads a fixed config.json in the user profile folder and reloads the properties only when
    /// the service reports success.
    /// </summary>
    private async Task ImportConfiguration()
    {
        var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "config.json");

        try
        {
            var success = await _configurationService.ImportConfigurationAsync(filePath);
            if (success)
            {
                LoadFromConfiguration(_configurationService.CurrentConfig);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Writes a fixed exported_config.json in the user profile folder. No properties are passed, so
    /// unsaved edits on this screen are not part of the call.
    /// </summary>
    private async Task ExportConfiguration()
    {
        var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "exported_config.json");

        try
        {
            await _configurationService.ExportConfigurationAsync(filePath);
        }
        catch (Exception)
        {
        }
    }
}
