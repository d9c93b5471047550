/*
 * Replaces {{name}} placeholders in text with values drawn from a file name, the current clock or
 * fresh GUIDs. ProcessVariables finds each placeholder with a compiled regex, trims the inner name
 * and parses it as a VariableType. GetVariableValue then computes the value, giving back the
 * placeholder unchanged for names it cannot handle or when computing throws. Date and time formats
 * come from Setting.Instance, and those formatted strings pass through GetGoodFileName.
 * GetSupportedVariables builds a descriptive list whose sample values are computed against
 * "example.txt".
 */
using System.Text.RegularExpressions;
using Utils;
using File.Model;

namespace File.Base;

public static class TemplateVariables
{
    
    /// <summary>
    /// 匹配 {{variableName}} 格式的变量模式
    /// </summary>
    private static readonly Regex VariablePattern = new Regex(@"\{\{([^{}]+)\}\}", RegexOptions.Compiled);
    
    /// <summary>
    /// 处理模板内容中的变量替换
    /// </summary>
    /// <param name="text">
    /// 需要处理的原始内容
    /// </param>
    /// <param name="fileName"></param>
    /// <returns>处理后的内容</returns>
    public static string ProcessVariables(string text, string fileName)
    {
        // 如果内容为空或未找到变量，直接返回原内容
        if (string.IsNullOrEmpty(text) || !text.Contains("{{") || !text.Contains("}}"))
        {
            // Null, empty, or text lacking either "{{" or "}}" is returned as is, without running
            // the regex.
            return text;
        }

        // 使用正则表达式替换变量
        return VariablePattern.Replace(text, match =>
        {
            // Group 1 is the text between the braces, which the pattern forbids from holding
            // braces itself; trimming makes "{{ name }}" resolve the same as "{{name}}".
            string variableName = match.Groups[1].Value.Trim();
            
            // Built from the trimmed name, so an unreplaced "{{ x }}" comes back as "{{x}}".
            var defaultValue="{{" + variableName + "}}";
            // The parse ignores case and also accepts numeric strings such as "0"; a number
            // outside the enum falls to the switch's default and keeps the placeholder.
            if (Enum.TryParse(variableName, true, out VariableType variableType))
            {
                return GetVariableValue(variableType, fileName, defaultValue);
            }

            return defaultValue;
        });
    }

    /// <summary>
    /// 获取变量对应的值
    /// </summary>
    /// <param name="variableName">变量名</param>
    /// <param name="fileName"></param>
    /// <param name="defaultValue">默认返回值</param>
    /// <returns>变量值</returns>
    private static string GetVariableValue(VariableType variableName, string fileName, string defaultValue = "")
    {
        try
        {
            // For "example.txt" this gives "example", while the extension case gives ".txt" and
            // the full-name case gives "example.txt".
            string name = Path.GetFileNameWithoutExtension(fileName);
            // A name such as ".gitignore" has an empty part before its extension, so the whole
            // file name is used instead.
            if (string.IsNullOrEmpty(name))
            {
                name = fileName;
            }

            // Two-digit fields pad with "00", so March gives "03"; the short GUID is the first 8
            // of the 32 hex digits in the "N" form.
            string variableValue = variableName switch
            {
                // 文件相关变量
                VariableType.文件名_不含扩展名 => name,
                VariableType.文件扩展名_包含点 => Path.GetExtension(fileName),
                VariableType.完整文件名_含扩展名 => Path.GetFileName(fileName),

                // 日期相关变量
                VariableType.当前日期 => DateTime.Now.ToString(Setting.Instance.DateFormat).GetGoodFileName(),
                VariableType.当前时间 => DateTime.Now.ToString(Setting.Instance.TimeFormat).GetGoodFileName(),
                VariableType.当前日期和时间 => DateTime.Now.ToString(Setting.Instance.DateTimeFormat)
                    .GetGoodFileName(),
                VariableType.当前年份 => DateTime.Now.Year.ToString(),
                VariableType.当前月份_两位数 => DateTime.Now.Month.ToString("00"),
                VariableType.当前日_两位数 => DateTime.Now.Day.ToString("00"),
                VariableType.当前小时_两位数 => DateTime.Now.Hour.ToString("00"),
                VariableType.当前分钟_两位数 => DateTime.Now.Minute.ToString("00"),
                VariableType.当前秒数_两位数 => DateTime.Now.Second.ToString("00"),
                VariableType.当前时间的ticks值 => DateTime.Now.Ticks.ToString(),

                // 随机值
                VariableType.全局唯一标识符 => Guid.NewGuid().ToString(),
                VariableType.短全局唯一标识符_8位 => Guid.NewGuid().ToString("N").Substring(0, 8),

                // 未知变量，保持原样
                _ => defaultValue
            };

            return variableValue;
        }
        catch (Exception )
        {
            // 发生异常时不处理变量，保持原样
        }

        // Reached only after an exception, for example a date or time format from settings that
        // DateTime.ToString rejects.
        return defaultValue;
    }

    /// <summary>
    /// 获取所有支持的变量列表及其说明
    /// </summary>
    /// <returns>变量名称和说明的列表</returns>
    public static List<VariableName> GetSupportedVariables()
    {
        // Samples are computed on each call, so the date, time and GUID examples change between
        // calls.
        return new()
        {
            new(VariableType.文件名_不含扩展名, "文件名（不含扩展名）", GetVariableValue(VariableType.文件名_不含扩展名, "example.txt")),
            new(VariableType.文件扩展名_包含点, "文件扩展名（包含点）", GetVariableValue(VariableType.文件扩展名_包含点, "example.txt")),
            new(VariableType.完整文件名_含扩展名, "完整文件名（含扩展名）", GetVariableValue(VariableType.完整文件名_含扩展名, "example.txt")),
            new(VariableType.当前日期, "当前日期", GetVariableValue(VariableType.当前日期, "example.txt")),
            new(VariableType.当前时间, "当前时间", GetVariableValue(VariableType.当前时间, "example.txt")),
            new(VariableType.当前日期和时间, "当前日期和时间", GetVariableValue(VariableType.当前日期和时间, "example.txt")),
            new(VariableType.当前年份, "当前年份", GetVariableValue(VariableType.当前年份, "example.txt")),
            new(VariableType.当前月份_两位数, "当前月份（两位数）", GetVariableValue(VariableType.当前月份_两位数, "example.txt")),
            new(VariableType.当前日_两位数, "当前日（两位数）", GetVariableValue(VariableType.当前日_两位数, "example.txt")),
            new(VariableType.当前小时_两位数, "当前小时（两位数）", GetVariableValue(VariableType.当前小时_两位数, "example.txt")),
            new(VariableType.当前分钟_两位数, "当前分钟（两位数）", GetVariableValue(VariableType.当前分钟_两位数, "example.txt")),
            new(VariableType.当前秒数_两位数, "当前秒数（两位数）", GetVariableValue(VariableType.当前秒数_两位数, "example.txt")),
            new(VariableType.当前时间的ticks值, "当前时间的ticks值", GetVariableValue(VariableType.当前时间的ticks值, "example.txt")),
            new(VariableType.全局唯一标识符, "全局唯一标识符", GetVariableValue(VariableType.全局唯一标识符, "example.txt")),
            new(VariableType.短全局唯一标识符_8位, "短全局唯一标识符（8位）", GetVariableValue(VariableType.短全局唯一标识符_8位, "example.txt"))
        };
    }
}
