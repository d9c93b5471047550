/*
 * Shows an editor dialog for one classification rule, bound to a view model built from that rule.
 * Save raises RuleSaved and closes the window with the rule as its result, cancel closes it with
 * no result, and closing detaches both handlers.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using File.Classify.Models;
using File.Classify.ViewModels;

namespace File.Classify.Views
{
    public partial class RuleEditorWindow : Window
    {
        public event EventHandler<ClassificationRule>? RuleSaved;

        public RuleEditorWindow() : this(new ClassificationRule())
        {
        }

        public RuleEditorWindow(ClassificationRule rule)
        {
            InitializeComponent();
            
            var viewModel = new RuleEditorViewModel(rule);
            DataContext = viewModel;
            
            viewModel.SaveCompleted += OnSaveCompleted;
            viewModel.Cancelled += OnCancelled;
        }

        private void OnSaveCompleted(object? sender, ClassificationRule rule)
        {
            RuleSaved?.Invoke(this, rule);
            // Passing the rule to Close makes it the result that a ShowDialog caller awaits.
            Close(rule);
        }

        private void OnCancelled(object? sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribing here stops the view model's events from keeping the closed window
            // referenced.
            if (DataContext is RuleEditorViewModel viewModel)
            {
                viewModel.SaveCompleted -= OnSaveCompleted;
                viewModel.Cancelled -= OnCancelled;
            }
            base.OnClosed(e);
        }
    }
}
