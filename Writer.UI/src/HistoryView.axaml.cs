/*
 * Shows history lists in tabs, passes a chosen history item to subscribers through an event, and
 * clears the current tab's list after a yes/no prompt. The model comes from the shared config
 * instance when the view is built. Tab indexes 0, 1 and 2 map to folder history, file history and
 * favorites, both for the clear button's tooltip and for the clear action. Each tab change
 * refreshes that tooltip.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Themes.Fluent;
using System;
using System.Runtime.CompilerServices;
using Ursa.Controls;
using Writer.UI.Properties;

namespace Writer.UI
{
    public partial class HistoryView : UserControl
    {
        public HistoryViewModel Model { get; set; }

        public event EventHandler<HistoryItem> HistoryItemSelected;

        public HistoryView ()
        {
            InitializeComponent();
            Model = WriterConfig.Instance.HistoryViewModel;
            // This call must follow InitializeComponent, because UpdateBtn needs btnClear and
            // tabCtrl and returns early without them.
            UpdateBtn();
        }

        private void ListBox_SelectionChanged (object? sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is passed on. A pure deselection has no added items and
            // does nothing.
            if (e.AddedItems?.Count > 0 && e.AddedItems[0] is HistoryItem item)
            {
                // Enable is off only while subscribers run. Any exception they throw is swallowed,
                // so the next lines still set Enable back to true.
                Model.Enable = false;
                try
                {
                    HistoryItemSelected?.Invoke(this, item);
                }
                catch (Exception)
                {
                }
                Model.Enable = true;
            }
        }

        private async void Clear_Click (object? sender, RoutedEventArgs e)
        {
            if (tabCtrl == null)
            {
                return;
            }

            var name = Resource.FolderHistory;
            // Any index outside 0 to 2, such as -1 when no tab is selected, returns without
            // showing the prompt.
            switch (tabCtrl?.SelectedIndex)
            {
                case 0:
                    name = Resource.FolderHistory;
                    break;

                case 1:
                    name = Resource.FileHistory;
                    break;

                case 2:
                    name = Resource.Favorites;
                    break;

                default: return;
            }
            var r = await MessageBox.ShowAsync(string.Format(Resource.ClearAllHistorySure, name), Resource.DeleteHistory, MessageBoxIcon.Question, MessageBoxButton.YesNo);

            if (MessageBoxResult.Yes == r)
            {
                // SelectedIndex is read again after the dialog closes, so the list cleared is the
                // one for the tab selected at that moment.
                switch (tabCtrl?.SelectedIndex)
                {
                    case 0:
                        Model.ClearHistoryFolder();
                        break;

                    case 1:
                        Model.ClearHistoryFile();
                        break;

                    case 2:
                        Model.ClearFavorite();
                        break;
                }
            }
        }

        private void TabControl_SelectionChanged (object? sender, SelectionChangedEventArgs e)
        {
            UpdateBtn();
        }

        private void UpdateBtn ()
        {
            if (btnClear == null || tabCtrl == null)
            {
                return;
            }

            var name = Resource.FolderHistory;
            switch (tabCtrl?.SelectedIndex)
            {
                case 0:
                    name = Resource.FolderHistory;
                    break;

                case 1:
                    name = Resource.FileHistory;
                    break;

                case 2:
                    name = Resource.Favorites;
                    break;

                default: return;
            }
            // For example, on tab 1 the tooltip is ClearAllHistory formatted with FileHistory.
            var tip = string.Format(Resource.ClearAllHistory, name);
            ToolTip.SetTip(btnClear, tip);
        }
    }
}
