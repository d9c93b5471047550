using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using File.Classify.Models;
using File.Classify.ViewModels;
using File.Classify.Views;

namespace Classify.Tests;

public class ViewTests
{
    [AvaloniaFact]
    public void RuleEditorVariableButtonAndSave()
    {
        var rule = new ClassificationRule { Name = "r", TargetPath = "/x" };
        var window = new RuleEditorWindow(rule);
        ClassificationRule saved = null;
        window.RuleSaved += (_, r) => saved = r;
        window.Show();
        var button = window.GetLogicalDescendants().OfType<Button>().First(b => b.Content as string == "{Year}");
        Assert.True(button.IsEffectivelyEnabled);
        button.Command.Execute(button.CommandParameter);
        var vm = (RuleEditorViewModel)window.DataContext;
        Assert.Equal("/x{Year}", vm.TargetPath);
        vm.AddConditionCommand();
        vm.Conditions[0].Value = "pdf";
        window.UpdateLayout();
        var combos = window.GetLogicalDescendants().OfType<ComboBox>().ToList();
        Assert.Equal(3, combos.Count);
        combos[1].SelectedIndex = 1;
        Assert.Equal(ConditionType.FileExtension, vm.Conditions[0].Type);
        vm.SaveCommand();
        Assert.Same(rule, saved);
        Assert.Equal("/x{Year}", rule.TargetPath);
        Assert.Equal("pdf", Assert.Single(rule.Conditions).Value);
    }
}
