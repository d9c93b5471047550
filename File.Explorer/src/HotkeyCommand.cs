/*
 * Adapts an action and an optional predicate to ICommand: Execute runs the action, and CanExecute
 * returns true when no predicate was given.
 */
namespace File.Explorer;

public class HotkeyCommand : System.Windows.Input.ICommand
{
    private readonly Action<object?> _execute;
    private readonly Func<object?, bool>? _canExecute;

    public HotkeyCommand(Action<object?> execute, Func<object?, bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public void Execute(object? parameter) => _execute?.Invoke(parameter);
    public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;

    /// <summary>
    /// This event is raised only when RaiseCanExecuteChanged is called.
    /// </summary>
    public event EventHandler? CanExecuteChanged;
    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
