using System.Text;
using UtfUnknown;

namespace EditorCore;

public static class FileDetect
{
    static FileDetect()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// The encoding of a file as detected from its bytes, or null when nothing was detected (an
    /// empty file, say). Unicode encodings keep whether the file has a byte order mark, so writing
    /// with the result gives the same bytes; pure ASCII is read as UTF-8 without a mark.
    /// </summary>
    public static Encoding DetectFileEncoding(string fullFileName)
    {
        var detected = CharsetDetector.DetectFromFile(fullFileName)?.Detected;
        var encoding = detected?.Encoding;
        if (encoding == null)
        {
            return null;
        }
        return encoding.CodePage switch
        {
            65001 or 20127 => new UTF8Encoding(detected.HasBOM),
            1200 or 1201 => new UnicodeEncoding(encoding.CodePage == 1201, detected.HasBOM),
            12000 or 12001 => new UTF32Encoding(encoding.CodePage == 12001, detected.HasBOM),
            _ => encoding
        };
    }
}
