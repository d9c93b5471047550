using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using File.Rename.Properties;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.States;

namespace File.Rename;

/// <summary>
/// Represents an item in the batch rename queue with its original and new names
/// </summary>
public class BatchRenameItem : ReactiveValidationObject
{
    private string _fullPath;
    private string _oldFileName;
    private string _newFileName;
    private int _index;

    /// <summary>
    /// Full path of the file
    /// </summary>
    public string FullPath
    {
        get => _fullPath;
        set => this.RaiseAndSetIfChanged(ref _fullPath, value);
    }

    /// <summary>
    /// Original file name before renaming
    /// </summary>
    public string OldFileName
    {
        get => _oldFileName;
        set => this.RaiseAndSetIfChanged(ref _oldFileName, value);
    }

    /// <summary>
    /// New file name after rename operations
    /// </summary>
    public string NewFileName
    {
        get => _newFileName;
        set => this.RaiseAndSetIfChanged(ref _newFileName, value);
    }

    /// <summary>
    /// Index in the batch list (for numbering operations)
    /// </summary>
    public int Index
    {
        get => _index;
        set => this.RaiseAndSetIfChanged(ref _index, value);
    }

    /// <summary>
    /// Constructor to create an item from a file path
    /// </summary>
    /// <param name="fullPath">Full path of the file</param>
    /// <param name="index">Position in the batch list</param>
    public BatchRenameItem(string fullPath, int index = 0)
    {
        _fullPath = fullPath;
        _oldFileName = Path.GetFileName(fullPath);
        _newFileName = Path.GetFileName(fullPath);
        // Index is stored one-based, so a constructor index of 0 becomes Index 1.
        _index = index + 1;

        // The rule re-runs on every NewFileName change, so the name's validity always reflects its
        // current value.
        this.ValidationRule(vm => vm.NewFileName,
            this.WhenAnyValue(vm => vm.NewFileName)
                .Select(name =>
                {
                    // The empty check comes first so the character scan below never runs on null.
                    if (string.IsNullOrEmpty(name))
                    {
                        return new ValidationState(false, Resource.FileNameNotEmpty);
                    }

                    // The invalid set comes from the running platform, so the same name can pass
                    // on one OS and fail on another.
                    char[] invalidChars = Path.GetInvalidFileNameChars();
                    List<char> invalidFound = [];

                    // Every offending character is collected so the message can list them all.
                    // Each is listed once, in invalidChars order rather than name order.
                    foreach (var c in invalidChars)
                    {
                        if (name.Contains(c))
                        {
                            invalidFound.Add(c);
                        }
                    }

                    if (invalidFound.Count > 0)
                    {
                        string chars = string.Join(" ", invalidFound);
                        return new ValidationState(false, String.Format(Resource.FileNameInvalidChar, chars));
                    }

                    return ValidationState.Valid;
                }));
    }
}
