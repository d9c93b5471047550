/*
 * Holds the settings for one step of a batch rename and turns a file name into a new one through
 * ApplyOperation, which switches on Operation and calls one private helper per operation. Most
 * helpers split the name into stem and extension unless ApplyToExtension is set, change only the
 * stem, then append the extension again. The constructor fills three enum-to-text dictionaries
 * from resources for display, and OperationString reads its label from one of them. Remove and
 * move requests go to the owning BatchRenameViewModel through a back-reference. CanMoveUp and
 * CanMoveDown are only stored here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using File.Base;
using ReactiveUI;

namespace File.Rename;

/// <summary>
/// Represents a single rename operation in the batch rename queue with all its parameters
/// </summary>
public class BatchRenameOperationItem : ReactiveObject
{
    /// <summary>
    /// Gets or sets the batch rename view model that contains these batch rename operations
    /// </summary>
    [JsonIgnore]
    public BatchRenameViewModel? BatchRenameViewModel { get; set; }

    /// <summary>
    /// Gets or sets the type of rename operation to be performed
    /// </summary>
    private BatchRenameOperation _operation;

    public BatchRenameOperation Operation
    {
        get => _operation;
        // Raising OperationString as well is needed because that label is computed from Operation
        // and has no field of its own, so without it a bound label would keep showing the old
        // operation.
        set
        {
            this.RaiseAndSetIfChanged(ref _operation, value);
            this.RaisePropertyChanged(nameof(OperationString));
        }
    }

    [JsonIgnore]
    public string OperationString
    {
        get
        {
            // If Operation has no entry in the dictionary, r stays null and an empty label is
            // returned instead of throwing.
            BatchRenameOperations.TryGetValue(Operation, out var r);
            return r ?? string.Empty;
        }
    }

    // Common properties
    private bool _applyToExtension;

    /// <summary>
    /// When false, the find/replace, remove, case, substring and insert helpers work on the stem
    /// only; prefix, suffix and numbering never read this flag.
    /// </summary>
    public bool ApplyToExtension
    {
        get => _applyToExtension;
        set => this.RaiseAndSetIfChanged(ref _applyToExtension, value);
    }

    // Find and Replace operation properties
    private string _findText = string.Empty;

    public string FindText
    {
        get => _findText;
        set => this.RaiseAndSetIfChanged(ref _findText, value);
    }

    private string _replaceText = string.Empty;

    public string ReplaceText
    {
        get => _replaceText;
        set => this.RaiseAndSetIfChanged(ref _replaceText, value);
    }

    // Add Prefix operation properties
    private string _prefixText = string.Empty;

    public string PrefixText
    {
        get => _prefixText;
        set => this.RaiseAndSetIfChanged(ref _prefixText, value);
    }

    // Add Suffix operation properties
    private string _suffixText = string.Empty;

    public string SuffixText
    {
        get => _suffixText;
        set => this.RaiseAndSetIfChanged(ref _suffixText, value);
    }

    // Remove operation properties
    private int _removeFromStart;

    /// <summary>
    /// RemoveFromStart and RemoveFromEnd drive RemoveCharacters, while RemoveFrom and RemoveLength
    /// below drive the RomoveSubstring operation.
    /// </summary>
    public int RemoveFromStart
    {
        get => _removeFromStart;
        set => this.RaiseAndSetIfChanged(ref _removeFromStart, value);
    }

    private int _removeFromEnd;

    public int RemoveFromEnd
    {
        get => _removeFromEnd;
        set => this.RaiseAndSetIfChanged(ref _removeFromEnd, value);
    }

    private int _removeFrom;

    public int RemoveFrom
    {
        get => _removeFrom;
        set => this.RaiseAndSetIfChanged(ref _removeFrom, value);
    }

    private int _removeLength;

    public int RemoveLength
    {
        get => _removeLength;
        set => this.RaiseAndSetIfChanged(ref _removeLength, value);
    }

    // Convert case operation properties
    private CaseConversionType _caseConversion;

    public CaseConversionType CaseConversion
    {
        get => _caseConversion;
        set => this.RaiseAndSetIfChanged(ref _caseConversion, value);
    }

    // Numbering operation properties
    private int _startNumber = 1;

    public int StartNumber
    {
        get => _startNumber;
        set => this.RaiseAndSetIfChanged(ref _startNumber, value);
    }

    private int _increment = 1;

    public int Increment
    {
        get => _increment;
        set => this.RaiseAndSetIfChanged(ref _increment, value);
    }

    /// <summary>
    /// Format for the numbering operation
    /// </summary>
    private NumberingFormat _numberingFormat;

    public NumberingFormat NumberingFormat
    {
        get => _numberingFormat;
        set => this.RaiseAndSetIfChanged(ref _numberingFormat, value);
    }

    /// <summary>
    /// Read only by the NumericWithZero format, as the minimum width to pad to.
    /// </summary>
    private int _padDigits = 1;

    public int PadDigits
    {
        get => _padDigits;
        set => this.RaiseAndSetIfChanged(ref _padDigits, value);
    }

    // Remove substring operation properties
    private int _substringStart;

    /// <summary>
    /// Used by the Substring operation, which keeps the selected range and drops the rest of the
    /// stem.
    /// </summary>
    public int SubstringStart
    {
        get => _substringStart;
        set => this.RaiseAndSetIfChanged(ref _substringStart, value);
    }

    private int _substringLength;

    public int SubstringLength
    {
        get => _substringLength;
        set => this.RaiseAndSetIfChanged(ref _substringLength, value);
    }

    // Insert characters operation properties
    private int _insertPosition;

    public int InsertPosition
    {
        get => _insertPosition;
        set => this.RaiseAndSetIfChanged(ref _insertPosition, value);
    }

    private string _insertText = string.Empty;

    public string InsertText
    {
        get => _insertText;
        set => this.RaiseAndSetIfChanged(ref _insertText, value);
    }

    // RegEx specific properties
    private bool _useRegex = true;

    /// <summary>
    /// UseRegex and IgnoreCase are read only by the find-and-replace helper.
    /// </summary>
    public bool UseRegex
    {
        get => _useRegex;
        set => this.RaiseAndSetIfChanged(ref _useRegex, value);
    }

    private bool _ignoreCase = true;

    public bool IgnoreCase
    {
        get => _ignoreCase;
        set => this.RaiseAndSetIfChanged(ref _ignoreCase, value);
    }

    // Flag to indicate if the operation is enabled
    private bool _isEnabled = true;

    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }

    /// <summary>
    /// These display tables are left out of JSON; because the parameterless constructor always
    /// fills them, a deserialized item has them too.
    /// </summary>
    [JsonIgnore]
    public Dictionary<BatchRenameOperation, string> BatchRenameOperations { get; set; } = new();

    [JsonIgnore]
    public Dictionary<NumberingFormat, string> NumberingFormats { get; set; } = new();

    [JsonIgnore]
    public Dictionary<CaseConversionType, string> CaseConversionTypes { get; set; } = new();

    /// <summary>
    /// Default Constructor - required for serialization/deserialization
    /// </summary>
    public BatchRenameOperationItem()
    {
        // Initialize the dictionaries with the enum values and their string representations
        InitializeEnumOptions();
    }

    /// <summary>
    /// Initialize enum fields with dictionary values
    /// </summary>
    private void InitializeEnumOptions()
    {
        // Initialize the dictionary with the batch rename operations and their string representations
        // This will be used to populate the UI with the available options
        BatchRenameOperations.Add(BatchRenameOperation.FindReplace, Properties.Resource.Rename_FindReplace);
        // Dictionary.Add throws on a duplicate key, so this method must run only once per
        // instance, as it does from the constructor.
        BatchRenameOperations.Add(BatchRenameOperation.AddPrefix, Properties.Resource.Rename_AddPrefix);
        BatchRenameOperations.Add(BatchRenameOperation.AddSuffix, Properties.Resource.Rename_AddSuffix);
        BatchRenameOperations.Add(BatchRenameOperation.RemoveCharacters, Properties.Resource.Rename_RemoveCharacters);
        BatchRenameOperations.Add(BatchRenameOperation.RomoveSubstring, Properties.Resource.Rename_RomoveSubstring);
        BatchRenameOperations.Add(BatchRenameOperation.Numbering, Properties.Resource.Rename_Numbering);
        BatchRenameOperations.Add(BatchRenameOperation.CaseConversion, Properties.Resource.Rename_CaseConversion);
        BatchRenameOperations.Add(BatchRenameOperation.Substring, Properties.Resource.Rename_Substring);
        BatchRenameOperations.Add(BatchRenameOperation.InsertCharacters, Properties.Resource.Rename_InsertCharacters);

        // Initialize the dictionary with the numbering formats and their string representations
        NumberingFormats.Add(NumberingFormat.Numeric, Properties.Resource.Rename_Numeric);
        NumberingFormats.Add(NumberingFormat.NumericWithZero, Properties.Resource.Rename_NumericWithZero);
        NumberingFormats.Add(NumberingFormat.Letter, Properties.Resource.Rename_Letter);
        NumberingFormats.Add(NumberingFormat.LetterLowerCase, Properties.Resource.Rename_LetterLowerCase);

        // Initialize the dictionary with the case conversion types and their string representations
        CaseConversionTypes.Add(CaseConversionType.UpperCase, Properties.Resource.Rename_Uppercase);
        CaseConversionTypes.Add(CaseConversionType.LowerCase, Properties.Resource.Rename_Lowercase);
        CaseConversionTypes.Add(CaseConversionType.TitleCase, Properties.Resource.Rename_TitleCase);
    }

    /// <summary>
    /// Apply this rename operation to a file name
    /// </summary>
    /// <param name="originalName">Original file name</param>
    /// <param name="index">Position in the batch list (for numbering operations)</param>
    /// <returns>New file name</returns>
    public string ApplyOperation(string originalName, int index)
    {
        // A disabled step passes the name through unchanged, so it can be skipped while keeping
        // all its settings.
        if (!IsEnabled)
        {
            return originalName;
        }

        string result;
        switch (Operation)
        {
            case BatchRenameOperation.FindReplace:
                result = ApplyFindReplace(originalName);
                break;

            case BatchRenameOperation.AddPrefix:
                // Template variables here are resolved against the whole name, extension included,
                // and the prefix goes in front of that whole name.
                result = TemplateVariables.ProcessVariables(PrefixText, originalName) + originalName;
                break;

            case BatchRenameOperation.AddSuffix:
                // The suffix goes after the extension, so "a.txt" with suffix "_x" becomes
                // "a.txt_x".
                result = originalName + TemplateVariables.ProcessVariables(SuffixText, originalName);
                break;

            case BatchRenameOperation.RemoveCharacters:
                result = ApplyRemoveCharacters(originalName);
                break;

            case BatchRenameOperation.RomoveSubstring:
                result = ApplyRomoveSubstring(originalName);
                break;

            case BatchRenameOperation.Numbering:
                result = ApplyNumbering(originalName, index);
                break;

            case BatchRenameOperation.CaseConversion:
                result = ApplyCaseConversion(originalName);
                break;

            case BatchRenameOperation.Substring:
                result = ApplySubstring(originalName);
                break;

            case BatchRenameOperation.InsertCharacters:
                result = ApplyInsertCharacters(originalName);
                break;

            default:
                result = originalName;
                break;
        }

        return result;
    }

    private string ApplyFindReplace(string originalName)
    {
        // An empty search string returns the name unchanged; string.Replace would throw
        // ArgumentException on an empty old value.
        if (string.IsNullOrEmpty(FindText))
        {
            return originalName;
        }

        string workingName = originalName;
        string extension = "";

        if (!ApplyToExtension)
        {
            // For "photo.JPG" the stem is "photo" and the extension ".JPG", since
            // Path.GetExtension keeps the dot.
            workingName = Path.GetFileNameWithoutExtension(originalName);
            extension = Path.GetExtension(originalName);
        }

        string result;
        // Variables in the replacement are resolved against the stem, or against the full name
        // when ApplyToExtension is set.
        string replaceText = TemplateVariables.ProcessVariables(ReplaceText, workingName);

        if (UseRegex)
        {
            try
            {
                var options = IgnoreCase
                    ? RegexOptions.IgnoreCase
                    : RegexOptions.None;
                // The replacement text goes through Regex.Replace, so group references such as $1
                // in it are expanded.
                result = Regex.Replace(workingName, FindText, replaceText, options);
            }
            catch
            {
                // Any failure, such as an invalid pattern typed by the user, leaves the stem as it
                // was instead of throwing.
                result = workingName;
            }
        }
        else
        {
            // Plain mode uses ordinal, case-sensitive matching; IgnoreCase has no effect here.
            result = workingName.Replace(FindText, replaceText);
        }

        return result + extension;
    }

    private string ApplyRomoveSubstring(string originalName)
    {
        string workingName = originalName;
        string extension = "";

        if (!ApplyToExtension)
        {
            workingName = Path.GetFileNameWithoutExtension(originalName);
            extension = Path.GetExtension(originalName);
        }

        // A start at or past the end of the stem, or a non-positive length, leaves the name
        // unchanged.
        if (workingName.Length <= RemoveFrom || RemoveLength <= 0)
        {
            return originalName;
        }

        int length = RemoveLength;
        // The length is clipped to the end of the stem: for "abcdef" with RemoveFrom 4 and
        // RemoveLength 5, 4 + 5 exceeds 6, so length becomes 2 and the stem becomes "abcd".
        if (RemoveFrom + RemoveLength > workingName.Length)
        {
            length = workingName.Length - RemoveFrom;
        }

        return workingName.Remove(RemoveFrom, length) + extension;
    }

    private string ApplyRemoveCharacters(string originalName)
    {
        string workingName = originalName;
        string extension = "";

        if (!ApplyToExtension)
        {
            workingName = Path.GetFileNameWithoutExtension(originalName);
            extension = Path.GetExtension(originalName);
        }

        // When the two counts together cover the whole stem, nothing is removed: "abc" with 2 from
        // the start and 1 from the end is returned as is.
        if (workingName.Length <= RemoveFromStart + RemoveFromEnd)
        {
            return workingName + extension;
        }

        int start = RemoveFromStart;
        // For "abcdef" with 1 from the start and 2 from the end, length is 6 - 1 - 2 = 3, giving
        // "bcd".
        int length = workingName.Length - RemoveFromStart - RemoveFromEnd;

        return workingName.Substring(start, length) + extension;
    }

    /// <summary>
    /// The result is only the number or letters; originalName is not used, so the old name and its
    /// extension are both replaced.
    /// </summary>
    private string ApplyNumbering(string originalName, int index)
    {
        string result;
        switch (NumberingFormat)
        {
            case NumberingFormat.Numeric:
                // For StartNumber 1, Increment 2 and index 3, the value is 1 + 3 * 2 = 7.
                result = (StartNumber + (index * Increment)).ToString();
                break;
            case NumberingFormat.NumericWithZero:
                // PadLeft only widens: 7 with PadDigits 3 gives "007", while 1234 stays "1234".
                result = (StartNumber + (index * Increment)).ToString().PadLeft(PadDigits, '0');
                break;
            case NumberingFormat.Letter:
                result = IndexToLetters(StartNumber + (index * Increment), false);
                break;
            case NumberingFormat.LetterLowerCase:
                result = IndexToLetters(StartNumber + (index * Increment), true);
                break;
            default:
                result = (StartNumber + (index * Increment)).ToString();
                break;
        }

        return result;
    }

    /// <summary>
    /// Titles are built on the lowercased stem because TextInfo.ToTitleCase leaves words in all
    /// capitals as they are, so "my FILE" becomes "My File"; all three conversions follow the
    /// current culture.
    /// </summary>
    private string ApplyCaseConversion(string originalName)
    {
        string workingName = originalName;
        string extension = "";

        if (!ApplyToExtension)
        {
            workingName = Path.GetFileNameWithoutExtension(originalName);
            extension = Path.GetExtension(originalName);
        }

        string result;
        switch (CaseConversion)
        {
            case CaseConversionType.UpperCase:
                result = workingName.ToUpper() + extension;
                break;

            case CaseConversionType.LowerCase:
                result = workingName.ToLower() + extension;
                break;

            case CaseConversionType.TitleCase:
                result = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(workingName.ToLower()) + extension;
                break;

            default:
                result = originalName;
                break;
        }

        return result;
    }

    private string ApplySubstring(string originalName)
    {
        string workingName = originalName;
        string extension = "";

        if (!ApplyToExtension)
        {
            workingName = Path.GetFileNameWithoutExtension(originalName);
            extension = Path.GetExtension(originalName);
        }

        // A start at or past the end of the stem returns an empty string, without the extension.
        if (SubstringStart >= workingName.Length)
        {
            return string.Empty;
        }

        // A negative start is moved to 0.
        int start = Math.Max(0, SubstringStart);
        // A length of zero or less means "to the end": for "abcdef" from 2, length 0 gives "cdef"
        // and length 10 is cut to min(10, 4) = 4, also "cdef".
        int length = SubstringLength > 0
            ? Math.Min(SubstringLength, workingName.Length - start)
            : workingName.Length - start;

        return workingName.Substring(start, length) + extension;
    }

    private string ApplyInsertCharacters(string originalName)
    {
        string workingName = originalName;
        string extension = "";

        if (!ApplyToExtension)
        {
            workingName = Path.GetFileNameWithoutExtension(originalName);
            extension = Path.GetExtension(originalName);
        }

        // Nothing to insert leaves the name unchanged.
        if (string.IsNullOrEmpty(InsertText))
        {
            return originalName;
        }

        string textToInsert = TemplateVariables.ProcessVariables(InsertText, workingName);

        // The position is clamped to the stem, so "abc.txt" with position 10 inserts at 3, right
        // before the extension.
        int pos = Math.Min(Math.Max(0, InsertPosition), workingName.Length);
        return workingName.Insert(pos, textToInsert) + extension;
    }

    /// <summary>
    /// Converts a number to letters in base 26 with no zero digit: 1 is "A", 26 is "Z", 27 is "AA",
    /// 28 is "AB"; zero and negatives give "A".
    /// </summary>
    private static string IndexToLetters(int index, bool lowercase)
    {
        if (index <= 0)
        {
            return "A";
        }

        var result = string.Empty;

        for (; index > 0; index /= 26)
        {
            // Decrementing first maps digits 1 to 26 onto 'A' to 'Z'; tracing 28 gives 27,
            // remainder 1, 'B', then 27 / 26 = 1, minus 1 gives 0, 'A', so "AB".
            index -= 1;
            var c = (char)('A' + (index % 26));
            if (lowercase)
            {
                c = char.ToLower(c);
            }

            result = c + result;
        }

        return result;
    }

    public void RemoveOperation()
    {
        // The back-reference is cleared after removal, so later move or remove calls on this item
        // do nothing.
        this.BatchRenameViewModel?.RemoveOperation(this);
        this.BatchRenameViewModel = null;
    }

    public void MoveUpOperation()
    {
        // Without an owning view model, moving does nothing.
        this.BatchRenameViewModel?.MoveUpOperation(this);
    }

    public void MoveDownOperation()
    {
        this.BatchRenameViewModel?.MoveDownOperation(this);
    }

    // Enable/Disable buttons on-the-fly when operations are moved
    private bool _canMoveUp;

    /// <summary>
    /// These flags are UI state for enabling the move buttons, left out of JSON; this class only
    /// stores them.
    /// </summary>
    [JsonIgnore]
    public bool CanMoveUp
    {
        get => _canMoveUp;
        set => this.RaiseAndSetIfChanged(ref _canMoveUp, value);
    }

    private bool _canMoveDown;

    [JsonIgnore]
    public bool CanMoveDown
    {
        get => _canMoveDown;
        set => this.RaiseAndSetIfChanged(ref _canMoveDown, value);
    }
}
