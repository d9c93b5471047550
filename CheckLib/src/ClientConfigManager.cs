/*
 * Persists per-user data as JSON files under ApplicationData, then CompanyName, then ProductName,
 * with one subfolder per category and one file per key. The window-status and user-setting pairs
 * go through the private SaveSettings and LoadSettings, which write errors to Trace and return
 * default instead of throwing. Input history is handled separately, with the most recent entry
 * first, no duplicates and at most 50 entries. Callers share the static Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CheckLib;

/// <summary>
/// 配置管理
/// </summary>
public class ClientConfigManager
{
    /// <summary>
    /// 配置的目录
    /// </summary>
    public string ConfigSaveRootPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), (ClientAppConfig.CompanyName ?? "")!, (ClientAppConfig.ProductName ?? "")!);

    /// <summary>
    /// 用户配置的目录名字
    /// </summary>
    public string UserSettingName { get; set; } = "UserSetting";

    /// <summary>
    /// 获取输入历史记录
    /// </summary>
    public List<InputHistory>? GetInputHistories(string key)
    {
        // A blank key gives null, the same as a missing file. Read and parse errors are not caught
        // here and reach the caller, including AddInputHistory.
        if (string.IsNullOrWhiteSpace(key))
            return null;

        // The key becomes the file name directly, so key "search" maps to
        // InputHistory\search.json.
        var path = Path.Combine(ConfigSaveRootPath, "InputHistory", key + ".json");
        if (File.Exists(path))
        {
            var json = File.ReadAllText(path);
            var str = JsonSerializer.Deserialize<List<InputHistory>>(json);
            return str;
        }

        return null;
    }

    /// <summary>
    /// 保存输入历史记录列表
    /// </summary>
    public void AddInputHistory(string key, string value)
    {
        if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(value))
            return;

        var folder = Path.Combine(ConfigSaveRootPath, "InputHistory");
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var path = Path.Combine(folder, key + ".json");

        var listIH = GetInputHistories(key) ?? new List<InputHistory>();

        // 去重
        foreach (var item in listIH)
        {
            // The match is exact and case-sensitive. Breaking right after Remove keeps the
            // enumeration from continuing over a modified list.
            if (item.Value == value)
            {
                listIH.Remove(item);
                break;
            }
        }

        listIH.Insert(0, new InputHistory(value));

        // With 50 stored entries and a new value, the count reaches 51 and the oldest, which is
        // last, is dropped. A file already holding more than 50 shrinks by only one per call.
        if (listIH.Count > 50) // 只保留50个
        {
            listIH.RemoveAt(listIH.Count - 1);
        }

        // 保存
        var options = new JsonSerializerOptions
        {
            WriteIndented = true,
        };
        var json = JsonSerializer.Serialize(listIH, options);
        // Rewrites the whole file with the updated list each time.
        File.WriteAllText(path, json);
    }

    /// <summary>
    /// 保存窗口状态
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void SaveWindowStatus(string key, object value)
    {
        // Files go in the WindowStatus folder, one per key.
        this.SaveSettings("WindowStatus", key, value);
    }

    /// <summary>
    /// 加载窗口状态
    /// </summary>
    /// <param name="key"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T? LoadWindowStatus<T>(string key)
    {
        return this.LoadSettings<T>("WindowStatus", key);
    }

    /// <summary>
    /// 保存用户设置
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void SaveUserSetting(string key, object value, JsonSerializerOptions? options = null)
    {
        // Pass the same options to LoadUserSetting so converters and naming match. Null options
        // mean indented default output.
        this.SaveSettings(this.UserSettingName, key, value, options);
    }

    /// <summary>
    /// 加载用户设置
    /// </summary>
    /// <param name="key"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T? LoadUserSetting<T>(string key, JsonSerializerOptions? options = null)
    {
        return this.LoadSettings<T>(this.UserSettingName, key, options);
    }

    /// <summary>
    /// 获取用户设置的路径
    /// </summary>
    public string GetuserSettingPath(string key)
    {
        // A blank key returns an empty string. The folder is created as a side effect even if no
        // file is ever written.
        if (string.IsNullOrWhiteSpace(key))
            return "";

        var folder = Path.Combine(ConfigSaveRootPath, this.UserSettingName);
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var path = Path.Combine(folder, key + ".json");
        return path;
    }

    /// <summary>
    /// 保存配置
    /// </summary>
    /// <param name="type"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <param name="options"></param>
    private void SaveSettings(string type, string key, object? value, JsonSerializerOptions? options = null)
    {
        try
        {
            // A blank key or null value writes nothing and logs nothing.
            if (string.IsNullOrWhiteSpace(key) || value == null)
                return;

            var folder = Path.Combine(ConfigSaveRootPath, type);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var path = Path.Combine(folder, key + ".json");

            // Caller options are used as given. Indenting is applied only when no options are
            // passed.
            options ??= new JsonSerializerOptions
            {
                WriteIndented = true,
            };

            var json = JsonSerializer.Serialize(value, options);
            File.WriteAllText(path, json);
        }
        catch (Exception e)
        {
            // Failures are only traced, so the caller cannot tell whether the file was written.
            System.Diagnostics.Trace.TraceError(e.ToString());
        }
    }

    /// <summary>
    /// 加载配置
    /// </summary>
    /// <param name="type"></param>
    /// <param name="key"></param>
    /// <param name="options"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    private T? LoadSettings<T>(string type, string key, JsonSerializerOptions? options = null)
    {
        if (string.IsNullOrWhiteSpace(key))
            return default;

        try
        {
            var path = Path.Combine(ConfigSaveRootPath, type, key + ".json");
            if (File.Exists(path))
            {
                var json = File.ReadAllText(path);
                // Null options mean case-sensitive names, so the type read must match what was
                // saved. A missing file or any error yields default: null for reference types and
                // zero for value types.
                var config = JsonSerializer.Deserialize<T>(json, options);
                return config;
            }
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.TraceError(e.ToString());
        }

        return default;
    }

    /// <summary>
    /// 实例
    /// </summary>
    public static ClientConfigManager Instance { get; set; } = new ClientConfigManager();
}
