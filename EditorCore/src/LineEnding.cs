namespace EditorCore;

/// <summary>
/// Line break of a text document. Windows and Unix are the CRLF and LF values under their
/// platform names.
/// </summary>
public enum LineEnding
{
    CRLF,
    LF,
    CR,
    Windows = CRLF,
    Unix = LF,
}
