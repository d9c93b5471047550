namespace Libs.UI.Properties;

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

/// <summary>
///   一个强类型的资源类，用于查找本地化的字符串等。
/// </summary>
// 此类是由 StronglyTypedResourceBuilder
// 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
// 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
// (以 /str 作为命令选项)，或重新生成 VS 项目。
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[DebuggerNonUserCode]
public class Resource
{
    private static ResourceManager? resourceMan;
    private static CultureInfo? resourceCulture;

    internal Resource()
    {
    }

    /// <summary>
    ///   返回此类使用的缓存的 ResourceManager 实例。
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static ResourceManager ResourceManager
    {
        get
        {
            var temp = resourceMan;
            if (temp == null)
            {
                temp = new ResourceManager("Libs.UI.Properties.Resource", typeof(Resource).Assembly);
                resourceMan = temp;
            }

            return temp;
        }
    }

    /// <summary>
    ///   使用此强类型资源类，为所有资源查找
    ///   重写当前线程的 CurrentUICulture 属性。
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static CultureInfo? Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }

    /// <summary>
    ///   查找类似 添加热键 &apos;{0}&apos; 失败: {1} 的本地化字符串。
    /// </summary>
    public static string AddHotkeyFailed => ResourceManager.GetString("AddHotkeyFailed", resourceCulture)!;


    /// <summary>
    ///   查找类似 取消 的本地化字符串。
    /// </summary>
    public static string Cancel => ResourceManager.GetString("Cancel", resourceCulture)!;


    /// <summary>
    ///   查找类似 取消登录 的本地化字符串。
    /// </summary>
    public static string CancelLogin => ResourceManager.GetString("CancelLogin", resourceCulture)!;


    /// <summary>
    ///   查找类似 关闭 的本地化字符串。
    /// </summary>
    public static string Close => ResourceManager.GetString("Close", resourceCulture)!;


    /// <summary>
    ///   查找类似 关闭窗口 的本地化字符串。
    /// </summary>
    public static string CloseButtonTitle => ResourceManager.GetString("CloseButtonTitle", resourceCulture)!;


    /// <summary>
    ///   查找类似 配置保存成功 的本地化字符串。
    /// </summary>
    public static string ConfigSaved => ResourceManager.GetString("ConfigSaved", resourceCulture)!;


    /// <summary>
    ///   查找类似 描述 的本地化字符串。
    /// </summary>
    public static string Description => ResourceManager.GetString("Description", resourceCulture)!;


    /// <summary>
    ///   查找类似 启用 的本地化字符串。
    /// </summary>
    public static string Enable => ResourceManager.GetString("Enable", resourceCulture)!;


    /// <summary>
    ///   查找类似 是否启用此热键 的本地化字符串。
    /// </summary>
    public static string EnableThisHotkey => ResourceManager.GetString("EnableThisHotkey", resourceCulture)!;


    /// <summary>
    ///   查找类似 错误 的本地化字符串。
    /// </summary>
    public static string Error => ResourceManager.GetString("Error", resourceCulture)!;


    /// <summary>
    ///   查找类似 导出配置 的本地化字符串。
    /// </summary>
    public static string ExportConfig => ResourceManager.GetString("ExportConfig", resourceCulture)!;


    /// <summary>
    ///   查找类似 全屏 的本地化字符串。
    /// </summary>
    public static string FullScreenButtonTitle => ResourceManager.GetString("FullScreenButtonTitle", resourceCulture)!;


    /// <summary>
    ///   查找类似 快捷键 的本地化字符串。
    /// </summary>
    public static string Hotkey => ResourceManager.GetString("Hotkey", resourceCulture)!;


    /// <summary>
    ///   查找类似 分配快捷键 的本地化字符串。
    /// </summary>
    public static string Hotkey_Assign => ResourceManager.GetString("Hotkey_Assign", resourceCulture)!;


    /// <summary>
    ///   查找类似 快捷键: 的本地化字符串。
    /// </summary>
    public static string HotkeyColon => ResourceManager.GetString("HotkeyColon", resourceCulture)!;


    /// <summary>
    ///   查找类似 检测到热键 &apos;{0}&apos; 与 {1} ({2}) 冲突。
    ///
    ///是否仍要更新快捷键？
    ///
    ///注意：冲突可能导致快捷键在某个应用中不生效。 的本地化字符串。
    /// </summary>
    public static string HotkeyConflict => ResourceManager.GetString("HotkeyConflict", resourceCulture)!;


    /// <summary>
    ///   查找类似 快捷键配置已保存 的本地化字符串。
    /// </summary>
    public static string HotkeySaved => ResourceManager.GetString("HotkeySaved", resourceCulture)!;


    /// <summary>
    ///   查找类似 配置和管理全局快捷键 的本地化字符串。
    /// </summary>
    public static string HotkeySettings_Description => ResourceManager.GetString("HotkeySettings_Description", resourceCulture)!;


    /// <summary>
    ///   查找类似 快捷键设置 的本地化字符串。
    /// </summary>
    public static string HotkeySettings_DisplayName => ResourceManager.GetString("HotkeySettings_DisplayName", resourceCulture)!;


    /// <summary>
    ///   查找类似 重置快捷键配置失败 的本地化字符串。
    /// </summary>
    public static string HotkeySettings_ResetError => ResourceManager.GetString("HotkeySettings_ResetError", resourceCulture)!;


    /// <summary>
    ///   查找类似 快捷键配置已重置为默认设置 的本地化字符串。
    /// </summary>
    public static string HotkeySettings_ResetSuccess => ResourceManager.GetString("HotkeySettings_ResetSuccess", resourceCulture)!;


    /// <summary>
    ///   查找类似 快捷键设置 - {0} - v{1} 的本地化字符串。
    /// </summary>
    public static string HotkeySettingsTitle => ResourceManager.GetString("HotkeySettingsTitle", resourceCulture)!;


    /// <summary>
    ///   查找类似 已更新热键 &apos;{0}&apos; 为 {1}，如果该应用未生效，请重启应该 的本地化字符串。
    /// </summary>
    public static string HotkeyUpdated => ResourceManager.GetString("HotkeyUpdated", resourceCulture)!;


    /// <summary>
    ///   查找类似 导入配置 的本地化字符串。
    /// </summary>
    public static string ImportConfig => ResourceManager.GetString("ImportConfig", resourceCulture)!;


    /// <summary>
    ///   查找类似 登录页面已打开，请完成登录操作 的本地化字符串。
    /// </summary>
    public static string LoginPageOpening => ResourceManager.GetString("LoginPageOpening", resourceCulture)!;


    /// <summary>
    ///   查找类似 登录成功！ 的本地化字符串。
    /// </summary>
    public static string LoginSuccess => ResourceManager.GetString("LoginSuccess", resourceCulture)!;


    /// <summary>
    ///   查找类似 最大化 的本地化字符串。
    /// </summary>
    public static string MaximizeButtonTitle => ResourceManager.GetString("MaximizeButtonTitle", resourceCulture)!;


    /// <summary>
    ///   查找类似 最小化 的本地化字符串。
    /// </summary>
    public static string MinimizeButtonTitle => ResourceManager.GetString("MinimizeButtonTitle", resourceCulture)!;


    /// <summary>
    ///   查找类似 名称 的本地化字符串。
    /// </summary>
    public static string Name => ResourceManager.GetString("Name", resourceCulture)!;


    /// <summary>
    ///   查找类似 尚未打开 的本地化字符串。
    /// </summary>
    public static string NotOpened => ResourceManager.GetString("NotOpened", resourceCulture)!;


    /// <summary>
    ///   查找类似 确定 的本地化字符串。
    /// </summary>
    public static string OK => ResourceManager.GetString("OK", resourceCulture)!;


    /// <summary>
    ///   查找类似 固定在顶部 的本地化字符串。
    /// </summary>
    public static string PinTopButtonTitle => ResourceManager.GetString("PinTopButtonTitle", resourceCulture)!;


    /// <summary>
    ///   查找类似 对话框 的本地化字符串。
    /// </summary>
    public static string PromptDialog => ResourceManager.GetString("PromptDialog", resourceCulture)!;


    /// <summary>
    ///   查找类似 保存 的本地化字符串。
    /// </summary>
    public static string Save => ResourceManager.GetString("Save", resourceCulture)!;


    /// <summary>
    ///   查找类似 保存配置失败 的本地化字符串。
    /// </summary>
    public static string SaveConfigFailed => ResourceManager.GetString("SaveConfigFailed", resourceCulture)!;


    /// <summary>
    ///   查找类似 保存配置时发生错误: 的本地化字符串。
    /// </summary>
    public static string SaveConfigFailedWithError => ResourceManager.GetString("SaveConfigFailedWithError", resourceCulture)!;


    /// <summary>
    ///   查找类似 "加载设置模板时出错:" 的本地化字符串。
    /// </summary>
    public static string Settings_LoadTemplateError => ResourceManager.GetString("Settings_LoadTemplateError", resourceCulture)!;


    /// <summary>
    ///   查找类似 确定要将所有设置重置为默认值吗？ 的本地化字符串。
    /// </summary>
    public static string Settings_ResetConfirmMessage => ResourceManager.GetString("Settings_ResetConfirmMessage", resourceCulture)!;


    /// <summary>
    ///   查找类似 重置设置 的本地化字符串。
    /// </summary>
    public static string Settings_ResetTitle => ResourceManager.GetString("Settings_ResetTitle", resourceCulture)!;


    /// <summary>
    ///   查找类似 重置设置 的本地化字符串。
    /// </summary>
    public static string Settings_ResetToDefault => ResourceManager.GetString("Settings_ResetToDefault", resourceCulture)!;


    /// <summary>
    ///   查找类似 保存设置失败: 的本地化字符串。
    /// </summary>
    public static string Settings_SaveError => ResourceManager.GetString("Settings_SaveError", resourceCulture)!;


    /// <summary>
    ///   查找类似 设置 的本地化字符串。
    /// </summary>
    public static string SettingTitle => ResourceManager.GetString("SettingTitle", resourceCulture)!;


    /// <summary>
    ///   查找类似 隐藏到托盘 的本地化字符串。
    /// </summary>
    public static string ShowHideMainWindow => ResourceManager.GetString("ShowHideMainWindow", resourceCulture)!;


    /// <summary>
    ///   查找类似 显示/隐藏主窗口 的本地化字符串。
    /// </summary>
    public static string ShowHideMainWindowDesc => ResourceManager.GetString("ShowHideMainWindowDesc", resourceCulture)!;


    /// <summary>
    ///   查找类似 成功 的本地化字符串。
    /// </summary>
    public static string Success => ResourceManager.GetString("Success", resourceCulture)!;


    /// <summary>
    ///   查找类似 更新热键 &apos;{0}&apos; 失败: {1} 的本地化字符串。
    /// </summary>
    public static string UpdateHotkeyFailed => ResourceManager.GetString("UpdateHotkeyFailed", resourceCulture)!;


    /// <summary>
    ///   查找类似 用户登录 的本地化字符串。
    /// </summary>
    public static string UserLogin => ResourceManager.GetString("UserLogin", resourceCulture)!;


    /// <summary>
    ///   查找类似 用户 的本地化字符串。
    /// </summary>
    public static string UserTitle => ResourceManager.GetString("UserTitle", resourceCulture)!;


    /// <summary>
    ///   查找类似 关于 的本地化字符串。
    /// </summary>
    public static string WindowAbout => ResourceManager.GetString("WindowAbout", resourceCulture)!;


    /// <summary>
    ///   查找类似 窗口 的本地化字符串。
    /// </summary>
    public static string WindowLogin => ResourceManager.GetString("WindowLogin", resourceCulture)!;
}
