/*
 * Contributes a hotkey page to the settings screen. Register adds a factory that builds a new
 * HotkeySettings on each call, plus a template provider keyed to that type. The provider's
 * template builds a HotkeySettingsView and hands it the item's view model. Resetting goes through
 * the shared HotkeyManager and reports the outcome on the view model's StatusMessage.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Libs.UI.Hotkey;

namespace Libs.UI;

public class HotkeySettings : SettingsItem, IResettableSettings
{
    public override string DisplayName => Libs.UI.Properties.Resource.HotkeySettings_DisplayName;
    public override string Icon        => "KeyboardLight";
    public override string Description => Libs.UI.Properties.Resource.HotkeySettings_Description;

    /// <summary>
    /// Created once in the constructor and never replaced, so the view bound by the template and
    /// the reset status message work on the same instance.
    /// </summary>
    public HotkeySettingsViewModel ViewModel
    {
        get;
    }

    public HotkeySettings()
    {
        ViewModel = new HotkeySettingsViewModel();
    }

    /// <summary>
    /// Exceptions are caught here, so the resource prefix followed by ex.Message reaches the view
    /// instead of propagating to the caller.
    /// </summary>
    public void ResetToDefault()
    {
        try
        {
            // 重置所有热键为默认值
            HotkeyManager.Instance.ResetAllToDefault();
            ViewModel.StatusMessage = Libs.UI.Properties.Resource.HotkeySettings_ResetSuccess;
        } catch (Exception ex)
        {
            ViewModel.StatusMessage = Libs.UI.Properties.Resource.HotkeySettings_ResetError + ex.Message;
        }
    }
}

public class HotkeySettingsDataTemplateProvider : ISettingsDataTemplateProvider
{
    public Type DataType => typeof(HotkeySettings);

    public IDataTemplate CreateDataTemplate()
    {
        return new FuncDataTemplate<HotkeySettings>(
                                                    (value, namescope) =>
                                                    {
                                                        var view = new HotkeySettingsView();
                                                        // With a null item or view model, the view is still
                                                        // returned, just without a DataContext or Model.
                                                        if (value?.ViewModel != null)
                                                        {
                                                            view.DataContext = value.ViewModel;
                                                            view.Model       = value.ViewModel;
                                                        }
                                                        return view;
                                                    }
                                                   );
    }
}

public static class HotkeySettingsExtension
{
    public static void Register()
    {
        // 注册设置项
        SettingsExtensionRegistry.RegisterSettingsItem(() => new HotkeySettings());

        // 注册数据模板提供程序
        SettingsExtensionRegistry.RegisterDataTemplateProvider(new HotkeySettingsDataTemplateProvider());
    }
}
