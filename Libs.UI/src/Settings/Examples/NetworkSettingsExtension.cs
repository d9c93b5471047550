namespace Libs.UI.Settings.Examples
{
    /// <summary>
    /// 网络设置扩展注册器
    /// </summary>
    public static class NetworkSettingsExtension
    {
        /// <summary>
        /// 注册网络设置扩展
        /// </summary>
        public static void Register()
        {
            // 注册设置项提供者
            SettingsExtensionRegistry.RegisterSettingsItem(() => new NetworkSettings());
            
            // 注册数据模板提供者
            SettingsExtensionRegistry.RegisterDataTemplateProvider(new NetworkSettingsDataTemplateProvider());
        }
    }
}
