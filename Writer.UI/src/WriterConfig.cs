/*
 * Process-wide settings singleton saved as indented JSON in the user's application data folder,
 * under a subfolder named by ConstDefine's company and product names. The first read of Instance
 * loads the file, or creates and saves defaults, then subscribes so any property change on the
 * text control settings rewrites the whole file at once. It groups window, shell-menu, editor and
 * history settings; the extension lists are kept out of JSON and start from in-memory defaults
 * each run.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EditorCore;
using ReactiveUI;

namespace Writer.UI;

public class WriterConfig : ReactiveObject
{
    private static WriterConfig? _instance;

    private static readonly object _lock = new();

    /// <summary>
    /// Evaluated once during type initialization, so changing ConstDefine's names afterwards does
    /// not move the file.
    /// </summary>
    private static readonly string WriterConfigPath =
        Path.Combine(ConfigSaveRootPath, $"WriterConfig.json");

    public static WriterConfig Instance
    {
        get
        {
            // Double-checked locking: the unlocked test skips the lock once loaded, and ??= inside
            // the lock makes racing first callers load only once.
            if (_instance == null)
            {
                lock (_lock)
                {
                    _instance ??= LoadFromFile();
                }
            }

            return _instance;
        }
    }

    private static WriterConfig LoadFromFile()
    {
        WriterConfig? config = null;

        try
        {
            if (File.Exists(WriterConfigPath))
            {
                var json = File.ReadAllText(WriterConfigPath);
                // A file holding JSON null yields a fresh default config instead of null.
                config = JsonSerializer.Deserialize<WriterConfig>(json) ?? new WriterConfig();
            }
        }
        catch (Exception ex)
        {
            // A read or parse failure is logged and falls through to the defaults branch, which
            // saves them over the existing file.
            System.Diagnostics.Trace.TraceError(ex.ToString());
        }

        if (config == null)
        {
            config = new WriterConfig();
            config.SaveToFile();
        }

        // The autosave subscription is made only here, so only the loaded instance saves itself,
        // and only on text control changes; other settings need an explicit SaveToFile.
        config.TextControlConfig.PropertyChanged += config.TextControlConfig_PropertyChanged;
        return config;
    }

    public void TextControlConfig_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        SaveToFile();
    }

    public void SaveToFile()
    {
        try
        {
            var directory = Path.GetDirectoryName(WriterConfigPath);
            // The config folder may not exist on first run, and writing the file would fail
            // without it.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var options = new JsonSerializerOptions
            {
                WriteIndented = true
            };

            var json = JsonSerializer.Serialize(this, options);
            File.WriteAllText(WriterConfigPath, json);
        }
        catch (Exception ex)
        {
            // Save failures are logged only; callers get no exception or result.
            System.Diagnostics.Trace.TraceError(ex.ToString());
        }
    }

    public DateTime? LastUpdateCheckTime { get; set; }

    public MainWindowModel MainWindowModel { get; set; } = new();

    public NormalSetting NormalSetting { get; set; } = new();

    public TextControlConfig TextControlConfig { get; set; } = new();

    public HistoryViewModel HistoryViewModel { get; set; } = new();

    [JsonIgnore]
    public List<string> RichFileExtensions { get; set; } = new();

    /// <summary>
    /// Not serialized, so this default list is rebuilt every run and changes to it are not kept.
    /// </summary>
    [JsonIgnore] public List<string> TextFileExtensions { get; set; } = new() { ".docx", ".xlsx", ".pptx", ".pdf" };

    [JsonIgnore] public List<string> HexFileExtensions { get; set; } = new();

    [JsonIgnore] public static string ConfigSaveRootPath =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            ConstDefine.CompanyName, ConstDefine.ProductName);
}
