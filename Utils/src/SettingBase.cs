/*
 * GetSettingInstance builds the path from the application-data folder, reads and parses the file
 * if it exists, and makes a new object of the derived type otherwise. It then sets FilePath and
 * calls Inited, which starts the save-on-change wiring. Without a path, Save does nothing. Loose
 * values are kept in Values as raw JSON elements and converted on each access.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using ReactiveUI;

namespace Utils;

/// <summary>
/// A settings object kept as one JSON file; every change of its properties or collections saves it.
/// </summary>
public class SettingBase : ReactiveObject
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>
    /// Kept out of the file, so a loaded object only gets its path from GetSettingInstance.
    /// </summary>
    [JsonIgnore]
    public string FilePath { get; private set; }

    /// <summary>
    /// Values stored by key through GetSetting and SetSetting.
    /// </summary>
    public Dictionary<string, JsonElement> Values { get; set; } = new();

    public static T GetSettingInstance<T>(string companyName, string productName, string name) where T : SettingBase, new()
    {
        // For example, companyName "A", productName "B" and name "main" give
        // ApplicationData/A/B/main.json.
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), companyName, productName, name + ".json");
        T setting = null;
        try
        {
            if (System.IO.File.Exists(path))
            {
                setting = JsonSerializer.Deserialize<T>(System.IO.File.ReadAllText(path), Options);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
        // A missing file, a parse error, or a file holding JSON null all fall back to defaults
        // here.
        setting ??= new T();
        setting.FilePath = path;
        setting.Inited();
        return setting;
    }

    /// <summary>
    /// An override must call this base method, or property changes stop saving.
    /// </summary>
    public virtual void Inited()
    {
        this.PropertyChanged += Setting_PropertyChanged;
    }

    protected void Setting_PropertyChanged(object sender, PropertyChangedEventArgs e) => Save();

    protected void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Save();

    public void Save()
    {
        if (string.IsNullOrEmpty(FilePath))
            return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            // Passing GetType writes the derived type's properties, not only those of SettingBase.
            System.IO.File.WriteAllText(FilePath, JsonSerializer.Serialize(this, GetType(), Options));
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    public T GetSetting<T>(string key, T defaultValue)
    {
        if (Values.TryGetValue(key, out var value))
        {
            try
            {
                // A stored value whose JSON does not fit T is logged, and the default is returned.
                return value.Deserialize<T>(Options);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        return defaultValue;
    }

    public void SetSetting<T>(string key, T value)
    {
        // Saved at once, because changing an entry of the dictionary raises no PropertyChanged.
        Values[key] = JsonSerializer.SerializeToElement(value, Options);
        Save();
    }
}
