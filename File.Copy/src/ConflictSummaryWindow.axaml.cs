/*
 * Dialog showing a ConflictSummaryModel; the OK button sets IsOK before closing, so the caller can
 * read whether the user confirmed, and a settings button opens a child dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Platform.Storage;
using Libs.UI;
using IconPacks.Avalonia.PhosphorIcons;

namespace File.Copy;

public partial class ConflictSummaryWindow : Window
{
    public ConflictSummaryModel Model { get; set; } = new ConflictSummaryModel();
    public bool IsOK = false;

    public ConflictSummaryWindow()
    {
        // DataContext takes the instance held now, so assigning a new Model later does not rebind
        // the view.
        DataContext = Model;

        InitializeComponent();
    }

    void RenameSetting_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var window = new SettingWindow();
        window.ShowDialog(this);
    }

  void OK_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // IsOK stays false when the window is closed any other way.
        IsOK = true; 
        this.Close();
    }
}
