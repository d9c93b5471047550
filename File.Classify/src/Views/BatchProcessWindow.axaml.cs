/*
 * Avalonia window that wraps a BatchProcessViewModel built from the given classification rules,
 * with an empty rule list when none are passed, and disposes that view model when the window
 * closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using File.Classify.ViewModels;
using System.Collections.Generic;
using File.Classify.Models;

namespace File.Classify.Views;

public partial class BatchProcessWindow : Window
{
    public BatchProcessWindow()
        : this(new List<ClassificationRule>())
    {
    }

    public BatchProcessWindow(IEnumerable<ClassificationRule> rules)
    {
        InitializeComponent();
        DataContext = new BatchProcessViewModel(rules);
    }
    
    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
    
    protected override void OnClosed(System.EventArgs e)
    {
        // Type check skips disposal when the DataContext is null or has been replaced with a
        // different object.
        if (DataContext is BatchProcessViewModel viewModel)
        {
            viewModel.Dispose();
        }
        base.OnClosed(e);
    }
}
