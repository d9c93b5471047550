/*
 * Shows a settings dialog bound to a SettingsModel, adds data templates from providers in
 * SettingsExtensionRegistry to its content control, then loads the stored settings. OK saves and
 * closes, and shows an error box if that fails. Cancel closes without saving. Reset asks Yes/No
 * before restoring the defaults.
 */
using System;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Ursa.Controls;

namespace Libs.UI;

public partial class SettingsWindow : Window
{
    public SettingsModel Model { get; set; }

    public SettingsWindow()
    {
        Model = new SettingsModel();
        DataContext = Model;

        InitializeComponent();
        // Runs after InitializeComponent, which creates SettingsContentControl; the
        // null-conditional skips adding if that control is absent.
        LoadDynamicDataTemplates();
        Model.LoadSettings();
    }

    private void LoadDynamicDataTemplates()
    {
        try
        {
            var providers = SettingsExtensionRegistry.GetDataTemplateProviders();
            foreach (var provider in providers)
            {
                try
                {
                    var template = provider.CreateDataTemplate();
                    // A provider that returns no template adds nothing.
                    if (template != null)
                    {
                        SettingsContentControl?.DataTemplates.Add(template);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private async void OnResetToDefault(object sender, RoutedEventArgs e)
    {
        var result = await MessageBox.ShowAsync(
            Properties.Resource.Settings_ResetConfirmMessage,
            Properties.Resource.Settings_ResetTitle,
            MessageBoxIcon.Warning,
            MessageBoxButton.YesNo);

        // Any answer other than Yes leaves the settings unchanged.
        if (result == MessageBoxResult.Yes)
        {
            Model.ResetToDefault();
        }
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnOK(object sender, RoutedEventArgs e)
    {
        try
        {
            // If saving throws, applying and closing are skipped, so the window stays open behind
            // the error box.
            Model.SaveSettings();
            ApplySettings();
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.ShowAsync(Properties.Resource.Settings_SaveError + ex.Message, Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
        }
    }

    private void ApplySettings()
    {
    }

    public void SetOwner(Window owner)
    {
    }
}
