// Stand-in for ReactiveUI.Validation's ValidationRule extension (the package is not served here):
// ties a property to an observable of validation states; each new state is the rule's result.
using System.Linq.Expressions;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.States;

namespace ReactiveUI.Validation.Extensions;

public static class ValidationRuleExtensions
{
    public static IDisposable ValidationRule<TViewModel, TViewModelProp>(
        this TViewModel viewModel,
        Expression<Func<TViewModel, TViewModelProp>> viewModelProperty,
        IObservable<ValidationState> validationObservable)
        where TViewModel : ReactiveValidationObject
    {
        var rule = viewModel.AddRule(((MemberExpression)viewModelProperty.Body).Member.Name);
        return validationObservable.Subscribe(state => viewModel.SetRuleState(rule, state));
    }
}
