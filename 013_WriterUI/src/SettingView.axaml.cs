using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Writer.UI.Properties;

namespace Writer.UI;

public class SettingView : UserControl
{
    public SettingView()
    {
        // Bindings edit the shared config instance directly.
        DataContext = WriterConfig.Instance;
        InitializeComponent();
    }

    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        var nameScope = this.FindNameScope();

        fileMenu = nameScope?.Find<CheckBox>("fileMenu");
        folderMenu = nameScope?.Find<CheckBox>("folderMenu");
    }

    #region 组件

    internal CheckBox fileMenu;

    internal CheckBox folderMenu;

    #endregion

    private void ResetEditor_Click(object sender, RoutedEventArgs e)
    {
        // Only editor settings return to defaults; right-click menu settings are left unchanged.
        WriterConfig.Instance.TextControlConfig.Reset();
    }
}
