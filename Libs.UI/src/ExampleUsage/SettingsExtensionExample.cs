using System;
using Avalonia.Controls;
using Libs.UI;
using Libs.UI.Settings.Examples;

namespace ExampleUsage;

/// <summary>
/// Example demonstrating how to use the SettingsExtension system.
/// </summary>
public static class SettingsExtensionExample
{
    /// <summary>
    /// Registers example settings extensions. Call this during application initialization.
    /// </summary>
    public static void RegisterExtensions()
    {
        // Register network settings extension
        NetworkSettingsExtension.Register();
        
        // Register hotkey settings extension
        HotkeySettingsExtension.Register();
    }
    
    /// <summary>
    /// Example of opening settings window with extensions.
    /// </summary>
    public static async void ShowExtendedSettingsWindow(Window parentWindow)
    {
        // Register extensions before showing
        RegisterExtensions();
        
        // Create and show the settings window
        var settingsWindow = new SettingsWindow();
        
        // async void: the method returns to its caller at this await, and an exception thrown by
        // ShowDialog is not passed back to the caller.
        await settingsWindow.ShowDialog(parentWindow);
    }
    
    /// <summary>
    /// Example of clearing all extensions (useful for testing or cleanup).
    /// </summary>
    public static void ClearExtensions()
    {
        // Empties SettingsExtensionRegistry; the next call to RegisterExtensions adds both
        // extensions again.
        SettingsExtensionRegistry.Clear();
    }
    
    /// <summary>
    /// Example showing how to dynamically add extensions at runtime.
    /// </summary>
    public static void DynamicallyAddSettingsItem(SettingsModel settingsModel)
    {
        // This can be done anytime, not just during initialization
        var networkSettings = new NetworkSettings();
        // The item goes only into this model instance; SettingsExtensionRegistry is not touched.
        settingsModel.AddSettingsItem(networkSettings);
    }
}
