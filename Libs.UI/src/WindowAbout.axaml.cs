/*
 * Avalonia about window whose bindings read from a model object, with ProductName passing straight
 * through to it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Libs.UI;

public partial class WindowAbout : Window
{
    public WindowAboutModel Model { get; set; } = new();

    public string ProductName { get => this.Model.ProductName; set => this.Model.ProductName = value; }

    public WindowAbout()
    {
        // The model becomes the data context before the XAML loads.
        DataContext = this.Model;
        InitializeComponent();
    }

    private void Close_Click(object? sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
