/*
 * Hosts a file search panel: it builds the model, a search manager and a detail-view result list,
 * then runs a search when the button is clicked or Enter is pressed in either text box. The
 * manager reports each match through an event; the handler moves it onto the UI thread and appends
 * it to the result list's root item. One cancellation source is shared by all searches, and
 * starting, stopping or unloading cancels it. A folder picker fills in the search path.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using File.Search.Properties;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace File.Search
{
    public partial class FileSearch : UserControl
    {
        private CancellationTokenSource? _searchCancellationTokenSource = null;
        public FileSearchModel Model { get; set; }
        private FileSearchManager? _searchManager = null;
        public FileSearch()
        {
            // The model is built and set as DataContext before the XAML is loaded.
            InitializeModel();

            InitializeComponent();
        }


        private void InitializeModel()
        {
            Model = new FileSearchModel();
            if (Model == null)
            {
                return;
            }
            _searchManager = new FileSearchManager(Model);
            // Each match is applied through Dispatcher.UIThread.Invoke, so the result collection
            // and the counters change only on the UI thread.
            _searchManager.MatchFileEvent += (sender, args) =>
            {
                if (Model.FileItemsViewerModel != null)
                {
                    Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                    {
                        if (args.FileFolderItem is not null)
                        {
                            Model.FileItemsViewerModel.FileListViewModel.FolderRootItem.Children.Add(args.FileFolderItem);
                            // The total is the child count after the add, so the third match gives
                            // 3.
                            Model.TotalResults = Model.FileItemsViewerModel.FileListViewModel.FolderRootItem.Children.Count;
                            Model.HasResults = true;
                            // Copies the highlight text that BeginSearch stored in the list
                            // settings, so each new item shows the current path query highlighted.
                            args.FileFolderItem.HighlightText = Model.FileItemsViewerModel.FileListViewModel.FileExplorerSetting.HighlightText;
                        }
                    });
                }
            };
            Model.FileItemsViewerModel = new File.Explorer.FileItemsViewerModel(new File.Model.FileExplorerSetting { FullPath = File.Model.SettingDefine.VirtualPathSearch, IsInFullWindow = false });
            Model.FileItemsViewerModel.FileListViewModel.FileListViewType = Explorer.FileListViewType.Detail;
            DataContext = Model;
        }

        private async void BtnSearch_Click(object? sender, RoutedEventArgs e)
        {
            await BeginSearch();
        }

        private async void TxtSearch_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                await BeginSearch();
            }
        }

        private async void TxtSearchInPath_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                await BeginSearch();
            }
        }

        private async void BtnBrowsePath_Click(object? sender, RoutedEventArgs e)
        {
            TopLevel topLevel = TopLevel.GetTopLevel(this);
            if (topLevel != null)
            {
                IStorageProvider storageProvider = topLevel.StorageProvider;
                FolderPickerOpenOptions opts = new FolderPickerOpenOptions();
                opts.Title = Resource.FileSearch_Selectolder;
                opts.AllowMultiple = false;
                var list = await storageProvider.OpenFolderPickerAsync(opts);
                if (list.Count > 0 && Model != null)
                {
                    try
                    {
                        // Uri.LocalPath throws InvalidOperationException for a relative URI, so
                        // the catch falls back to the raw string.
                        Model.SearchPath = list[0].Path.LocalPath;
                    }
                    catch (Exception)
                    {
                        Model.SearchPath = list[0].Path.OriginalString;
                    }
                }
            }
        }
        public async Task BeginSearch()
        {
            // A search needs text for the path or for the content; if both are empty, nothing
            // happens.
            if (Model == null || _searchManager == null || (string.IsNullOrEmpty(Model.SearchTextInPath) && string.IsNullOrEmpty(Model.SearchTextInContent)))
            {
                return;
            }
            // A call during a running search works as a stop: it cancels and returns, and the
            // running call's finally block then clears IsSearching.
            if (Model.IsSearching)
            {
                CancelCurrentSearch();
                Model.IsSearching = true;
                return;
            }
            // Old results are cleared before the new query's highlight and token are set up.
            Model.ClearResults();
            CancelCurrentSearch();
            Model.IsSearching = true;
            if (Model.FileItemsViewerModel != null)
            {
                Model.FileItemsViewerModel.FileListViewModel.FileExplorerSetting.HighlightText = Model.SearchTextInPath;
            }
            _searchCancellationTokenSource = new CancellationTokenSource();
            try
            {
                // The begin and loaded notifications bracket the search, but ChildrenLoaded is
                // skipped when the search is cancelled or throws.
                Model.FileItemsViewerModel?.FileListViewModel.FolderRootItem.ChildrenBeginLoad?.Invoke(this, EventArgs.Empty);
                await _searchManager.SearchAsync(_searchCancellationTokenSource.Token);
                Model.FileItemsViewerModel?.FileListViewModel.FolderRootItem.ChildrenLoaded?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                Model.IsSearching = false;
            }
        }

        /// <summary>
        /// Nulling the field after Dispose makes later calls do nothing, so it can be called
        /// freely.
        /// </summary>
        private void CancelCurrentSearch()
        {
            if (_searchCancellationTokenSource != null)
            {
                _searchCancellationTokenSource.Cancel();
                _searchCancellationTokenSource.Dispose();
                _searchCancellationTokenSource = null;
            }
        }

        protected override void OnUnloaded(RoutedEventArgs e)
        {
            // A background search stops when the control leaves the visual tree.
            CancelCurrentSearch();
            base.OnUnloaded(e);
        }
    }
}
