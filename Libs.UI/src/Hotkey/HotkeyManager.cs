/*
 * Keeps the application's hotkey list as one shared instance, saves and loads it as JSON, and
 * binds groups of hotkeys to controls. Init must run first: it fixes the config path and loads the
 * saved list, replacing the collection's contents with hotkeys that carry no Action. AddHotkey
 * then only attaches the Action to an Id that was already loaded, so saved gestures survive.
 * RegisterHotkeyByGroup keeps one host per control, while UpdateHotkey and ResetAllToDefault
 * rebind changed hotkeys on every host that already registered them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using Avalonia.Controls;
using Avalonia.Input;
using DynamicData;
using Utils;

namespace Libs.UI.Hotkey;

public class HotkeyManager : IDisposable
{
    public static HotkeyManager Instance = new HotkeyManager();
    public ObservableCollection<HotkeyInfo> Hotkeys => _hotkeys;
    /// <summary>
    /// LoadConfig clears and refills this same instance rather than replacing it, so anything bound
    /// to Hotkeys keeps working.
    /// </summary>
    private ObservableCollection<HotkeyInfo> _hotkeys = new ObservableCollection<HotkeyInfo>();
    /// <summary>
    /// Holds one host per control; UnRegisterHotkeyByGroup removes the entry, so a later
    /// registration for that control creates a new host.
    /// </summary>
    private Dictionary<Control, HotkeyHost> _hotkeyHosts = new Dictionary<Control, HotkeyHost>();
    /// <summary>
    /// Set only by Init. Until then SaveConfigAsync returns false, and LoadConfig finds no file and
    /// returns true.
    /// </summary>
    private string _configFilePath; // 配置文件路径
    private bool _disposed = false;

    private HotkeyManager() { }

    public void RegisterHotkeyByGroup(Control control, string hotkeyGroupId)
    {
        if (!_hotkeyHosts.TryGetValue(control, out HotkeyHost? host))
        {
            host = new HotkeyHost(control);
            _hotkeyHosts.Add(control, host);
        }
        foreach (HotkeyInfo? hotkeyInfo in Hotkeys)
        {
            // Group ids must match as exact strings. When the host has no service, nothing is
            // registered, but the host stays in the map. RegisterHotkey refuses disabled hotkeys
            // and those without a gesture, and registering an Id a second time replaces its
            // binding.
            if (hotkeyInfo.HotkeyGroupId == hotkeyGroupId && host.HotkeyService != null)
            {
                host.HotkeyService.RegisterHotkey(hotkeyInfo);
            }
        }
    }

    public void UnRegisterHotkeyByGroup(Control control)
    {
        // 移除当前的热键服务
        // 取消当前KeyBinding  
        if (_hotkeyHosts.TryGetValue(control, out HotkeyHost? host))
        {
            // Clears every binding on the control. The host is removed from the map whether or not
            // it was found.
            host.HotkeyService?.UnregisterAllHotkeys();
        }

        _hotkeyHosts.Remove(control);
    }

    /// <summary>
    /// 初始化热键管理器
    /// </summary>
    public void Init(string? configFilePath = null)
    {
        _configFilePath = configFilePath ?? SettingManager.Instance.GetUserSettingPath("HotkeyManager");
        
        // 订阅集合变更事件
        _hotkeys.CollectionChanged += OnHotkeysCollectionChanged;
        
        // 加载配置
        LoadConfig();
    }

    /// <summary>
    /// 添加自定义热键
    /// </summary>
    /// <param name="hotkeyInfo">要添加的热键</param>
    /// <returns>是否添加成功</returns>
    public bool AddHotkey(HotkeyInfo hotkeyInfo)
    {
        if (hotkeyInfo == null || _hotkeys == null)
            return false;

        // 检查是否已存在相同Id的热键
        var existingHotkey = _hotkeys.FirstOrDefault(h => h.Id == hotkeyInfo.Id);
        // For a duplicate Id the argument is otherwise ignored. Example: "save" is loaded with
        // Ctrl+S and no Action, and AddHotkey is called with default Ctrl+Shift+S and an action.
        // The hotkey keeps Ctrl+S and only gains the action. An existing Action is never
        // overwritten.
        if (existingHotkey != null)
        {
            if (existingHotkey.Action == null)
                existingHotkey.Action = hotkeyInfo.Action;
            return true;
        }

        // 默认添加到列表末尾
        _hotkeys.Add(hotkeyInfo);
            
        return true;
    }

    /// <summary>
    /// 删除热键
    /// </summary>
    /// <param name="hotkeyId">热键ID</param>
    /// <returns>是否删除成功</returns>
    public bool RemoveHotkey(string hotkeyId)
    {
        if (_hotkeys == null)
            return false;

        var hotkeyToRemove = _hotkeys.FirstOrDefault(h => h.Id == hotkeyId);
        if (hotkeyToRemove == null)
            return false;

        _hotkeys.Remove(hotkeyToRemove);
        
        return true;
    }

    /// <summary>
    /// 启用/禁用热键
    /// </summary>
    /// <param name="hotkeyId">热键ID</param>
    /// <param name="enabled">是否启用</param>
    /// <returns>是否操作成功</returns>
    public bool SetHotkeyEnabled(string hotkeyId, bool enabled)
    {
        if (_hotkeys == null)
            return false;

        var hotkey = _hotkeys.FirstOrDefault(h => h.Id == hotkeyId);
        if (hotkey == null)
            return false;

        // Only the flag changes. RegisterHotkey reads it at registration time, so existing
        // bindings stay as they are.
        hotkey.IsEnabled = enabled;
        return true;
    }

    /// <summary>
    /// 获取指定ID的热键
    /// </summary>
    /// <param name="hotkeyId">热键ID</param>
    /// <returns>热键信息，如果不存在则返回null</returns>
    public HotkeyInfo? GetHotkey(string hotkeyId)
    {
        if (_hotkeys == null)
            return null;

        return _hotkeys.FirstOrDefault(h => h.Id == hotkeyId);
    }

    /// <summary>
    /// 恢复所有热键到默认值
    /// </summary>
    /// <returns>是否恢复成功</returns>
    public bool ResetAllToDefault()
    {
        // Copies the default into the user gesture. A hotkey with no default ends up with no
        // gesture. As in UpdateHotkey, a changed hotkey gets a new binding and the configuration
        // is saved.
        foreach (var hotkey in _hotkeys)
        {
            // The comparison must run before the assignment, because afterwards both sides are
            // equal. A hotkey already on its default reads the same through the getter, so it
            // counts as unchanged.
            var changed = hotkey.KeyGesture != hotkey.KeyGestureDefault;
            hotkey.KeyGesture = hotkey.KeyGestureDefault;
            if (changed && hotkey.IsEnabled)
            {
                ReRegisterHotkey(hotkey);
            }
        }
        // The returned task is not awaited, so true comes back before the file is written and a
        // failed save goes unnoticed.
        SaveConfigAsync();

        return true;
    }

    /// <summary>
    /// 恢复单个热键到默认值
    /// </summary>
    /// <param name="hotkeyId">热键ID</param>
    /// <returns>是否恢复成功</returns>
    public bool ResetToDefault(string hotkeyId)
    {
        // Unlike ResetAllToDefault, this neither rebinds the hotkey on hosts nor saves the
        // configuration.
        var hotkey = GetHotkey(hotkeyId);
        if (hotkey == null)
            return false;

        // 恢复到默认值
        hotkey.KeyGesture = hotkey.KeyGestureDefault;
        return true;
    }

    /// <summary>
    /// 检查快捷键是否可用（不冲突）
    /// </summary>
    /// <param name="keyGesture">要检查的快捷键</param>
    /// <param name="excludeId">要排除的热键ID（用于修改时检查）</param>
    /// <returns>是否可用</returns>
    public bool IsHotkeyAvailable(KeyGesture keyGesture, string? excludeId = null)
    {
        if (_hotkeys == null)
            return false;

        // Compares effective gestures. A null excludeId excludes only hotkeys whose Id is null,
        // and a null keyGesture matches any hotkey that has no gesture.
        return !_hotkeys.Any(h => 
            h.Id != excludeId && 
            h.KeyGesture == keyGesture);
    }

    /// <summary>
    /// 修改热键的快捷键等信息
    /// </summary>
    /// <param name="hotkeyInfo"></param>
    /// <returns></returns>
    public bool UpdateHotkey(HotkeyInfo hotkeyInfo)
    {
        if (_hotkeys == null)
            return false;

        if(hotkeyInfo == null)
            return false;
        
        // 如果更改了快捷键，需要检查新快捷键是否可用
        var existingHotkey = _hotkeys.FirstOrDefault(h => h.Id == hotkeyInfo.Id);
        if (existingHotkey == null)
            return false;
        // The clash check is skipped when the new gesture is null; otherwise it compares against
        // the effective gestures of all other Ids. Example: "copy" holds Ctrl+C, so updating
        // "paste" to Ctrl+C returns false and changes nothing.
        var keyGestureHotkey = _hotkeys.FirstOrDefault(h => h.Id != hotkeyInfo.Id && hotkeyInfo.KeyGesture != null && h.KeyGesture == hotkeyInfo.KeyGesture);
        if (keyGestureHotkey != null)
        {
            // 如果新快捷键已被其他热键使用，则不允许修改
            return false;
        }

        // HotkeyGroupId and KeyGestureDefault are not copied. The gesture copied is the argument's
        // effective one, Action is replaced even by null, and nothing is saved here.
        existingHotkey.Name = hotkeyInfo.Name;
        existingHotkey.Description = hotkeyInfo.Description;
        existingHotkey.KeyGesture = hotkeyInfo.KeyGesture;
        existingHotkey.IsEnabled = hotkeyInfo.IsEnabled;
        existingHotkey.Action = hotkeyInfo.Action;
        // 如果热键是启用状态，需要重新注册热键
        if (existingHotkey.IsEnabled)
        {
            // A hotkey that this update disables keeps its current bindings.
            ReRegisterHotkey(existingHotkey);
        }

        return true;
    }

    /// <summary>
    /// 重新注册热键
    /// </summary>
    /// <param name="hotkeyInfo">热键信息</param>
    private void ReRegisterHotkey(HotkeyInfo hotkeyInfo)
    {
        // 如果当前HotkeyService已注册该热键，则重新注册
        foreach (var pair in _hotkeyHosts)
        {
            // Only services that already hold this Id are touched. Their ReRegisterHotkey removes
            // the old binding and adds one with the current gesture; it adds none if the hotkey is
            // disabled or has no gesture.
            if (pair.Value.HotkeyService?.HasHotkey(hotkeyInfo) ?? false)
            {
                pair.Value.HotkeyService.ReRegisterHotkey(hotkeyInfo);
            }
        }
    }

    /// <summary>
    /// 保存配置到文件
    /// </summary>
    /// <returns>是否保存成功</returns>
    public async Task<bool> SaveConfigAsync()
    {
        if (_hotkeys == null || string.IsNullOrWhiteSpace(_configFilePath))
            return false;

        try
        {
            // 创建配置对象
            var config = new HotkeyConfig
            {
                Hotkeys = _hotkeys.ToList()
            };

            // 确保目录存在
            string? directory = Path.GetDirectoryName(_configFilePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // 序列化并保存配置
            string json = config.Serialize();
            await File.WriteAllTextAsync(_configFilePath, json, Encoding.UTF8);
            
            return true;
        }
        catch (Exception)
        {
            // Any exception, from creating the folder, serializing or writing, yields false with
            // no further detail.
            return false;
        }
    }

    /// <summary>
    /// 从文件加载配置
    /// </summary>
    /// <returns>是否加载成功</returns>
    public bool LoadConfig()
    {
        if (_hotkeys == null)
            return false;

        try
        {
            // A missing file leaves the collection untouched and counts as success.
            if (!File.Exists(_configFilePath))
            {
                // 配置文件不存在，返回成功（使用默认配置）
                return true;
            }

            // 读取并反序列化配置文件
            string json = File.ReadAllText(_configFilePath, Encoding.UTF8);
            var config = json.Deserialize<HotkeyConfig>();

            // A null result or a null list returns false and also leaves the collection untouched.
            if (config?.Hotkeys == null)
                return false;

            // 清空当前热键
            _hotkeys.Clear();
            
            // Everything added before loading is dropped, and the loaded hotkeys have no Action.
            // This is why AddHotkey calls must follow Init to attach callbacks.
            _hotkeys.AddRange(config.Hotkeys);                

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void OnHotkeysCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
        // Disposing only marks the instance; no events are unsubscribed and no hosts are released.
        if (_disposed)
            return;

        _disposed = true;
    }
}
