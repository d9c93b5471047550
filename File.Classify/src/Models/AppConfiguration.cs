/*
 * Settings as plain properties. The initializers are the defaults for a new configuration and for
 * any property that is absent from the JSON.
 */
namespace File.Classify.Models;

/// <summary>
/// 应用程序配置，由 ConfigurationService 以 JSON 保存
/// </summary>
public class AppConfiguration
{
    public bool AutoClassificationEnabled { get; set; } = true;

    public bool StartMinimized { get; set; }

    public bool StartWithSystem { get; set; }

    /// <summary>
    /// 处理延时（毫秒）
    /// </summary>
    public int ProcessDelay { get; set; } = 1000;

    public int MaxConcurrentTasks { get; set; } = 4;

    public string Theme { get; set; } = "Auto";

    public string Language { get; set; } = "zh-CN";

    public LogLevel LogLevel { get; set; } = LogLevel.Information;
}
