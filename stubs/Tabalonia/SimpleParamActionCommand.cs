// Stand-in for Tabalonia's SimpleParamActionCommand (the package is not served here): a command that
// runs the given action with the command parameter; it can always run.
using System.Windows.Input;

namespace Tabalonia;

public class SimpleParamActionCommand : ICommand
{
    private readonly Action<object> _action;

    public SimpleParamActionCommand(Action<object> action)
    {
        _action = action;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter) => _action?.Invoke(parameter);
}
