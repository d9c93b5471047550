/*
 * Keeps one AppConfiguration in memory, loaded once in the constructor. Every change, reset or
 * import is written straight back to the same file. Export writes the current settings to another
 * path without switching files.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using File.Classify.Models;

namespace File.Classify.Services;

/// <summary>
/// 读写应用程序配置（JSON 文件）
/// </summary>
public class ConfigurationService
{
    /// <summary>
    /// Indented JSON keeps the settings file readable when edited by hand.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    private readonly string _configFilePath;

    /// <summary>
    /// 文件存在时从中读入配置，否则使用默认配置
    /// </summary>
    public ConfigurationService(string configFilePath)
    {
        _configFilePath = configFilePath;
        // A file whose whole content is JSON null deserializes to null, and ?? turns that into the
        // defaults.
        CurrentConfig = System.IO.File.Exists(configFilePath)
            ? JsonSerializer.Deserialize<AppConfiguration>(System.IO.File.ReadAllText(configFilePath)) ?? new AppConfiguration()
            : new AppConfiguration();
    }

    public AppConfiguration CurrentConfig { get; private set; }

    /// <summary>
    /// 修改当前配置并保存
    /// </summary>
    public async Task UpdateConfigurationAsync(Action<AppConfiguration> update)
    {
        // The change is made to CurrentConfig before writing, so it stays in memory even if the
        // write throws.
        update(CurrentConfig);
        await WriteAsync(_configFilePath, CurrentConfig);
    }

    public async Task ResetToDefaultAsync()
    {
        // A new object replaces the old one, so code still holding the previous CurrentConfig
        // keeps the old values.
        CurrentConfig = new AppConfiguration();
        await WriteAsync(_configFilePath, CurrentConfig);
    }

    /// <summary>
    /// 读入文件中的配置并保存为当前配置；文件不存在或内容无效时返回 false
    /// </summary>
    public async Task<bool> ImportConfigurationAsync(string filePath)
    {
        try
        {
            // Only the three caught exception types turn into false; any other exception reaches
            // the caller. A failed import leaves CurrentConfig unchanged.
            var config = JsonSerializer.Deserialize<AppConfiguration>(await System.IO.File.ReadAllTextAsync(filePath));
            if (config == null)
                return false;
            CurrentConfig = config;
            await WriteAsync(_configFilePath, CurrentConfig);
            return true;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    public Task ExportConfigurationAsync(string filePath)
    {
        // Writes to the given path only; later saves still go to the original settings file.
        return WriteAsync(filePath, CurrentConfig);
    }

    private static async Task WriteAsync(string filePath, AppConfiguration config)
    {
        var folder = Path.GetDirectoryName(filePath);
        // The folder is created first so the first save works on a fresh install. A bare file name
        // has no folder part and is written to the working directory.
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
        await System.IO.File.WriteAllTextAsync(filePath, JsonSerializer.Serialize(config, JsonOptions));
    }
}
