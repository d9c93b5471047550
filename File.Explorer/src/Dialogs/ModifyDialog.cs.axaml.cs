/*
 * Edits a clone of a favorite item's name and path in a modal window. ShowDialog builds the
 * dialog, sets the group and new flags, and awaits the boolean close result. Confirm copies the
 * text boxes into the clone and closes with true, and cancel closes with false.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using File.Explorer.Properties;
using File.Model;
using System.Threading.Tasks;

namespace File.Explorer.Dialogs
{
    public partial class ModifyDialog : Window
    {
        public FavoriteItem? Item { get; private set; }
        
        public bool IsGroup { get; private set; }
        
        public bool IsNew { get; private set; }

        public ModifyDialog()
        {
            // Fields are filled on Opened, not in the constructor, so the flags set by
            // ShowDialog's initializer are already in place when they are read.
            Opened += ModifyDialog_Opened;
            InitializeComponent();
        }

        private void ModifyDialog_Opened(object? sender, EventArgs e)
        {
            NameTextBox.Text = Item?.Name ?? "";
            NameTextBox.SelectionStart = 0;
            NameTextBox.SelectionEnd = Item?.Name?.Length ?? 0;

            PathTextBox.Text = Item?.FullPath ?? "";

            if (IsNew)
            {
                Title = Resource.Favorite_New_Title;
            }

            if (IsGroup)
            {
                PathTextBox.IsVisible = false;
                labelPathTextBox.IsVisible = false;
            }
        }

        public ModifyDialog(FavoriteItem item)
            : this()
        {
            // Editing a clone leaves the caller's item unchanged on cancel.
            Item = item.Clone();
        }

        void CancelButton_Click(object? sender, RoutedEventArgs e) => Close(false);

        void ConfirmButton_Click(object? sender, RoutedEventArgs e)
        {
            if (Item is not null)
            {
                Item.Name = NameTextBox.Text ?? "";
                Item.FullPath = PathTextBox.Text ?? "";
            }

            Close(true);
        }

        public static async Task<FavoriteItem?> ShowDialog(Window owner, FavoriteItem item, bool isGroup, bool isNew)
        {
            var dialog = new ModifyDialog(item)
            {
                IsGroup = isGroup,
                IsNew = isNew,
            };
            // A window closed without a result yields false, so only confirm returns the edited
            // clone.
            if (await dialog.ShowDialog<bool>(owner))
            {
                return dialog.Item;
            }

            return null;
        }
    }
}
