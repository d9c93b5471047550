/*
 * Presents one FileCopyTask to an Avalonia view as a ReactiveUI model: bindable counters, sizes,
 * paths, progress, button texts and a tree grid of the task's entries. BeginCopy starts the task
 * and a 500 ms timer. Timer ticks and the task's status event post UpdateStatus to the UI thread,
 * and UpdateStatus copies the task's state into the properties. When the task waits on name
 * conflicts, UserAction opens a summary or per-file conflict window and passes the user's choice
 * back through UpdateConflictAll or UpdateConflict. Pause, stop, restart and open-folder commands
 * act on the same CopyTask.
 */
using Avalonia.Controls;
using File.Base;
using Libs.UI;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Timers;

namespace File.Copy
{
    /// <summary>
    /// Each bindable property below notifies the view only when its value actually changes, through
    /// RaiseAndSetIfChanged; UpdateStatus reassigns all of them on every refresh, so unchanged
    /// values cost no redraw.
    /// </summary>
    public class CopyTaskModel : ReactiveObject
    {
        public FileCopyTask CopyTask { get; set; }

        /// <summary>
        /// File counters mirror the task's counters and are refreshed only by UpdateStatus.
        /// </summary>
        long _fileTotalCount = 0;
        public long FileTotalCount
        {
            get { return _fileTotalCount; }
            set
            {
                this.RaiseAndSetIfChanged(ref _fileTotalCount, value);
            }
        }
        long _fileCountCopied = 0;
        public long FileCountCopied
        {
            get { return _fileCountCopied; }
            set
            {
                this.RaiseAndSetIfChanged(ref _fileCountCopied, value);
            }
        }
        long _fileCountWithError = 0;
        public long FileCountWithError
        {
            get { return _fileCountWithError; }
            set
            {
                this.RaiseAndSetIfChanged(ref _fileCountWithError, value);
            }
        }
        /// <summary>
        /// Holds display text from FileUtils.GetFileSizeString, not a byte count, so it cannot be
        /// used in arithmetic.
        /// </summary>
        string _fileTotalSize = "0";
        public string FileTotalSize
        {
            get { return _fileTotalSize; }
            set
            {
                this.RaiseAndSetIfChanged(ref _fileTotalSize, value);
            }
        }
        string _fileSizeCopied = "0";
        public string FileSizeCopied
        {
            get { return _fileSizeCopied; }
            set
            {
                this.RaiseAndSetIfChanged(ref _fileSizeCopied, value);
            }
        }
        /// <summary>
        /// Whole percent of files finished, either copied or failed, computed in UpdateStatus.
        /// </summary>
        long _progress = 0;
        public long Progress
        {
            get { return _progress; }
            set
            {
                this.RaiseAndSetIfChanged(ref _progress, value);
            }
        }
        /// <summary>
        /// Set to null once the task has stopped, so no percentage is shown after the end.
        /// </summary>
        string _progressString;
        public string ProgressString
        {
            get { return _progressString; }
            set
            {
                this.RaiseAndSetIfChanged(ref _progressString, value);
            }
        }
        /// <summary>
        /// Only UpdateStatus writes this, through the private setter.
        /// </summary>
        private string _status = "";
        public string Status
        {
            get => _status;
            private set
            { this.RaiseAndSetIfChanged(ref _status, value); }
        }
        /// <summary>
        /// UpdateStatus appends one speed sample per refresh, so with the 500 ms timer this gains
        /// about two entries a second while the task runs.
        /// </summary>
        public ObservableCollection<long> BytesPerSecond = new ObservableCollection<long>();
        /// <summary>
        /// Left empty while the speed is zero, so no zero rate is shown.
        /// </summary>
        string _bytesPerSecondString = string.Empty;
        public string BytesPerSecondString
        {
            get => _bytesPerSecondString;
            set
            { this.RaiseAndSetIfChanged(ref _bytesPerSecondString , value); }
        }
        string _sourcePaths = string.Empty;
        public string SourcePaths
        {
            get => _sourcePaths;
            set
            { this.RaiseAndSetIfChanged(ref _sourcePaths, value); }
        }
        string _sourcePathsName = string.Empty;
        public string SourcePathsName
        {
            get => _sourcePathsName;
            set
            { this.RaiseAndSetIfChanged(ref _sourcePathsName, value); }
        }
        string _targetPath = string.Empty;
        public string TargetPath
        {
            get => _targetPath;
            set
            { this.RaiseAndSetIfChanged(ref _targetPath, value); }
        }
        string _targetPathName = string.Empty;
        public string TargetPathName
        {
            get => _targetPathName;
            set
            { this.RaiseAndSetIfChanged(ref _targetPathName, value); }
        }
        string _operation = string.Empty;
        public string Operation
        {
            get => _operation;
            set
            { this.RaiseAndSetIfChanged(ref _operation, value); }
        }
        /// <summary>
        /// Mirrors CopyTask.IsStoped as of the last refresh.
        /// </summary>
        bool _isStoped = false;
        public bool IsStoped
        {
            get { return _isStoped; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isStoped, value);
            }
        }
        /// <summary>
        /// Visible only for the Copy operation and enabled only when the task reports everything
        /// done; both are set in UpdateStatus.
        /// </summary>
        bool _isVerifyVisible = false;
        public bool IsVerifyVisible
        {
            get { return _isVerifyVisible; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isVerifyVisible, value);
            }
        }
        bool _isVerifyEnable = false;
        public bool IsVerifyEnable
        {
            get { return _isVerifyEnable; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isVerifyEnable, value);
            }
        }
        /// <summary>
        /// False for Delete, which has no target, so the view can hide the destination.
        /// </summary>
        bool _showTo = true;
        public bool ShowTo
        {
            get { return _showTo; }
            set
            {
                this.RaiseAndSetIfChanged(ref _showTo, value);
            }
        }
        string _currentFileName = string.Empty;
        public string CurrentFileName
        {
            get => _currentFileName;
            set
            { this.RaiseAndSetIfChanged(ref _currentFileName, value); }
        }
        long _currentFileSize = 0;
        public long CurrentFileSize
        {
            get { return _currentFileSize; }
            set
            {
                this.RaiseAndSetIfChanged(ref _currentFileSize, value);
            }
        }
        string _currentFilePath = string.Empty;
        public string CurrentFilePath
        {
            get => _currentFilePath;
            set
            { this.RaiseAndSetIfChanged(ref _currentFilePath, value); }
        }
        string _currentOperation = string.Empty;
        public string CurrentOperation
        {
            get => _currentOperation;
            set
            { this.RaiseAndSetIfChanged(ref _currentOperation, value); }
        }
        /// <summary>
        /// Shows the action the pause button will perform next; ExecutePause swaps it between Pause
        /// and Resume.
        /// </summary>
        string _pauseButtonText = Properties.Resource.Pause;
        public string PauseButtonText
        {
            get => _pauseButtonText;
            set
            { this.RaiseAndSetIfChanged(ref _pauseButtonText, value); }
        }
        /// <summary>
        /// Becomes the formatted CopyAgain text once the task stops, and BeginCopy resets it to
        /// Stop; ExecuteStop acts on the same state.
        /// </summary>
        string _stopButtonText = Properties.Resource.Stop;
        public string StopButtonText
        {
            get => _stopButtonText;
            set
            { this.RaiseAndSetIfChanged(ref _stopButtonText, value); }
        }
        private bool _isFullModel = true;
        public bool IsFullModel
        {
            get => _isFullModel;
            set
            { this.RaiseAndSetIfChanged(ref _isFullModel, value); }
        }
        private FileCopyStatus _copyStatus;
        /// <summary>
        /// The task's state for the list badge: the current entry's status while running.
        /// </summary>
        public FileCopyStatus CopyStatus
        {
            get => _copyStatus;
            set
            { this.RaiseAndSetIfChanged(ref _copyStatus, value); }
        }
        private bool _showDetail = false;
        public bool ShowDetail
        {
            get => _showDetail;
            set
            { this.RaiseAndSetIfChanged(ref _showDetail, value); }
        }

        /// <summary>
        /// Created by each BeginCopy call and stopped by UpdateStatus once the task has stopped.
        /// </summary>
        System.Timers.Timer _timer;
        /// <summary>
        /// At most one summary window and one per-file conflict window exist at a time; each field
        /// is reset to null when its window closes.
        /// </summary>
        ConflictSummaryWindow? _conflictSummaryWindow;
        ConflictWindow? _conflictWindow;
        /// <summary>
        /// Guards the two conflict window fields, which UserAction and the windows' Closing
        /// handlers both read and write.
        /// </summary>
        private readonly object _lockConflict = new object();

        /// <summary>
        /// Not written to JSON; it is a view setting built by InitTextTrimming from the first
        /// source path.
        /// </summary>
        [JsonIgnore]
        public Avalonia.Media.TextTrimming TextTrimming { get; set; }

        public CopyTaskModel()
        {

            // Created here so the event handlers below can be attached before BeginCopy starts the
            // task.
            CopyTask = new FileCopyTask();
            // Status changes refresh the view at once, not just on the next timer tick, and the
            // detail tree is built again with every entry and its final status.
            CopyTask.CopyTaskStatusChanged += (s, e) =>
            {
                // Posted to the UI thread because the handler updates bound properties and
                // replaces the grid source.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    UpdateStatus();
                    CreateFilesCopyDetail(CopyTask.RootEntry.Children);
                });
            };
            // Rebuilds the grid once the task has built its entry tree, so the new entries appear
            // before any status change.
            CopyTask.BuildPathDone += (s, e) =>
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() => CreateFilesCopyDetail(CopyTask.RootEntry.Children));
            };

            // Design-time preview only: it fills the properties and the entry tree with sample
            // values so the layout can be seen in the designer.
            if (Avalonia.Controls.Design.IsDesignMode)
            {
                ShowDetail = true;
                SourcePathsName   = "GitHubProtocolHandler";
                SourcePaths = @"D:\Program Files (x86)\Microsoft Visual Studio\Shared\GitHubProtocolHandler";
                TargetPath = @"D:\Program Files (x86)\Microsoft Visual Studio\Shared\GitHubProtocolHandler";
                TargetPathName = @"GitHubProtocolHandler";
                CurrentFileName = @"GitHubProtocolHandler";
                CurrentFilePath = @"D:\Program Files (x86)\Microsoft Visual Studio\Shared\GitHubProtocolHandler";
                FileCountWithError = 2222;
                FileCountCopied = 3333;
                FileTotalCount = 4444;

                var entry1 = new FileCopyEntry() { Source = "d:\\test.txt", Target = "d:\\aaa\\test.txt" };
                entry1.Children.Add(new FileCopyEntry() { Source = "d:\\test.txt", Target = "d:\\aaa\\test.txt" });
                entry1.Children.Add(new FileCopyEntry() { Source = "d:\\test.txt", Target = "d:\\aaa\\test.txt" });
                entry1.Children.Add(new FileCopyEntry() { Source = "d:\\test.txt", Target = "d:\\aaa\\test.txt" });
                CopyTask.RootEntry.Children.Add(entry1);
                CopyTask.RootEntry.Children.Add(new FileCopyEntry() { Source = "d:\\test.txt", Target = "d:\\aaa\\test.txt" });
                CopyTask.RootEntry.Children.Add(new FileCopyEntry() { Source = "d:\\test.txt", Target = "d:\\aaa\\test.txt" });
                CopyTask.RootEntry.Children.Add(new FileCopyEntry() { Source = "d:\\test.txt", Target = "d:\\aaa\\test.txt" });


                Operation = "拷贝";
            }
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the refresh is posted to
        /// the UI thread and not run here.
        /// </summary>
        private void _timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(UpdateStatus);
        }

        /// <summary>
        /// Posted to the UI thread by the timer and by CopyTaskStatusChanged, so bound properties
        /// change there. It copies the task state into the bindable properties, and a stopped task
        /// overrides several of them.
        /// </summary>
        private void UpdateStatus()
        {
            // With no current entry, the name, size and path fall back to empty or zero.
            CurrentFileName = Path.GetFileName(CopyTask.CurrentFileCopyEntry?.Source ?? "");
            CurrentFileSize = CopyTask.CurrentFileCopyEntry?.FileSize ?? 0;
            CurrentFilePath = CopyTask.CurrentFileCopyEntry?.Source ?? "";
            // Turns the current entry's status enum into localized text; a null status or a
            // non-string result gives an empty string.
            CurrentOperation = EnumToLocalizedStringConverter.Instance.Convert(CopyTask.CurrentFileCopyEntry?.Status, this.CurrentOperation.GetType(), null, System.Globalization.CultureInfo.CurrentCulture) as string ?? "";
            // A stopped task reports UserAbort if the user stopped it, otherwise Error if any file
            // failed, otherwise Completed. A running task reports WaitUserAction while it waits on
            // conflicts, otherwise the current entry's status, or None with no entry.
            CopyStatus = CopyTask.IsStoped
                ? (CopyTask.IsUserStop ? FileCopyStatus.UserAbort : CopyTask.HasError ? FileCopyStatus.Error : FileCopyStatus.Completed)
                : CopyTask.WaitUserAction ? FileCopyStatus.WaitUserAction : CopyTask.CurrentFileCopyEntry?.Status ?? FileCopyStatus.None;

            // After the stop, clears the current-file fields set just above so no stale file is
            // shown.
            if (CopyTask.IsStoped)
            {
                CurrentOperation = "";
                CurrentFileName = "";
                CurrentFileSize = 0;
                CurrentFilePath = "";
            }

            BytesPerSecond.Add(CopyTask.BytesPerSecond);
            // A zero speed gives an empty string, not a zero rate.
            if (CopyTask.BytesPerSecond == 0)
            {
                this.BytesPerSecondString = string.Empty;
            }
            else
            {
                this.BytesPerSecondString = FileUtils.GetFileSizeString(CopyTask.BytesPerSecond) + "/s";
            }

            FileCountWithError = CopyTask.FileCountWithError;
            FileCountCopied = CopyTask.FileCountCopied;
            FileTotalCount = CopyTask.FileTotalCount;
            FileSizeCopied = FileUtils.GetFileSizeString(CopyTask.FileSizeCopied);
            FileTotalSize = FileUtils.GetFileSizeString(CopyTask.FileTotalSize);

            // The fully qualified File.Copy.Operation is needed because the model's own Operation
            // string property hides the enum name here.
            ShowTo = CopyTask.Option.Operation != File.Copy.Operation.Delete;

            Operation = EnumToLocalizedStringConverter.Instance.Convert(CopyTask.Option.Operation, Operation.GetType(), null, System.Globalization.CultureInfo.CurrentCulture) as string ?? "";

            // Once stopped, the stop button turns into a restart button naming the operation, and
            // the timer stops; status events still trigger refreshes through the constructor
            // handler.
            if (CopyTask.IsStoped)
            {
                StopButtonText = string.Format(Properties.Resource.CopyAgain, Operation);
                _timer?.Stop();

            }
            IsStoped = CopyTask.IsStoped;
            IsVerifyVisible = CopyTask.Option.Operation == File.Copy.Operation.Copy;
            IsVerifyEnable = CopyTask.IsEverythingDone;
            // Failed files count as finished. Example: 30 copied, 5 failed, 70 total gives 35 *
            // 100 / 70 = 50. Integer division truncates, so 1 of 3 gives 33. A zero total gives 0
            // and avoids division by zero.
            Progress = CopyTask.FileTotalCount > 0 ? (int)((CopyTask.FileCountCopied + CopyTask.FileCountWithError) * 100 / CopyTask.FileTotalCount) : 0;
            ProgressString = $"{Progress} %";
            if (CopyTask.IsStoped)
            {
                ProgressString = null;
            }
            // Looks up a resource named "Status.Operation." plus the enum name and falls back to
            // the bare enum name when no resource exists. Stopped and paused states then override
            // it.
            Status = Properties.Resource.ResourceManager.GetString("Status.Operation." + CopyTask.Option.Operation.ToString()) ?? CopyTask.Option.Operation.ToString();
            if (CopyTask.IsStoped)
            {
                Status = Properties.Resource.Complete;
            }
            else if (CopyTask.IsUserPause)
            {
                Status = Properties.Resource.Paused;
            }
            // Runs on every refresh, so a pending conflict is checked at least every timer tick.
            UserAction();
        }

        /// <summary>
        /// Does nothing unless the task is waiting for the user. It runs again on every refresh
        /// while the wait lasts, so its window fields keep later calls from opening duplicate
        /// windows.
        /// </summary>
        private void UserAction()
        {
            if (!CopyTask.WaitUserAction)
                return;
            // Queued on the UI thread, not run inline, so the window handling starts after the
            // current refresh has finished.
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                lock (_lockConflict)
                {
                    // Until a choice applies to all conflicts, the user first sees the summary
                    // window. Later calls while it is open only update its file count.
                    if (!CopyTask.Option.ConflictOperationForAll.HasValue)
                    {
                        if (_conflictSummaryWindow == null)
                        {
                            _conflictSummaryWindow = new ConflictSummaryWindow();
                            _conflictSummaryWindow.Model.FileCount = CopyTask.WaitUserActionFiles.Count;
                            // Only an OK close stores the chosen operation for all conflicts and
                            // applies it. Either way the field is cleared, so the next wait can
                            // open a new window.
                            _conflictSummaryWindow.Closing += (object? sender, WindowClosingEventArgs e) =>
                            {
                                if (_conflictSummaryWindow.IsOK)
                                {
                                    CopyTask.Option.ConflictOperationForAll = _conflictSummaryWindow.Model.ConflictOperationType;
                                    CopyTask.UpdateConflictAll();
                                }
                                lock (_lockConflict)
                                {
                                    _conflictSummaryWindow = null;
                                }
                            };
                            _conflictSummaryWindow.Show();
                            return;
                        }
                        else
                        {
                            _conflictSummaryWindow.Model.FileCount = CopyTask.WaitUserActionFiles.Count;
                            return;
                        }
                    };
                    // Customize means the user decides per file: the conflict window lists each
                    // waiting entry, and on OK the edited entries go back through UpdateConflict.
                    if (CopyTask.Option.ConflictOperationForAll == ConflictOperationType.Customize)
                    {
                        if (_conflictWindow == null)
                        {
                            _conflictWindow = new ConflictWindow();
                            // The list is filled only when the window is created; calls made while
                            // it is open add nothing.
                            foreach (var entry in CopyTask.WaitUserActionFiles)
                            {
                                _conflictWindow.conflictView.Model?.ConflictFileEntries.Add(new ConflictFileEntry(entry));
                            }
                            // As with the summary window, a close without OK changes nothing in
                            // the task, and the field is cleared so a later refresh can open the
                            // window again.
                            _conflictWindow.Closing += (object? sender, WindowClosingEventArgs e) =>
                            {
                                if (_conflictWindow.IsOK)
                                    CopyTask.UpdateConflict(_conflictWindow.conflictView?.Model?.GetFileCopyEntries());
                                lock (_lockConflict)
                                {
                                    _conflictWindow = null;
                                }
                            };
                            _conflictWindow.Show();
                        }
                    }
                    else
                    {
                        // A concrete choice for all conflicts already exists, so newly waiting
                        // files are resolved with it and no window is shown.
                        CopyTask.UpdateConflictAll();
                    }
                }
            });
        }


        /// <summary>
        /// Must run before the timer or UserAction are used, since it creates _timer. Calling it
        /// again, as a restart does, creates a new timer.
        /// </summary>
        public void BeginCopy(FileCopyOption fileCopyOption)
        {
            // 500 ms period with AutoReset, so ticks repeat until UpdateStatus stops the timer
            // when the task ends.
            _timer = new System.Timers.Timer(500);
            _timer.AutoReset = true;
            _timer.Elapsed += _timer_Elapsed;
            // The timer is not started in the designer, so previews show only the static sample
            // values.
            if (!Avalonia.Controls.Design.IsDesignMode)
                _timer.Start();
            // Resets the text after a previous stop turned it into the restart label.
            StopButtonText = Properties.Resource.Stop;
            CopyTask.BeginCopy(fileCopyOption);

            // Builds the grid from whatever entries exist right after the start; BuildPathDone and
            // status changes rebuild it later.
            CreateFilesCopyDetail(CopyTask.RootEntry.Children);

            InitTextTrimming(fileCopyOption);
            // One source shows its full path and name. Several show the first name formatted with
            // the count and the first path followed by an ellipsis. With no sources, neither
            // branch runs and the previous values stay.
            if (fileCopyOption.Source.Count == 1)
            {
                SourcePaths = fileCopyOption.Source[0];
                SourcePathsName = Path.GetFileName(fileCopyOption.Source[0]);
            }
            if (fileCopyOption.Source.Count > 1)
            {
                var firstName = Path.GetFileName(fileCopyOption.Source[0]);
                SourcePathsName = string.Format(Properties.Resource.SourcePathsName, firstName, fileCopyOption.Source.Count);
                SourcePaths = fileCopyOption.Source[0] + " ...";
            }
            TargetPath =fileCopyOption.Target;
            // Path.GetFileName returns an empty string when the target ends in a directory
            // separator, so the name can be empty.
            TargetPathName = Path.GetFileName(fileCopyOption.Target);
            UpdateStatus();
        }


        /// <summary>
        /// Chooses how many leading characters of a path stay visible when the view trims it,
        /// aiming to keep the root and first folder.
        /// </summary>
        private void InitTextTrimming(FileCopyOption fileCopyOption)
        {
            var firstPath = fileCopyOption.Source.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(firstPath))
            {
                // If the first separator is in the first five characters, as after a drive letter
                // or a leading root, the next separator is used. Example with backslash
                // separators: "C:\Users\me\a.txt" finds 2, then 8, so 8 characters stay.
                var index = firstPath.IndexOf(Path.DirectorySeparatorChar);

                if (index >= 0 && index < 5)
                {
                    index = firstPath.IndexOf(Path.DirectorySeparatorChar, index + 1);
                }
                // No further separator, or one past position 15, falls back to a fixed prefix of 8
                // characters.
                if (index > 15 || index < 0)
                {
                    index = 8;
                }

                TextTrimming = new Avalonia.Media.TextLeadingPrefixTrimming("…", index);
            }
        }

        /// <summary>
        /// Toggles pause. The button text is set to the action that the next click will perform.
        /// </summary>
        public void ExecutePause()
        {
            if (CopyTask!= null)
            {
                if (CopyTask.IsUserPause)
                {
                    CopyTask.Resume();
                    PauseButtonText = Properties.Resource.Pause;
                }
                else
                {
                    PauseButtonText = Properties.Resource.Resume;
                    CopyTask.Pause();
                }
            }
        }

        public void ExecuteVerify()
        {
        }

        /// <summary>
        /// On a stopped task the button acts as restart: it clears the task and begins again with
        /// the same option object. Otherwise it requests a stop.
        /// </summary>
        public void ExecuteStop()
        {
            if (CopyTask.IsStoped)
            {
                CopyTask.Clear();
                BeginCopy(CopyTask.Option);
            }
            else
                CopyTask?.Stop();
        }
        /// <summary>
        /// Requests a stop without the restart branch of ExecuteStop.
        /// </summary>
        public void Stop()
        {
            CopyTask?.Stop();
        }

        public void ExecuteSkip()
        {
        }

        public void OpenCurrentFolder(string path)
        {

            FolderUtils.OpenFolder(path, false);
        }


        public void OpenSourceFolder()
        {
            // Opens only the first source; an empty source list does nothing.
            if (CopyTask.Option.Source.Count > 0)
            {
                FolderUtils.OpenFolder(CopyTask.Option.Source[0], false);
            }
        }


        public void OpenTargetFolder()
        {
            FolderUtils.OpenFolder(CopyTask.Option.Target, false);
        }


        /// <summary>
        /// Not written to JSON; it is replaced as a whole by each CreateFilesCopyDetail call.
        /// </summary>
        HierarchicalTreeDataGridSource<FileCopyEntry> _filesCopyDetail;
        [JsonIgnore]
        public HierarchicalTreeDataGridSource<FileCopyEntry> FilesCopyDetail
        {
            get => _filesCopyDetail;
            set { this.RaiseAndSetIfChanged(ref _filesCopyDetail, value); }
        }

        /// <summary>
        /// Builds a fresh hierarchical grid source over the given entries and replaces the previous
        /// one. It runs at start, after path building and on each status change.
        /// </summary>
        private void CreateFilesCopyDetail(SynchronizedCollection<FileCopyEntry> items)
        {
            // One options object per column kind, shared by the columns, turns off user sorting so
            // rows keep the task's order.
            var textOptions1 = new Avalonia.Controls.Models.TreeDataGrid.TextColumnOptions<FileCopyEntry>();
            textOptions1.CanUserSortColumn = false;
            var templateOptions = new Avalonia.Controls.Models.TreeDataGrid.TemplateColumnOptions<FileCopyEntry>();
            templateOptions.CanUserSortColumn = false;

            // The first column expands rows through each entry's Children, so nested entries show
            // as a tree under their parent.
            var model = new HierarchicalTreeDataGridSource<FileCopyEntry>(items)
            {
                Columns =
                {
                    new Avalonia.Controls.Models.TreeDataGrid.HierarchicalExpanderColumn<FileCopyEntry>(
                        new Avalonia.Controls.Models.TreeDataGrid.TextColumn<FileCopyEntry, string>(Properties.Resource.FileName, x => x.Name ?? string.Empty, options: textOptions1,width:new GridLength(200)),
                        childSelector: (FileCopyEntry vm) => { return vm.Children; }),
                    new Avalonia.Controls.Models.TreeDataGrid.TextColumn<FileCopyEntry, string>(Properties.Resource.SourcePathColumn, x => x.Source ?? string.Empty, options:textOptions1, width:new GridLength(250)),
                    new Avalonia.Controls.Models.TreeDataGrid.TextColumn<FileCopyEntry, string>(Properties.Resource.TargetPathColumn, x => x.Target ?? string.Empty, options:textOptions1, width:new GridLength(250)),
                    new Avalonia.Controls.Models.TreeDataGrid.TemplateColumn<FileCopyEntry>(Properties.Resource.StatusColumn,
                        new Avalonia.Controls.Templates.FuncDataTemplate<FileCopyEntry>(
                            (item, ns) =>
                            {
                                // Status cell: both the text and the colour bind to the row's
                                // Status, through the localizing converter and a foreground
                                // converter, so the cell updates when an entry's status changes.
                                return new Border
                                {
                                    CornerRadius = new Avalonia.CornerRadius(3),
                                    Padding = new Avalonia.Thickness(6, 2),
                                    Child = new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Avalonia.Data.Binding($"Status") { Converter = EnumToLocalizedStringConverter.Instance },
                                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                                        VerticalAlignment= Avalonia.Layout.VerticalAlignment.Center,
                                        [!TextBlock.ForegroundProperty] = new Avalonia.Data.Binding($"Status") { Converter = new StatusToForegroundConverter() }
                                    },
                                };
                            },
                            supportsRecycling: false),
                        options: templateOptions,
                        width: new GridLength(100)
                    ),
                    new Avalonia.Controls.Models.TreeDataGrid.TemplateColumn<FileCopyEntry>(Properties.Resource.Size,
                        new Avalonia.Controls.Templates.FuncDataTemplate<FileCopyEntry>(
                            (item, ns) =>
                            {
                                // Size cell binds FileSize through FileSizeConverter to readable
                                // size text.
                                return new TextBlock
                                {
                                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                                    [!TextBlock.TextProperty] = new Avalonia.Data.Binding($"FileSize") { Converter = new FileSizeConverter() }
                                };
                            },
                            supportsRecycling: false),
                        options: templateOptions,
                        width: new GridLength(100)
                        ),
                    new Avalonia.Controls.Models.TreeDataGrid.TemplateColumn<FileCopyEntry>(Properties.Resource.ErrorMessage,
                        new Avalonia.Controls.Templates.FuncDataTemplate<FileCopyEntry>(
                            (item, ns) =>
                            {
                                // Error cell shows ErrorMessage and repeats it as a tooltip; its
                                // star width takes the remaining grid width, so long messages can
                                // still be read when cut off.
                                return new TextBlock
                                {
                                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                                    [!TextBlock.TextProperty] = new Avalonia.Data.Binding($"ErrorMessage"),
                                    [!ToolTip.TipProperty ]= new Avalonia.Data.Binding($"ErrorMessage") , 
                                };
                            },
                            supportsRecycling: false),
                         options: templateOptions,
                        width: new GridLength(1, GridUnitType.Star)
                       ),
                }
            };

            FilesCopyDetail = model;
            // Allows selecting several rows at once; the selection handler is attached to each new
            // source because the old source is discarded.
            FilesCopyDetail.RowSelection.SingleSelect = false;
            FilesCopyDetail.RowSelection.SelectionChanged += SelectionChanged;
        }

        private void SelectionChanged(object? sender, Avalonia.Controls.Selection.TreeSelectionModelSelectionChangedEventArgs<FileCopyEntry> e)
        {
        }
    }
}
