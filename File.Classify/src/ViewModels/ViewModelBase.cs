/*
 * Gives view models property-change notification: SetProperty assigns a field and raises
 * PropertyChanged only when Equals reports a difference. Because INotifyPropertyChanged is listed
 * again, listeners bound through the interface get this new event, not the inherited one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ReactiveUI;

namespace File.Classify.ViewModels;

public class ViewModelBase : ReactiveObject, INotifyPropertyChanged
{
    public new event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
