/*
 * Keeps process-wide lists of settings item factories and data template providers that extensions
 * register and the settings model reads. Entries keep their registration order, and duplicates are
 * not filtered out.
 */
using System;
using System.Collections.Generic;

namespace Libs.UI;

public static class SettingsExtensionRegistry
{
    private static readonly List<ISettingsDataTemplateProvider> _templateProviders = [];
    private static readonly List<Func<SettingsItem>>            _settingsItemFactories = [];

    /// <summary>
    /// 注册设置项工厂
    /// </summary>
    public static void RegisterSettingsItem(Func<SettingsItem> factory)
    {
        _settingsItemFactories.Add(factory);
    }

    /// <summary>
    /// 注册数据模板提供程序
    /// </summary>
    public static void RegisterDataTemplateProvider(ISettingsDataTemplateProvider provider)
    {
        _templateProviders.Add(provider);
    }

    /// <summary>
    /// 获取所有设置项工厂
    /// </summary>
    public static IEnumerable<Func<SettingsItem>> GetSettingsItemFactories()
    {
        // Returns the live list rather than a copy, so later registrations or a Clear show up in
        // anything still enumerating it.
        return _settingsItemFactories;
    }

    /// <summary>
    /// 获取所有数据模板提供程序
    /// </summary>
    public static IEnumerable<ISettingsDataTemplateProvider> GetDataTemplateProviders()
    {
        return _templateProviders;
    }

    /// <summary>
    /// 清除所有注册的扩展
    /// </summary>
    public static void Clear()
    {
        _templateProviders.Clear();
        _settingsItemFactories.Clear();
    }
}
