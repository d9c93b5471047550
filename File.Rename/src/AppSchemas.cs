/*
 * Defines plain enumerations for batch renaming: the kinds of rename operation, the letter-case
 * conversion choices, and the styles for sequence numbers, with sample output beside each
 * numbering style.
 */
using System.Text.Json.Serialization;
using File.Base;

namespace File.Rename
{
    public enum BatchRenameOperation
    {
        FindReplace,
        AddPrefix,
        AddSuffix,
        RemoveCharacters,
        RomoveSubstring,
        Numbering,
        CaseConversion,
        Substring,
        InsertCharacters
    }

    public enum CaseConversionType
    {
        UpperCase,
        LowerCase,
        TitleCase
    }

    public enum NumberingFormat
    {
        Numeric,            // 1, 2, 3
        NumericWithZero,    // 001, 002, 003
        Letter,             // A, B, C
        LetterLowerCase     // a, b, c
    }

}
