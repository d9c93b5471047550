/*
 * A search bar control uses its own view model as the binding context. Pressing Enter in the input
 * reports the current text to any BeginSearch subscriber, and opening the search menu empties its
 * items.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace File.Explorer;

public class BeginSearchEventArgs : EventArgs
{
    public string SearchText { get; set; }
}

public partial class FileSearchBar : UserControl
{
    private FileSearchBarModel Model { get; set; } = new FileSearchBarModel();
    
    public EventHandler<BeginSearchEventArgs> BeginSearch { get; set; }
    public FileSearchBar()
    {
        DataContext = Model;
        
        InitializeComponent();
    }

    private void SearchMenu_Opening(object sender, EventArgs e)
    {
        // 首先需要确保转换为 MenuFlyout 类型
        if (sender is not MenuFlyout menu)
            return;
        
        // 然后才可访问 Items 属性
        menu.Items.Clear();
    }
    
    private void AutoCompleteBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Marked handled so the Enter press is not routed on to other handlers.
            e.Handled = true;
            BeginSearch?.Invoke(this, new BeginSearchEventArgs { SearchText = Model?.SearchText });
        }
    }
}
