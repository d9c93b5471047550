// Stand-in for ReactiveUI.Validation's ReactiveValidationObject (the package is not served here): a
// ReactiveObject that keeps the latest state of each validation rule and reports the failing ones
// through INotifyDataErrorInfo, so bound views show them.
using System.Collections;
using System.ComponentModel;
using ReactiveUI.Validation.States;

namespace ReactiveUI.Validation.Helpers;

public abstract class ReactiveValidationObject : ReactiveObject, INotifyDataErrorInfo
{
    private readonly List<(string PropertyName, ValidationState State)> _rules = [];

    public bool HasErrors => _rules.Any(rule => !rule.State.IsValid);

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    /// <summary>The messages of the failing rules of a property, or of all properties when none is named.</summary>
    public IEnumerable GetErrors(string propertyName) =>
        _rules.Where(rule => !rule.State.IsValid &&
                             (string.IsNullOrEmpty(propertyName) || rule.PropertyName == propertyName))
            .Select(rule => rule.State.Text)
            .ToList();

    /// <summary>Adds a rule for a property and returns its index for <see cref="SetRuleState"/>.</summary>
    internal int AddRule(string propertyName)
    {
        _rules.Add((propertyName, ValidationState.Valid));
        return _rules.Count - 1;
    }

    internal void SetRuleState(int rule, ValidationState state)
    {
        var hadErrors = HasErrors;
        var propertyName = _rules[rule].PropertyName;
        _rules[rule] = (propertyName, state);
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        if (hadErrors != HasErrors)
            this.RaisePropertyChanged(nameof(HasErrors));
    }
}
