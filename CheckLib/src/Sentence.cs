/*
 * Cuts text at sentence-ending marks so that each piece stays within a length limit. GetTextPrev
 * keeps a tail, GetTextLast keeps a head, and SplitCheckText breaks the whole text into
 * consecutive chunks. When no mark is found, each one falls back to a hard cut at the limit.
 */
namespace CheckLib
{
    public class Sentence
    {
        // 标识句子结束的标点符号
        public static char[] SentenceEndings { get; set; } = { '。', '!', '?', '！', '？' };
        public static char[] SentenceEndings2 { get; set; } = { '，', ',', '\n', '\r' };

        public static string GetTextPrev(string text, int maxLength)
        {
            if (!string.IsNullOrEmpty(text) && text.Length > maxLength)
            {
                var start = text.Length - maxLength;
                // Looks for the first ending mark in the last maxLength characters. For "ab。cdef"
                // with maxLength 5, the search starts at index 2, finds '。' and returns "cdef".
                // With no mark, start is unchanged and the last maxLength characters are returned.
                for (var i = start; i < text.Length; i++)
                {
                    if (SentenceEndings.Contains(text[i]))
                    {
                        start = i + 1;
                        break;
                    }
                }
                // Reached when the only mark is the final character, which would leave an empty
                // cut, so the last maxLength characters are kept instead.
                if (start >= text.Length)
                {
                    return text[Math.Max(0, text.Length - maxLength)..];
                }
                else
                    return text[start..];
            }
            return text;
        }

        public static string GetTextLast(string text, int maxLength)
        {
            if (text.Length > maxLength)
            {
                // Scans backward from maxLength-1 for the last mark. For "ab。cdef" with maxLength
                // 5 it stops at index 2 and returns "ab。". With no mark, the first maxLength
                // characters are returned.
                for (var i = maxLength - 1; i >= 0; i--)
                {
                    if (SentenceEndings.Contains(text[i]))
                    {
                        maxLength = i + 1;
                        break;
                    }
                }
                return text[..maxLength];
            }
            return text;
        }


        public static List<string> SplitCheckText(string text, int maxLength)
        {
            List<string> sentences = [];
            int start = 0;
            while (start < text.Length)
            {
                int sliceLength = Math.Min(maxLength, text.Length - start);
                string slice = text.Substring(start, sliceLength);
                // Expects maxLength > 0, so each pass moves start forward by at least one
                // character. Only a full-length chunk that is not the last and does not already
                // end on a mark is shortened. For "一二。三四五六" with maxLength 5, the result is "一二。"
                // and then "三四五六".
                if (sliceLength == maxLength && start + sliceLength < text.Length && !SentenceEndings.Contains(text[start + sliceLength - 1]))
                {
                    int lastPunctuation = slice.LastIndexOfAny(SentenceEndings);
                    if (lastPunctuation == -1)
                    {
                        // Commas and line breaks are used only when the chunk holds no sentence
                        // ending.
                        lastPunctuation = slice.LastIndexOfAny(SentenceEndings2);
                    }
                    if (lastPunctuation != -1)
                    {
                        sliceLength = lastPunctuation + 1;
                        slice = text.Substring(start, sliceLength);
                    }
                }

                sentences.Add(slice);
                start += sliceLength;
            }
            return sentences;
        }
    }
}
