/*
 * Shows one copy task taken from the DataContext and keeps its styled IsFullModel flag in step
 * with that model. The DataContextChanged handler caches the model and passes the flag to it,
 * while the property setter passes later changes on. Turning full mode on also forces the model's
 * details visible. When the view unloads outside full mode, the model's job is stopped. The grid's
 * context menu is rebuilt each time it opens, from the selected entry's source and target paths.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Interactivity;
using File.Base;

namespace File.Copy;

public partial class CopyTaskView : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// 当属性值发生变化时触发
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// 属性值发生变化时触发
    /// </summary>
    /// <param name="name">属性名</param>
    public void RaisePropertyChanged([CallerMemberName] string? name = null)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public static readonly StyledProperty<bool> IsFullModelProperty =
        AvaloniaProperty.Register<CopyTaskView, bool>(nameof(IsFullModel), false, false);

    public bool IsFullModel
    {
        get => GetValue<bool>(IsFullModelProperty);
        set
        {
            SetValue<bool>(IsFullModelProperty, value);
            // Before a model is attached, the value is only stored; the DataContextChanged handler
            // copies it across once a model arrives.
            if (Model != null)
            {
                // Turning full mode on forces details visible, but turning it off leaves
                // ShowDetail as it was.
                if (value)
                {
                    Model.ShowDetail = true; 
                }
                Model.IsFullModel = value;
            }
        }
    }
    
    protected CopyTaskModel? Model { get; set; }

    public CopyTaskView()
    {
        // Assigned before InitializeComponent loads the markup.
        Libs.UI.EnumToLocalizedStringConverter.ResourceManager = File.Copy.Properties.Resource.ResourceManager;
        DataContextChanged += (sender, e) =>
        {
            // A data context of any other type leaves Model null, so the model updates are
            // skipped.
            Model = this.DataContext as CopyTaskModel;
            if (Model != null)
            {
                Model.IsFullModel = this.IsFullModel;
                if (IsFullModel)
                {
                    Model.ShowDetail = true;
                }
            }
        };
        InitializeComponent();
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        // Closing a task's own window stops its job, so the job does not outlive it; the list's
        // full view only shows tasks, and choosing another one leaves this one running.
        if (!IsFullModel)
            this.Model?.Stop();
        base.OnUnloaded(e);
    }

    protected void OnContextMenuOpenning(object? sender, CancelEventArgs e)
    {
        // Opening is cancelled unless a FileCopyEntry is selected.
        if (sender is not ContextMenu items || treeDataGrid.RowSelection?.SelectedItem is not FileCopyEntry item)
        {
            e.Cancel = true;
            return;
        }
        // If both paths are empty, the menu still opens, but with no items.
        items.Items.Clear();
        if (!string.IsNullOrEmpty(item.Source))
        {
            var menuItem = new MenuItem();
            menuItem.Header = Properties.Resource.OpenSourceFolder;
            menuItem.Click += (s, e) =>
            {
                // The handler holds the entry that was selected when the menu opened, even if the
                // selection changes afterwards.
                FolderUtils.OpenFolder(item.Source, false);
            };
            items.Items.Add(menuItem);
        }
        if (!string.IsNullOrEmpty(item.Target))
        {
            var menuItem = new MenuItem();
            menuItem.Header = Properties.Resource.OpenTargetFolder;
            menuItem.Click += (s, e) =>
            {
                FolderUtils.OpenFolder(item.Target, false);
            };
            items.Items.Add(menuItem);
        }
    }
}
