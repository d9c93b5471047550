/*
 * Defines the app's main window, which only loads its markup layout.
 */
namespace File.Search;

using Avalonia.Controls;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
