using Avalonia.Controls;
using Avalonia.Interactivity;
using CheckLib;
using ReactiveUI;

namespace TextControl;

/// <summary>
/// What the prompt shows: one finding of the check, its wrong text and the first suggestion.
/// </summary>
public class WindowActionModel : ReactiveObject
{
    private CheckResult _checkResult;

    public CheckResult CheckResult
    {
        get => _checkResult;
        set
        {
            this.RaiseAndSetIfChanged(ref _checkResult, value);
            this.RaisePropertyChanged(nameof(Message));
            this.RaisePropertyChanged(nameof(Wrong));
            this.RaisePropertyChanged(nameof(Suggestion));
        }
    }

    public string Message => CheckResult?.Message;

    public string Wrong => CheckResult?.Wrong;

    public string Suggestion => CheckResult?.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word ?? "";
}

/// <summary>
/// The prompt under a flagged word: accept applies the suggestion, reject drops the finding.
/// Either button hides the prompt after raising its event.
/// </summary>
public partial class WindowAction : Window
{
    public WindowActionModel Model { get; } = new();

    public event EventHandler EventAccept;

    public event EventHandler EventReject;

    public WindowAction()
    {
        DataContext = Model;
        InitializeComponent();
    }

    private void Accept_Click(object sender, RoutedEventArgs e)
    {
        EventAccept?.Invoke(this, EventArgs.Empty);
        Hide();
    }

    private void Reject_Click(object sender, RoutedEventArgs e)
    {
        EventReject?.Invoke(this, EventArgs.Empty);
        Hide();
    }
}
