/*
 * Tests batch and single-file renaming. Every BatchRenameOperationItem kind is applied to a fixed
 * list of names, and the batch view model chains steps that its window applies on disk with
 * Ctrl+Enter. RenameOneViewModel's validation and apply are checked, and so is the
 * template-variable menu. Disk tests use their own temp folder, and UI tests pump the dispatcher
 * after key presses so the handlers have run before anything is asserted.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using File.Base;
using File.Rename;

namespace Rename.Tests;

public class RenameTests
{
    /// <summary>
    /// The three names cover a lower-case extension, an upper-case extension and no extension.
    /// </summary>
    private static readonly string[] Names = ["Report.txt", "photo.JPG", "noext"];

    private static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "RenameTests" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Each row pairs an operation with the names expected from Names. The regex FindReplace
    /// ignores case (O matches o), while UseRegex false matches literally, finds no capital O and
    /// changes nothing. An invalid pattern leaves the names unchanged. Removing 3 characters from
    /// each end would empty every name, so all names stay as they are. Letter numbering runs Z, AA,
    /// AB from 26. A substring start at or past the end of the name yields an empty result,
    /// extension included.
    /// </summary>
    public static TheoryData<BatchRenameOperationItem, string[]> OperationKinds => new()
    {
        { new() { Operation = BatchRenameOperation.FindReplace, FindText = "O", ReplaceText = "0" }, ["Rep0rt.txt", "ph0t0.JPG", "n0ext"] },
        { new() { Operation = BatchRenameOperation.FindReplace, FindText = "O", ReplaceText = "0", UseRegex = false }, Names },
        { new() { Operation = BatchRenameOperation.FindReplace, FindText = "(" }, Names },
        { new() { Operation = BatchRenameOperation.AddPrefix, PrefixText = "x_" }, ["x_Report.txt", "x_photo.JPG", "x_noext"] },
        { new() { Operation = BatchRenameOperation.AddSuffix, SuffixText = "_{{文件名_不含扩展名}}" }, ["Report.txt_Report", "photo.JPG_photo", "noext_noext"] },
        { new() { Operation = BatchRenameOperation.RemoveCharacters, RemoveFromStart = 1, RemoveFromEnd = 2 }, ["epo.txt", "ho.JPG", "oe"] },
        { new() { Operation = BatchRenameOperation.RemoveCharacters, RemoveFromStart = 3, RemoveFromEnd = 3 }, ["Report.txt", "photo.JPG", "noext"] },
        { new() { Operation = BatchRenameOperation.RomoveSubstring, RemoveFrom = 3, RemoveLength = 9 }, ["Rep.txt", "pho.JPG", "noe"] },
        { new() { Operation = BatchRenameOperation.Numbering, StartNumber = 9, Increment = 2, NumberingFormat = NumberingFormat.NumericWithZero, PadDigits = 2 }, ["09", "11", "13"] },
        { new() { Operation = BatchRenameOperation.Numbering, StartNumber = 26, NumberingFormat = NumberingFormat.Letter }, ["Z", "AA", "AB"] },
        { new() { Operation = BatchRenameOperation.Numbering, StartNumber = 1, NumberingFormat = NumberingFormat.LetterLowerCase }, ["a", "b", "c"] },
        { new() { Operation = BatchRenameOperation.CaseConversion, CaseConversion = CaseConversionType.TitleCase }, ["Report.txt", "Photo.JPG", "Noext"] },
        { new() { Operation = BatchRenameOperation.CaseConversion, CaseConversion = CaseConversionType.UpperCase, ApplyToExtension = true }, ["REPORT.TXT", "PHOTO.JPG", "NOEXT"] },
        { new() { Operation = BatchRenameOperation.Substring, SubstringStart = 1, SubstringLength = 3 }, ["epo.txt", "hot.JPG", "oex"] },
        { new() { Operation = BatchRenameOperation.Substring, SubstringStart = 5 }, ["t.txt", "", ""] },
        { new() { Operation = BatchRenameOperation.InsertCharacters, InsertPosition = 2, InsertText = "__" }, ["Re__port.txt", "ph__oto.JPG", "no__ext"] },
        { new() { Operation = BatchRenameOperation.InsertCharacters, InsertPosition = 2, InsertText = "__", IsEnabled = false }, Names },
    };

    [Theory]
    [MemberData(nameof(OperationKinds))]
    public void EachOperationKindRenamesTheList(BatchRenameOperationItem operation, string[] expected)
    {
        // ApplyOperation receives each name's index, which Numbering turns into StartNumber +
        // index × Increment: 9, 11, 13.
        Assert.Equal(expected, Names.Select((name, index) => operation.ApplyOperation(name, index)));
    }

    [AvaloniaFact]
    public void CtrlEnterInTheBatchWindowRenamesOnDiskAndSkipsFailures()
    {
        var dir = NewFolder();
        foreach (var name in new[] { "a.txt", "b.txt", "A.txt" })
        {
            // Writing a.txt and A.txt as two separate files needs a case-sensitive file system.
            System.IO.File.WriteAllText(Path.Combine(dir, name), name);
        }
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        // The folder sub is renamed alongside the files.
        var model = new BatchRenameViewModel([Path.Combine(dir, "a.txt"), Path.Combine(dir, "b.txt"), Path.Combine(dir, "sub")]);
        // The first step exists from construction. Its default case conversion gives upper case
        // here, and ApplyToExtension makes it cover the extension before the suffix step adds _x.
        model.Operations[0].Operation = BatchRenameOperation.CaseConversion;
        model.AddOperation();
        model.Operations[1].Operation = BatchRenameOperation.AddSuffix;
        model.Operations[1].SuffixText = "_x";
        model.ApplyToExtension = true;
        Assert.Equal(["A.TXT_x", "B.TXT_x", "SUB_x"], model.Items.Select(item => item.NewFileName));
        // Steps run in list order: the suffix goes first once moved up, and is upper-cased too.
        model.Operations[1].MoveUpOperation();
        Assert.Equal(["A.TXT_X", "B.TXT_X", "SUB_X"], model.Items.Select(item => item.NewFileName));
        // Removing step 0, now the suffix, leaves only the case step.
        model.Operations[0].RemoveOperation();
        Assert.Equal(["A.TXT", "B.TXT", "SUB"], model.Items.Select(item => item.NewFileName));
        model.ApplyToExtension = false;
        // With ApplyToExtension off the extension keeps its case. The folder has no extension.
        Assert.Equal(["A.txt", "B.txt", "SUB"], model.Items.Select(item => item.NewFileName));

        var window = new BatchRenameWindow(model);
        window.Show();
        // Ctrl+Enter in the window applies the renames to the files on disk.
        window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.Control);
        Dispatcher.UIThread.RunJobs();

        // "A.txt" is taken, so a.txt stays; the others are renamed.
        Assert.Equal(["A.txt", "B.txt", "SUB", "a.txt"],
            Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        // a.txt still holds its own text, so the blocked rename left it alone and did not
        // overwrite A.txt.
        Assert.Equal("a.txt", System.IO.File.ReadAllText(Path.Combine(dir, "a.txt")));

        // The view stays open, and the next apply starts from the names just given.
        model.ApplyToExtension = true;
        // This time a.txt becomes A.TXT, a free name, and B.txt becomes B.TXT. The A.txt written
        // at the start stays where it is.
        window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.Control);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(["A.TXT", "A.txt", "B.TXT", "SUB"],
            Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).Order(StringComparer.Ordinal));
        window.Close();
    }

    [Fact]
    public void RenameOneRefusesEmptyAndInvalidNames()
    {
        var model = new RenameOneViewModel { FullPath = Path.Combine(NewFolder(), "old.txt") };
        // A new model whose name is unchanged cannot apply.
        Assert.False(model.IsApplyEnable);

        model.NewFileName = "";
        Assert.True(model.HasErrors);
        Assert.False(model.IsApplyEnable);
        Assert.Equal(["File name cannot be empty"], model.GetErrors(nameof(model.NewFileName)).Cast<string>());

        // Both invalid characters are reported in one message, with \0 listed first even though /
        // comes first in the input.
        model.NewFileName = "a/b\0c";
        Assert.False(model.IsApplyEnable);
        Assert.Equal(["File name invalid characters: \0 /"], model.GetErrors(nameof(model.NewFileName)).Cast<string>());

        // A change of case alone from old.txt still counts as a change, so apply is enabled.
        model.NewFileName = "Old.txt";
        Assert.False(model.HasErrors);
        Assert.True(model.IsApplyEnable);
        // ResetChanges puts back the file's current name.
        model.ResetChanges();
        Assert.Equal("old.txt", model.NewFileName);
    }

    [Fact]
    public void RenameOneRenamesAFileAndAFolder()
    {
        var dir = NewFolder();
        var file = Path.Combine(dir, "my report.txt");
        System.IO.File.WriteAllText(file, "x");
        Directory.CreateDirectory(Path.Combine(dir, "folder"));

        var model = new RenameOneViewModel { FullPath = file };
        // TitleCase capitalises each word of the name and leaves the extension alone. UpperCase
        // with ApplyToExtension then covers the extension as well.
        model.TitleCase();
        Assert.Equal("My Report.txt", model.NewFileName);
        model.ApplyToExtension = true;
        model.UpperCase();
        model.ApplyChanges();
        Assert.True(System.IO.File.Exists(Path.Combine(dir, "MY REPORT.TXT")));

        // A folder path is renamed through the same model.
        model = new RenameOneViewModel { FullPath = Path.Combine(dir, "folder") };
        model.NewFileName = "renamed";
        model.ApplyChanges();
        Assert.Equal(["MY REPORT.TXT", "renamed"], Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).Order());
        Assert.True(Directory.Exists(Path.Combine(dir, "renamed")));
    }

    [AvaloniaFact]
    public void EnterInRenameOneWindowRenamesTheTypedName()
    {
        var dir = NewFolder();
        var file = Path.Combine(dir, "old.txt");
        System.IO.File.WriteAllText(file, "x");
        var window = new RenameOneWindow { FullPath = file };
        window.Show();
        Dispatcher.UIThread.RunJobs();

        // The name without its extension is selected, so typing replaces it.
        window.KeyTextInput("new");
        // Enter applies the rename and hides the window.
        window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();

        Assert.True(System.IO.File.Exists(Path.Combine(dir, "new.txt")));
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public void VariableMenuInsertsATemplateAtTheCaret()
    {
        var control = new TextBoxVariable { Text = "x_" };
        var window = new Window { Content = control };
        window.Show();
        var textBox = control.FindControl<TextBox>("textBox");
        // Caret 2 is the end of "x_", where the chosen template goes.
        textBox.CaretIndex = 2;
        var flyout = (MenuFlyout)control.GetLogicalDescendants().OfType<Button>().Single().Flyout;
        flyout.ShowAt(control);
        Dispatcher.UIThread.RunJobs();

        ((MenuItem)flyout.Items[0]).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

        // The first menu item inserts the name-without-extension template at the caret.
        Assert.Equal("x_{{文件名_不含扩展名}}", control.Text);
        // ProcessVariables replaces that template with the name minus its extension, giving
        // x_Report.
        Assert.Equal("x_Report", TemplateVariables.ProcessVariables(control.Text, "Report.txt"));
        window.Close();
    }
}
