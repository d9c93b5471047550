/*
 * Shows a folder tree and turns double-taps into actions. A directory node toggles its expansion,
 * while a file node raises a bubbling FileSelected routed event that carries the file's full path.
 * Hide does not hide anything itself; it raises HideThis so the hosting view can act.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Metadata;
using IconPacks.Avalonia.PhosphorIcons;
using System;

namespace Writer.UI
{
    /// <summary>
    /// ファイル一覧をツリー表示するコントロール
    /// </summary>
    public partial class FileExplorerControl : UserControl
    {
        public FileExplorerModel Model { get; set; }
        public FileExplorerControl()
        {
            Model = new FileExplorerModel(this.VisualRoot as Window);
            InitializeComponent();
        }

        /// <summary>
        /// Acts on the tree's current selection rather than on the tapped element. A double-tap
        /// with nothing selected, or with a selection that is not a FileItemModel, does nothing.
        /// </summary>
        private void TreeView_DoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            var tree = sender as TreeView;
            if (tree?.SelectedItem is not FileItemModel item) return;

            if (item.IsDirectory)
            {
                // Expanding a directory also loads its children, through the IsExpanded setter of
                // FileItemModel.
                item.IsExpanded = !item.IsExpanded;
                return;
            }

            var args = new FileSelectedEventArgs(FileSelectedEvent);
            args.FullFileName = item.fullFileName;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// ファイル選択のイベント
        /// </summary>
        public static readonly RoutedEvent<FileSelectedEventArgs> FileSelectedEvent =
    RoutedEvent.Register<FileExplorerControl, FileSelectedEventArgs>("FileSelected", RoutingStrategies.Bubble);

        public event EventHandler<FileSelectedEventArgs>? FileSelected
        {
            add => AddHandler(FileSelectedEvent, value);
            remove => RemoveHandler(FileSelectedEvent, value);
        }
        public event EventHandler? HideThis;
        public void Hide()
        {
            HideThis?.Invoke(this, EventArgs.Empty);
        }
    }
}
