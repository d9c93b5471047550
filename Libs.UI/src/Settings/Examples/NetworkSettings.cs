/*
 * Shows one settings group built from two parts. NetworkSettings holds proxy and timeout values,
 * clamps the numeric ones in their setters and raises property-change notifications.
 * NetworkSettingsDataTemplateProvider builds the Avalonia control tree, whose controls bind to
 * those properties by name through their data context. The address and port panels bind IsEnabled
 * to EnableProxy, so they are inactive while the proxy is off. ResetToDefault writes through the
 * setters, so bound controls see every reset value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using System;

namespace Libs.UI.Settings.Examples
{
    /// <summary>
    /// 网络设置示例类
    /// 展示如何使用扩展系统添加新的设置组
    /// </summary>
    public class NetworkSettings : SettingsItem, IResettableSettings
    {
        /// <summary>
        /// These fixed strings identify this group through the SettingsItem overrides: a display
        /// name, an icon key and a description.
        /// </summary>
        public override string DisplayName => "网络";
        public override string Icon => "WifiHighLight";
        public override string Description => "网络连接和代理设置";

        /// <summary>
        /// These start values are the same ones ResetToDefault writes back.
        /// </summary>
        private bool _enableProxy = false;
        private string _proxyAddress = "";
        private int _proxyPort = 8080;
        private int _connectionTimeout = 30;

        /// <summary>
        /// 是否启用代理
        /// </summary>
        public bool EnableProxy
        {
            get => _enableProxy;
            set
            {
                // The setter has no equality check, so assigning the current value still raises a
                // notification.
                _enableProxy = value;
                OnPropertyChanged(nameof(EnableProxy));
            }
        }

        /// <summary>
        /// 代理服务器地址
        /// </summary>
        public string ProxyAddress
        {
            get => _proxyAddress;
            set
            {
                // A null assignment is stored as an empty string, so the getter never returns
                // null.
                _proxyAddress = value ?? "";
                OnPropertyChanged(nameof(ProxyAddress));
            }
        }

        /// <summary>
        /// 代理端口
        /// </summary>
        public int ProxyPort
        {
            get => _proxyPort;
            set
            {
                // Clamped to 1–65535, matching the port NumericUpDown limits; for example, 0
                // becomes 1 and 70000 becomes 65535.
                _proxyPort = Math.Max(1, Math.Min(65535, value));
                OnPropertyChanged(nameof(ProxyPort));
            }
        }

        /// <summary>
        /// 连接超时时间（秒）
        /// </summary>
        public int ConnectionTimeout
        {
            get => _connectionTimeout;
            set
            {
                // Clamped to 5–300 seconds; for example, 2 becomes 5 and 600 becomes 300. Values
                // are not snapped to the control's step of 5, so 37 stays 37.
                _connectionTimeout = Math.Max(5, Math.Min(300, value));
                OnPropertyChanged(nameof(ConnectionTimeout));
            }
        }

        /// <summary>
        /// 重置为默认设置
        /// </summary>
        public void ResetToDefault()
        {
            // Each value goes through its property setter, so clamping and change notifications
            // apply just as they do for user edits.
            EnableProxy = false;
            ProxyAddress = "";
            ProxyPort = 8080;
            ConnectionTimeout = 30;
        }
    }

    /// <summary>
    /// 网络设置数据模板提供者
    /// </summary>
    public class NetworkSettingsDataTemplateProvider : ISettingsDataTemplateProvider
    {
        /// <summary>
        /// Names the settings type whose template this provider builds.
        /// </summary>
        public Type DataType => typeof(NetworkSettings);

        public IDataTemplate CreateDataTemplate()
        {
            // The lambda builds a new control tree each time it is called. Its value and namescope
            // arguments are unused, because every binding below resolves against the data context.
            // Recycling is off, so trees are never reused.
            return new FuncDataTemplate<NetworkSettings>((value, namescope) =>
            {
                // The root stack holds a title, then a bordered proxy group, then a bordered
                // connection group.
                var mainPanel = new StackPanel { Spacing = 16 };

                // 标题
                var title = new TextBlock
                {
                    Text = @"网络设置",
                    Classes = { "SettingsTitle" }
                };
                mainPanel.Children.Add(title);

                // 网络设置组
                var networkGroup = new Border
                {
                    Classes = { "SettingsGroup" }
                };

                var networkPanel = new StackPanel { Spacing = 12 };

                var networkTitle = new TextBlock
                {
                    Text = @"代理设置",
                    FontWeight = FontWeight.Medium
                };
                networkPanel.Children.Add(networkTitle);

                // 代理设置
                var proxyPanel = new StackPanel { Spacing = 8 };

                var enableProxyCheckBox = new CheckBox
                {
                    Content = @"启用代理服务器",
                    [!CheckBox.IsCheckedProperty] = new Binding(nameof(NetworkSettings.EnableProxy))
                };
                proxyPanel.Children.Add(enableProxyCheckBox);

                var proxyDescription = new TextBlock
                {
                    Text = @"通过代理服务器连接网络",
                    Classes = { "SettingsDescription" }
                };
                proxyPanel.Children.Add(proxyDescription);

                // The address and port panels below bind IsEnabled to EnableProxy, so their inputs
                // are disabled while the box is unticked; the check box panel itself stays
                // enabled.
                networkPanel.Children.Add(proxyPanel);

                // 代理地址
                var addressPanel = new StackPanel
                {
                    Spacing = 8,
                    [!StackPanel.IsEnabledProperty] = new Binding(nameof(NetworkSettings.EnableProxy))
                };

                var addressLabel = new TextBlock { Text = @"代理地址" };
                addressPanel.Children.Add(addressLabel);

                var addressTextBox = new TextBox
                {
                    Watermark = @"输入代理服务器地址",
                    [!TextBox.TextProperty] = new Binding(nameof(NetworkSettings.ProxyAddress))
                };
                addressPanel.Children.Add(addressTextBox);

                var addressHelp = new TextBlock
                {
                    Text = @"代理服务器的IP地址或域名",
                    Classes = { "SettingsDescription" }
                };
                addressPanel.Children.Add(addressHelp);

                networkPanel.Children.Add(addressPanel);

                // 代理端口
                var portPanel = new StackPanel
                {
                    Spacing = 8,
                    [!StackPanel.IsEnabledProperty] = new Binding(nameof(NetworkSettings.EnableProxy))
                };

                var portLabel = new TextBlock { Text = @"代理端口" };
                portPanel.Children.Add(portLabel);

                // Minimum and Maximum mirror the ProxyPort clamp. The control's Value is decimal,
                // and the binding converts it to and from the int property.
                var portNumeric = new NumericUpDown
                {
                    Minimum = 1,
                    Maximum = 65535,
                    Increment = 1,
                    [!NumericUpDown.ValueProperty] = new Binding(nameof(NetworkSettings.ProxyPort))
                };
                portPanel.Children.Add(portNumeric);

                var portHelp = new TextBlock
                {
                    Text = @"代理服务器的端口号 (1-65535)",
                    Classes = { "SettingsDescription" }
                };
                portPanel.Children.Add(portHelp);

                networkPanel.Children.Add(portPanel);

                networkGroup.Child = networkPanel;
                mainPanel.Children.Add(networkGroup);

                // 高级设置组
                var advancedGroup = new Border
                {
                    Classes = { "SettingsGroup" }
                };

                var advancedPanel = new StackPanel { Spacing = 12 };

                var advancedTitle = new TextBlock
                {
                    Text = @"连接设置",
                    FontWeight = FontWeight.Medium
                };
                advancedPanel.Children.Add(advancedTitle);

                // 连接超时
                var timeoutPanel = new StackPanel { Spacing = 8 };

                var timeoutLabel = new TextBlock { Text = @"连接超时 (秒)" };
                timeoutPanel.Children.Add(timeoutLabel);

                // The increment of 5 only affects the step buttons; a typed value is limited only
                // by Minimum, Maximum and the ConnectionTimeout clamp.
                var timeoutNumeric = new NumericUpDown
                {
                    Minimum = 5,
                    Maximum = 300,
                    Increment = 5,
                    [!NumericUpDown.ValueProperty] = new Binding(nameof(NetworkSettings.ConnectionTimeout))
                };
                timeoutPanel.Children.Add(timeoutNumeric);

                var timeoutHelp = new TextBlock
                {
                    Text = @"网络连接超时时间",
                    Classes = { "SettingsDescription" }
                };
                timeoutPanel.Children.Add(timeoutHelp);

                advancedPanel.Children.Add(timeoutPanel);

                advancedGroup.Child = advancedPanel;
                mainPanel.Children.Add(advancedGroup);

                // The same kind of tree comes back on every call, because recycling was turned
                // off.
                return mainPanel;
            }, supportsRecycling: false);
        }
    }
}
