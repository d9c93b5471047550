/*
 * View model for renaming one file or directory in place. Setting FullPath seeds NewFileName with
 * the current name. A validation rule checks each edit, and IsApplyEnable is true only when the
 * name is valid and differs from the current one. The case and insert helpers rewrite NewFileName,
 * and ApplyChanges moves the path within its own folder.
 */
using File.Base;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using System.Collections.Generic;
using System.Reactive.Linq;
using File.Rename.Properties;
using Ursa.Controls;

namespace File.Rename;

public class RenameOneViewModel : ReactiveValidationObject
{
    /// <summary>
    /// A value of -1 means no caret position, so InsertDate and InsertTime append to the name
    /// instead of inserting.
    /// </summary>
    public int CaretIndex { get; set; } = -1;
    
    private string _fullPath;

    public string FullPath
    {
        get => _fullPath;
        set
        {
            this.RaiseAndSetIfChanged(ref _fullPath, value);
            // Assigning a path discards any pending edit, because NewFileName is reset to the
            // path's current name.
            NewFileName = Path.GetFileName(value);
        }
    }


    private string? _newFileName;

    public string? NewFileName
    {
        get => _newFileName;
        set
        {
            this.RaiseAndSetIfChanged(ref _newFileName, value);
            // IsApplyEnable is computed, so its change must be raised here by hand or bound
            // controls would not update.
            this.RaisePropertyChanged(nameof(IsApplyEnable));
        }
    }

    private bool _applyToExtension;

    public bool ApplyToExtension
    {
        get => _applyToExtension;
        set => this.RaiseAndSetIfChanged(ref _applyToExtension, value);
    }

    /// <summary>
    /// For example, with FullPath "/a/b.txt" and NewFileName "b.txt" this is false even when the
    /// name is valid.
    /// </summary>
    public bool IsApplyEnable => !HasErrors && NewFileName != Path.GetFileName(FullPath);

    public void ApplyChanges()
    {
        try
        {
            if (string.IsNullOrEmpty(FullPath) || string.IsNullOrEmpty(NewFileName))
            {
                return;
            }

            var oldPath = FullPath;
            // When the path has no directory part, the empty string makes the new path just the
            // bare name.
            var newPath = Path.Combine(Path.GetDirectoryName(oldPath) ?? string.Empty, NewFileName);
            if (oldPath == newPath)
            {
                return;
            }

            // Directories are checked first. If neither a directory nor a file exists, nothing is
            // moved and no error is shown.
            if (Directory.Exists(oldPath))
            {
                Directory.Move(oldPath, newPath);
            }
            else if (System.IO.File.Exists(oldPath))
            {
                System.IO.File.Move(oldPath, newPath);
            }
        }
        catch (Exception e)
        {
            // The message box is started without waiting for it, and the exception is logged as
            // well.
            _ = MessageBox.ShowAsync(e.Message, Properties.Resource.Error, MessageBoxIcon.Error);
            Utils.Logger.Error(e);
        }
    }

    public void ResetChanges()
    {
        NewFileName = Path.GetFileName(FullPath);
    }

    public RenameOneViewModel()
    {
        this.ValidationRule(
            vm => vm.NewFileName,
            this.WhenAnyValue(vm => vm.NewFileName).Select(name =>
            {
                if (string.IsNullOrEmpty(name))
                {
                    return new ReactiveUI.Validation.States.ValidationState(false, Resource.FileNameNotEmpty);
                }

                // Every invalid character found is collected, so the message lists all of them,
                // separated by spaces.
                var chars = Path.GetInvalidFileNameChars();
                var charList = new List<char>();
                foreach (var c in chars)
                {
                    if (name.Contains(c))
                    {
                        charList.Add(c);
                    }
                }

                if (charList.Count > 0)
                {
                    return new ReactiveUI.Validation.States.ValidationState(false,
                        string.Format(Resource.FileNameInvalidChar, string.Join(" ", charList)));
                }

                return ReactiveUI.Validation.States.ValidationState.Valid;
            }));
    }

    public void UpperCase()
    {
        // With ApplyToExtension the whole edited name is converted. Otherwise the name is rebuilt
        // from FullPath, which drops edits and keeps the extension. For example, "report.Txt"
        // becomes "REPORT.Txt".
        if (ApplyToExtension)
        {
            NewFileName = NewFileName?.ToUpper();
        }
        else
        {
            NewFileName = Path.GetFileNameWithoutExtension(FullPath)?.ToUpper() + Path.GetExtension(FullPath);
        }
    }

    public void LowerCase()
    {
        if (ApplyToExtension)
        {
            NewFileName = NewFileName?.ToLower();
        }
        else
        {
            NewFileName = Path.GetFileNameWithoutExtension(FullPath)?.ToLower() + Path.GetExtension(FullPath);
        }
    }

    public void TitleCase()
    {
        if (ApplyToExtension)
        {
            // Lowercasing first lets ToTitleCase change words that are all capitals, which it
            // would otherwise leave as they are.
            NewFileName = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(NewFileName?.ToLower() ?? "");
        }
        else
        {
            var name = Path.GetFileNameWithoutExtension(FullPath)?.ToLower()??"";
            NewFileName = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(name) + Path.GetExtension(FullPath);
        }
    }

    public void InsertDate()
    {
        var format = Model.Setting.Instance.DateFormat;
        // Invalid characters are replaced in the format string before formatting. For example,
        // "yyyy/MM/dd" becomes "yyyy_MM_dd".
        foreach (var c in Path.GetInvalidFileNameChars())
        {
            format = format.Replace(c, '_');
        }
        if (CaretIndex < 0)
        {
            NewFileName = NewFileName + DateTime.Now.ToString(format);
        }
        else
        {
            NewFileName = NewFileName?.Insert(CaretIndex, DateTime.Now.ToString(format));
        }
    }

    public void InsertTime()
    {
        // This follows InsertDate, but uses the time format setting.
        var format = Model.Setting.Instance.TimeFormat;
        foreach (var c in Path.GetInvalidFileNameChars())
        {
            format = format.Replace(c, '_');
        }
        if (CaretIndex < 0)
        {
            NewFileName = NewFileName + DateTime.Now.ToString(format);
        }
        else
        {
            NewFileName = NewFileName?.Insert(CaretIndex, DateTime.Now.ToString(format));
        }
    }
}
