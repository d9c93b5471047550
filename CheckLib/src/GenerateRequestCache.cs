/*
 * Plain data for one text-generation request and its result: reference text and its MD5, the
 * command, requested length, requirement text and generated text.
 */
namespace CheckLib;

/// <summary>
/// 生成请求缓存
/// </summary>
public class GenerateRequestCache
{
    public string? ReferenceText { get; set; }
    public string? ReferenceTextMD5 { get; set; }
    public CommandName GenerateCommandName { get; set; }

    /// <summary>
    /// 生成文字长度
    /// </summary>
    public int? GenerateTextLength { get; set; }

    public string? CommandRequirement { get; set; }

    /// <summary>
    /// 生成的文字
    /// </summary>
    public string? GeneratedText { get; set; }
}
