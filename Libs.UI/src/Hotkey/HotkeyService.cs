/*
 * Binds hotkeys to one Avalonia control as KeyBindings and tracks them by hotkey Id, so each Id
 * has at most one binding that can later be replaced or removed. HotkeyConfig is the list shape
 * the manager saves and loads. Each binding's command reads the hotkey's Action when it runs, so a
 * new Action takes effect without rebinding, while a new gesture needs ReRegisterHotkey.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Input;
using ReactiveUI;

namespace Libs.UI.Hotkey;

    public class HotkeyConfig
    {
        /// <summary>
        /// 快捷键配置列表
        /// </summary>
        public List<HotkeyInfo> Hotkeys { get; set; } = new();
    }

/// <summary>
/// 热键管理器
/// </summary>
public class HotkeyService : IDisposable
{
    /// <summary>
    /// 热键宿主控件
    /// 
    /// 热键都需要和一个Avalonia控件绑定生效
    /// </summary>
    public Control? HotkeyHost { get; private set; }

    /// <summary>
    /// 已注册的热键列表
    /// </summary>
    private readonly Dictionary<string, (HotkeyInfo HotkeyInfo, KeyBinding KeyBinding)> _registeredHotkeys = new Dictionary<string, (HotkeyInfo, KeyBinding)>();

    /// <summary>
    /// 释放标志
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="hotkeyHost"></param>
    public HotkeyService(Control? hotkeyHost)
    {
        // With a null host, RegisterHotkey always returns false.
        HotkeyHost = hotkeyHost;
    }

    /// <summary>
    /// 判断热键是否已经注册
    /// </summary>
    /// <param name="hotkeyInfo"></param>
    /// <returns></returns>
    public bool HasHotkey(HotkeyInfo hotkeyInfo)
    {
        // Checks the Id only, not whether the bound gesture still matches.
        return _registeredHotkeys.ContainsKey(hotkeyInfo.Id);
    }
    
    /// <summary>
    /// 注册热键
    /// </summary>
    /// <param name="hotkeyInfo"></param>
    /// <returns></returns>
    public bool RegisterHotkey(HotkeyInfo hotkeyInfo)
    {
        // 检查热键信息是否为空
        if (hotkeyInfo == null)
            return false;

        // 检查热键信息是否启用
        if (!hotkeyInfo.IsEnabled)
            return false;
        
        // 申请热键对象不为空
        if(hotkeyInfo.KeyGesture == null)
            return false;
        
        // 检查热键宿主是否为空
        if (HotkeyHost == null)
            return false;

        // 创建新的KeyBinding，使用用户可能修改后的快捷键  
        var newKeyBinding = new KeyBinding
        {
            Gesture = hotkeyInfo.KeyGesture,
            Command = ReactiveCommand.Create(() => { hotkeyInfo.Action?.Invoke(); })
        };

        HotkeyHost?.KeyBindings.Add(newKeyBinding);

        // 将热键添加到已注册的热键列表中
        if(_registeredHotkeys.TryGetValue(hotkeyInfo.Id, out var oldHotkey))
        {
            // 如果已经添加过了，先移除
            HotkeyHost?.KeyBindings.Remove(oldHotkey.KeyBinding);
            _registeredHotkeys.Remove(hotkeyInfo.Id);
        }
        _registeredHotkeys.Add(hotkeyInfo.Id, (hotkeyInfo, newKeyBinding));
        
        return true;
    }

    /// <summary>
    /// 重新注册
    /// </summary>
    /// <param name="hotkeyInfo"></param>
    public bool ReRegisterHotkey(HotkeyInfo hotkeyInfo)
    {
        // Hotkeys not yet registered here are refused, so this never adds a new Id. After the
        // unregister, a disabled hotkey or one without a gesture stays unbound.
        if (!HasHotkey(hotkeyInfo)) return false;
        
        // 取消热键
        UnregisterHotkey(hotkeyInfo);
        
        // 重新注册热键
        return RegisterHotkey(hotkeyInfo);
    }
    
    /// <summary>
    /// 取消热键
    /// </summary>
    /// <param name="hotkeyInfo"></param>
    public bool UnregisterHotkey(HotkeyInfo hotkeyInfo)
    {
        // 检查热键信息是否为空
        if(hotkeyInfo == null)
            return false;
        
        // 取消已注册的热键
        if (_registeredHotkeys.TryGetValue(hotkeyInfo.Id, out var hotkeyInfoPair))
        {
            HotkeyHost?.KeyBindings.Remove(hotkeyInfoPair.KeyBinding);

            _registeredHotkeys.Remove(hotkeyInfo.Id);
        }

        // Returns true even when nothing was registered under this Id.
        return true;
    }

    /// <summary>
    /// 取消所有热键
    /// </summary>
    public void UnregisterAllHotkeys()
    {
        // 同时从_registeredHotkeys字典中取消所有已注册的热键
        HotkeyHost?.KeyBindings.Clear();
        // The call above clears every KeyBinding on the control, including any not added by this
        // service.
        _registeredHotkeys.Clear();
    }

    /// <summary>
    /// 获取已注册的热键列表
    /// </summary>
    /// <returns></returns>
    public List<HotkeyInfo> GetRegisteredHotkeys()
    {
        var hotkeys = new List<HotkeyInfo>();
        foreach (var kvp in _registeredHotkeys)
        {
            hotkeys.Add(kvp.Value.HotkeyInfo);
        }
        return hotkeys;
    }

    /// <summary>
    /// 释放管理器
    /// </summary>
    public void Dispose()
    {
        // Repeated calls do nothing, and the host reference is kept.
        if (_disposed)
            return;

        // 取消所有热键
        UnregisterAllHotkeys();

        _disposed = true;
    }
}
