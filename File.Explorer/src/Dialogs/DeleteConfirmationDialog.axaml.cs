/*
 * Shows a modal confirmation window for a delete and reports whether the user confirmed and
 * whether permanent deletion was chosen. The static ShowDialog builds the window, waits for the
 * bool it closes with, then reads DeletePermanently from the same instance.
 */
namespace File.Explorer.Dialogs;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;
using System.Reactive;
using System.Threading.Tasks;

public partial class DeleteConfirmationDialog : Window
{
    public bool DeletePermanently { get; private set; }

    public string Message { get; set; } = "";

    public DeleteConfirmationDialog()
    {
        this.InitializeComponent();

        // Message is still empty at this point, so the message constructor sets this text again
        // after chaining here.
        MessageTextBlock.Text = this.Message;
    }

    public DeleteConfirmationDialog(string message, string title, bool deletePermanentlyByDefault = false) : this()
    {
        Message = message;
        MessageTextBlock.Text = Message;
        Title = title;
        DeletePermanentlyRadioButton.IsChecked = deletePermanentlyByDefault;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        Close(false);
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        // IsChecked is nullable, so an unset radio button counts as false.
        DeletePermanently = DeletePermanentlyRadioButton.IsChecked == true;
        Close(true);
    }

    public static async Task<(bool OK, bool DeletePermanently)> ShowDialog(Window owner, string message, string title, bool deletePermanentlyByDefault = false)
    {
        var dialog = new DeleteConfirmationDialog(message, title, deletePermanentlyByDefault);
        var result = await dialog.ShowDialog<bool>(owner);
        // After Cancel this gives (false, false), because DeletePermanently is only assigned when
        // Delete is clicked.
        return (result, dialog.DeletePermanently);
    }
}
