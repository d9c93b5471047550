namespace File.Classify.Models;

/// <summary>
/// 日志级别
/// </summary>
public enum LogLevel
{
    /// <summary>
    /// 跟踪信息
    /// </summary>
    Trace,

    /// <summary>
    /// 调试信息
    /// </summary>
    Debug,

    /// <summary>
    /// 一般信息
    /// </summary>
    Information,

    /// <summary>
    /// 警告信息
    /// </summary>
    Warning,

    /// <summary>
    /// 错误信息
    /// </summary>
    Error,

    /// <summary>
    /// 严重错误
    /// </summary>
    Critical
}
