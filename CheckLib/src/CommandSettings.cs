/*
 * Maps command names to settings that repeat the name and give it one of the four CommandType
 * kinds, and looks those settings up by name. The table is a static, publicly settable dictionary,
 * built once when the class is first used. Any caller can replace it or add entries, and later
 * lookups see the change. GetCommandSetting is the checked path: it returns the stored setting or
 * throws.
 */
namespace CheckLib
{
    /// <summary>
    /// All members are static, so instances carry no state.
    /// </summary>
    public class CommandSettings
    {
        /// <summary>
        /// Reads straight from AllCommandSettings, so each call for a key returns the same
        /// CommandSetting object, and a change made to that object is seen by every later caller. A
        /// key with no entry throws ArgumentException, and its message carries the enum name. For
        /// example, CommandName.整理成表格 is declared in the enum but has no entry in the table.
        /// </summary>
        public static CommandSetting GetCommandSetting(CommandName commandName)
        {
            // TryGetValue finds the entry in one hash lookup instead of calling ContainsKey and
            // then the indexer.
            if (AllCommandSettings.TryGetValue(commandName, out CommandSetting? s))
            {
                return s;
            }
            else
                throw new ArgumentException($"CommandSetting 不存在 {commandName}.");
        }

        /// <summary>
        /// Entries follow the enum order in four runs. The first 7, 按要求生成 to 模仿引文, are Generate.
        /// The next 47, 悲伤 to 翻译为中文, are Transform. The next 5, 通用检查 to 修正逻辑错误, are Check. The last
        /// 3, the Predict names, are Predict. That covers 62 of the enum's 63 members. Every entry
        /// repeats its key as its CommandName, and new entries should keep that match. A new
        /// command needs both an enum member and a line here, or GetCommandSetting throws for it.
        /// </summary>
        public static Dictionary<CommandName, CommandSetting> AllCommandSettings { get; set; }= new()
        {
            {  CommandName.按要求生成, new(){  CommandName=CommandName.按要求生成,  CommandType= CommandType.Generate} },
            {  CommandName.解释, new(){  CommandName=CommandName.解释,  CommandType= CommandType.Generate} },
            {  CommandName.生成总结, new(){  CommandName=CommandName.生成总结,  CommandType= CommandType.Generate} },
            {  CommandName.扩写, new(){  CommandName=CommandName.扩写,  CommandType= CommandType.Generate} },
            {  CommandName.创建大纲, new(){  CommandName=CommandName.创建大纲,  CommandType= CommandType.Generate} },
            {  CommandName.回复邮件, new(){  CommandName=CommandName.回复邮件,  CommandType= CommandType.Generate} },
            {  CommandName.模仿引文, new(){  CommandName=CommandName.模仿引文,  CommandType= CommandType.Generate} },
            {  CommandName.悲伤, new(){  CommandName=CommandName.悲伤,  CommandType= CommandType.Transform} },
            {  CommandName.担心, new(){  CommandName=CommandName.担心,  CommandType= CommandType.Transform} },
            {  CommandName.愤怒, new(){  CommandName=CommandName.愤怒,  CommandType= CommandType.Transform} },
            {  CommandName.尴尬, new(){  CommandName=CommandName.尴尬,  CommandType= CommandType.Transform} },
            {  CommandName.感激, new(){  CommandName=CommandName.感激,  CommandType= CommandType.Transform} },
            {  CommandName.鼓舞人心, new(){  CommandName=CommandName.鼓舞人心,  CommandType= CommandType.Transform} },
            {  CommandName.好奇, new(){  CommandName=CommandName.好奇,  CommandType= CommandType.Transform} },
            {  CommandName.悔恨, new(){  CommandName=CommandName.悔恨,  CommandType= CommandType.Transform} },
            {  CommandName.紧迫的, new(){  CommandName=CommandName.紧迫的,  CommandType= CommandType.Transform} },
            {  CommandName.惊讶, new(){  CommandName=CommandName.惊讶,  CommandType= CommandType.Transform} },
            {  CommandName.警告, new(){  CommandName=CommandName.警告,  CommandType= CommandType.Transform} },
            {  CommandName.敬畏, new(){  CommandName=CommandName.敬畏,  CommandType= CommandType.Transform} },
            {  CommandName.恐惧, new(){  CommandName=CommandName.恐惧,  CommandType= CommandType.Transform} },
            {  CommandName.快乐, new(){  CommandName=CommandName.快乐,  CommandType= CommandType.Transform} },
            {  CommandName.困惑, new(){  CommandName=CommandName.困惑,  CommandType= CommandType.Transform} },
            {  CommandName.乐观, new(){  CommandName=CommandName.乐观,  CommandType= CommandType.Transform} },
            {  CommandName.批判的, new(){  CommandName=CommandName.批判的,  CommandType= CommandType.Transform} },
            {  CommandName.谦逊, new(){  CommandName=CommandName.谦逊,  CommandType= CommandType.Transform} },
            {  CommandName.钦佩, new(){  CommandName=CommandName.钦佩,  CommandType= CommandType.Transform} },
            {  CommandName.轻松, new(){  CommandName=CommandName.轻松,  CommandType= CommandType.Transform} },
            {  CommandName.热切, new(){  CommandName=CommandName.热切,  CommandType= CommandType.Transform} },
            {  CommandName.热情的, new(){  CommandName=CommandName.热情的,  CommandType= CommandType.Transform} },
            {  CommandName.失望, new(){  CommandName=CommandName.失望,  CommandType= CommandType.Transform} },
            {  CommandName.随意, new(){  CommandName=CommandName.随意,  CommandType= CommandType.Transform} },
            {  CommandName.坦率, new(){  CommandName=CommandName.坦率,  CommandType= CommandType.Transform} },
            {  CommandName.同情, new(){  CommandName=CommandName.同情,  CommandType= CommandType.Transform} },
            {  CommandName.喜爱, new(){  CommandName=CommandName.喜爱,  CommandType= CommandType.Transform} },
            {  CommandName.欣赏, new(){  CommandName=CommandName.欣赏,  CommandType= CommandType.Transform} },
            {  CommandName.兴奋, new(){  CommandName=CommandName.兴奋,  CommandType= CommandType.Transform} },
            {  CommandName.厌恶, new(){  CommandName=CommandName.厌恶,  CommandType= CommandType.Transform} },
            {  CommandName.幽默, new(){  CommandName=CommandName.幽默,  CommandType= CommandType.Transform} },
            {  CommandName.中立, new(){  CommandName=CommandName.中立,  CommandType= CommandType.Transform} },
            {  CommandName.自信, new(){  CommandName=CommandName.自信,  CommandType= CommandType.Transform} },
            {  CommandName.尽量改善, new(){  CommandName=CommandName.尽量改善,  CommandType= CommandType.Transform} },
            {  CommandName.缩短简化, new(){  CommandName=CommandName.缩短简化,  CommandType= CommandType.Transform} },
            {  CommandName.更详细, new(){  CommandName=CommandName.更详细,  CommandType= CommandType.Transform} },
            {  CommandName.使语言流畅, new(){  CommandName=CommandName.使语言流畅,  CommandType= CommandType.Transform} },
            {  CommandName.更专业, new(){  CommandName=CommandName.更专业,  CommandType= CommandType.Transform} },
            {  CommandName.更学术, new(){  CommandName=CommandName.更学术,  CommandType= CommandType.Transform} },
            {  CommandName.更通俗, new(){  CommandName=CommandName.更通俗,  CommandType= CommandType.Transform} },
            {  CommandName.更直接明了, new(){  CommandName=CommandName.更直接明了,  CommandType= CommandType.Transform} },
            {  CommandName.更正式, new(){  CommandName=CommandName.更正式,  CommandType= CommandType.Transform} },
            {  CommandName.改写成短句, new(){  CommandName=CommandName.改写成短句,  CommandType= CommandType.Transform} },
            {  CommandName.转为文言文, new(){  CommandName=CommandName.转为文言文,  CommandType= CommandType.Transform} },
            {  CommandName.转为繁体字, new(){  CommandName=CommandName.转为繁体字,  CommandType= CommandType.Transform} },
            {  CommandName.翻译为英文, new(){  CommandName=CommandName.翻译为英文,  CommandType= CommandType.Transform} },
            {  CommandName.翻译为中文, new(){  CommandName=CommandName.翻译为中文,  CommandType= CommandType.Transform} },
            {  CommandName.通用检查, new(){  CommandName=CommandName.通用检查,  CommandType= CommandType.Check} },
            {  CommandName.分子式修正, new(){  CommandName=CommandName.分子式修正,  CommandType= CommandType.Check} },
            {  CommandName.修正大小写, new(){  CommandName=CommandName.修正大小写,  CommandType= CommandType.Check} },
            {  CommandName.修正标点, new(){  CommandName=CommandName.修正标点,  CommandType= CommandType.Check} },
            {  CommandName.修正逻辑错误, new(){  CommandName=CommandName.修正逻辑错误,  CommandType= CommandType.Check} },
            {  CommandName.PredictPart, new(){  CommandName=CommandName.PredictPart,  CommandType= CommandType.Predict} },
            {  CommandName.PredictSentence, new(){  CommandName=CommandName.PredictSentence,  CommandType= CommandType.Predict} },
            {  CommandName.PredictParagraph, new(){  CommandName=CommandName.PredictParagraph,  CommandType= CommandType.Predict} }
        };
    }
}
