using System.Text.Json.Serialization;

namespace CheckLib;

/// <summary>
/// 校对请求
/// </summary>
public class CheckRequest : RequestBase
{
    /// <summary>
    /// 原始文本
    /// </summary>
    public string Text { get; set; }
    
    /// <summary>
    /// 文本的md5
    /// </summary>
    public string? TextMD5 { get; set; }
    
    /// <summary>
    /// 校对类型
    /// </summary>
    public CommandName[] CheckCommandNames { get; set; }
}
