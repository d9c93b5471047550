// Stand-in for Tabalonia's CustomTheme (the package is not served here): the styles that give
// TabsControl and DragTabItem their look (see CustomTheme.axaml).
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace Tabalonia.Themes.Custom;

public class CustomTheme : Styles
{
    public CustomTheme()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
