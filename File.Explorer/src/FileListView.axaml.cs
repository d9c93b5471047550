/*
 * Chooses which child view fills panelMain: a "my computer" view when the setting path equals
 * SettingDefine.VirtualPathMyComputer, otherwise a grid or icon file list picked by FileViewType.
 * When DataContext becomes a new FileListViewModel, the control builds the view and subscribes to
 * change notices from both the model and its FileExplorerSetting. Child views are created once,
 * then only hidden or shown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using File.Model;
using System;
using System.ComponentModel;

namespace File.Explorer;

public partial class FileListView : UserControl
{
    public FileListView()
    {
        InitializeComponent();
        this.DataContextChanged += FileListView_DataContextChanged;
    }

    private FileListViewBase _fileListView;
    private Control _virtualPathMyComputer;

    private FileListViewModel Model { get; set; }
    private void FileListView_DataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is FileListViewModel model)
        {
            // Returning on the same model keeps its handlers from being attached a second time.
            if (Model == model)
                return;
            else
                Model = model;
        }
        if (Model == null) return;
        CreateView();
        Model.PropertyChanged += Model_PropertyChanged;
        Model.FileExplorerSetting.PropertyChanged += Model_PropertyChanged;
    }

    private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // nameof gives only the last member name, so this matches "FileViewType" or "FullPath"
        // raised by either subscribed object.
        if (e.PropertyName == nameof(Model.FileExplorerSetting.FileViewType) || e.PropertyName == nameof(Model.FolderRootItem.FullPath))
        {
            CreateView();
        }
    }

    private void CreateView()
    {
        if (Model == null) return;
        // A null FullPath counts as no match through ?? false, and the comparison ignores case.
        if (Model.FileExplorerSetting.FullPath?.Equals(SettingDefine.VirtualPathMyComputer, StringComparison.OrdinalIgnoreCase) ?? false)
        {
            if (_virtualPathMyComputer == null)
            {
                // The view receives the same settings object as this model, so both read the same
                // state.
                _virtualPathMyComputer = new MyComputerView();
                (_virtualPathMyComputer as MyComputerView).Model.FileExplorerSetting = Model.FileExplorerSetting;
                panelMain.Children.Add(_virtualPathMyComputer);
            }
            _virtualPathMyComputer.IsVisible = true;
            if (_fileListView != null)
                _fileListView.IsVisible = false;
        }
        else
        {
            if (Model.FileExplorerSetting.FileViewType == FileViewType.DataGridView)
            {
                if (_fileListView != null)
                {
                    // A list view of the other kind is dropped before a new one is made, so
                    // panelMain holds at most one list view.
                    if (!(_fileListView is FileListGridView))
                    {
                        panelMain.Children.Remove(_fileListView);
                        _fileListView = null;
                    }
                }
                if (_fileListView == null)
                {
                    _fileListView = new FileListGridView();
                    panelMain.Children.Add(_fileListView);
                }
            }
            else
            {
                if (_fileListView != null)
                {
                    if (!(_fileListView is FileListIconView))
                    {
                        panelMain.Children.Remove(_fileListView);
                        _fileListView = null;
                    }
                }
                if (_fileListView == null)
                {
                    _fileListView = new FileListIconView();
                    panelMain.Children.Add(_fileListView);
                }
            }
            // Exactly one of the two views stays visible after each rebuild.
            if (_fileListView != null)
                _fileListView.IsVisible = true;
            if (_virtualPathMyComputer != null)
                _virtualPathMyComputer.IsVisible = false;
        }
    }

    public void ActivateByTab()
    {
        // Does nothing while no list view has been built.
        _fileListView?.UpdateSelectedItems(null);
    }
}
