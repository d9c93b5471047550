// Stand-in for ReactiveUI.Validation's ValidationState (the package is not served here): whether a
// value is valid, and the message to show when it is not.
namespace ReactiveUI.Validation.States;

public class ValidationState
{
    public static readonly ValidationState Valid = new(true, string.Empty);

    public ValidationState(bool isValid, string text)
    {
        IsValid = isValid;
        Text = text;
    }

    public bool IsValid { get; }

    public string Text { get; }
}
