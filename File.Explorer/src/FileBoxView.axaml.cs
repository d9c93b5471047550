/*
 * Backs a drop box that collects file paths dropped onto it into the view model's Files list and
 * shows them in the fileImages control. Model follows the DataContext, and drag enter and leave
 * toggle the view model's IsDragOver flag for the highlight. After loading, a DragDropManager lets
 * the shown files be dragged out again, and Clear empties both the model list and the image
 * control.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using System;
using System.Linq;

namespace File.Explorer
{
    /// <summary>
    /// 顯示檔案列表框
    /// </summary>
    public partial class FileBoxView : UserControl
    {
        public FileBoxViewModel? Model { get; set; }

        /// <summary>
        /// 滑鼠拖放管理員
        /// </summary>
        protected DragDropManager? DragDropManager { get; set; }


        /// <summary>
        /// 初始化 <see cref="FileBoxView"/> 類別的新執行個體。
        /// </summary>
        public FileBoxView()
        {
            // In the designer a sample view model with a fixed path is set, so the control has
            // data to preview.
            if (Avalonia.Controls.Design.IsDesignMode)
            {
                Avalonia.Controls.Design.SetDataContext(this, new FileBoxViewModel(new Model.FileExplorerSetting() {FullPath ="d:\\" }));
            }
            // Subscribed before InitializeComponent, so a DataContext assigned while the XAML
            // loads still updates Model.
            this.DataContextChanged += FileBoxView_DataContextChanged;
            InitializeComponent();
            this.Unloaded += (s, e) => {
                this.DragDropManager?.Dispose();
                this.DragDropManager = null;
            };
            this.Loaded += FileBoxView_Loaded;
        }

        private void FileBoxView_Loaded(object? sender, RoutedEventArgs e)
        {
            // The manager is created on Loaded when none exists; Unloaded disposes and clears it,
            // so the next Loaded creates a new one.
            if (this.DragDropManager == null)
            {
                this.DragDropManager = new DragDropManager();
                this.DragDropManager.AttachDrapDrop(this, false);
                // When a drag starts from this control, the items carried are the list currently
                // held by fileImages, not Model.Files.
                this.DragDropManager.GetFileItems = (s) =>
                {
                    return this.fileImages.FileList;
                };
            }
        }

        private void FileBoxView_DataContextChanged(object? sender, EventArgs e)
        {
            this.Model = this.DataContext as FileBoxViewModel;
        }

        /// <summary>
        /// 拖曳放下顯示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Panel_DropEvent(object? sender, DragEventArgs e)
        {
            //解除拖曳高亮框
            if (this.Model == null)
            {
                // Without a view model the drop is ignored and nothing is added.
                return;
            }
            // The highlight is cleared first, so it goes away even when the drop carries no files.
            this.Model.IsDragOver = false;

            //如果是檔案類型
            if (e.DataTransfer.TryGetFiles() is { } files)
            {
                //加入路徑列表
                foreach (var file in files)
                {
                    // Duplicates are skipped by exact local path string with case-sensitive
                    // comparison, so dropping the same file twice keeps one entry.
                    if (!this.Model.Files.Contains(file.Path.LocalPath))
                    {
                        // After the loop the image control gets a new copy of the whole list, not
                        // just the added paths.
                        this.Model.Files.Add(file.Path.LocalPath);
                    }
                }
                //更新圖片
                this.fileImages.SetFileList(this.Model.Files.ToList());
            }
        }

        /// <summary>
        /// 拖曳進入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDragOver(object? sender, DragEventArgs e)
        {
            if (this.Model != null)
            {
                // A null Model leaves the highlight untouched.
                this.Model.IsDragOver = true;
            }
        }

        /// <summary>
        /// 拖曳離開
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDragLeave(object? sender, DragEventArgs e)
        {
            if (this.Model != null)
            {
                this.Model.IsDragOver = false;
            }
        }

        /// <summary>
        /// 清除檔案列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Clear_Click(object? sender, RoutedEventArgs e)
        {
            // Both are cleared because fileImages holds its own copy of the paths, made with
            // ToList on drop.
            this.Model?.Files.Clear();
            this.fileImages.Clear();
        }
    }
}
