/*
 * Declares the enums shared across the library: document formats, the four command kinds, error
 * severities, edit actions and the full list of command names.
 */
using System.Reflection.Metadata;

namespace CheckLib
{
    //文章格式
    public enum WORD_FORMAT
    {
        /// <summary>
        /// Values start at 1, so default(WORD_FORMAT) is 0 and matches no named member.
        /// </summary>
        TEXT = 1,
        HTML = 2,
        LATEX = 3,
        WORD = 4,
        RTF = 5,
        MARKDOWN = 6,
    }

    /// <summary>
    /// 命令类型
    /// </summary>
    public enum CommandType
    {
        Generate,
        Transform,
        Predict,
        Check,
    }

    /// <summary>
    /// Values rise from None (0) to Error (3), so a comparison such as level &gt;= Warning ranks
    /// severity.
    /// </summary>
    public enum ErrorLevel
    {
        /// <summary>
        /// 没有错误
        /// </summary>
        None,

        /// <summary>
        /// 建议
        /// </summary>
        Suggestion,
        Warning,
        Error,
    }
    public enum ActionType
    {
        None,
        Replace,
        Delete,
        Insert,
    }

    /// <summary>
    /// CommandSettings keys its table by these members, and 整理成表格 has no entry there. New members
    /// added at the end keep existing numbers, but inserting one shifts every later value.
    /// </summary>
    public enum CommandName
    {
        按要求生成,
        解释,
        生成总结,
        扩写,
        创建大纲,
        回复邮件,
        模仿引文,
        悲伤,
        担心,
        愤怒,
        尴尬,
        感激,
        鼓舞人心,
        好奇,
        悔恨,
        紧迫的,
        惊讶,
        警告,
        敬畏,
        恐惧,
        快乐,
        困惑,
        乐观,
        批判的,
        谦逊,
        钦佩,
        轻松,
        热切,
        热情的,
        失望,
        随意,
        坦率,
        同情,
        喜爱,
        欣赏,
        兴奋,
        厌恶,
        幽默,
        中立,
        自信,
        尽量改善,
        缩短简化,
        更详细,
        使语言流畅,
        更专业,
        更学术,
        更通俗,
        更直接明了,
        更正式,
        改写成短句,
        转为文言文,
        转为繁体字,
        翻译为英文,
        翻译为中文,
        通用检查,
        分子式修正,
        修正大小写,
        修正标点,
        修正逻辑错误,
        PredictPart,
        PredictSentence,
        PredictParagraph,
        整理成表格,
    }
}
