using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using File.Base;
using File.Copy;
using File.Model;
using IconPacks.Avalonia.PhosphorIcons;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using Vanara.PInvoke;

namespace File.Explorer
{
    /// <summary>
    /// Drags selected paths out of a control and handles files dropped onto it. Only one item is
    /// marked as drag-over at a time, and that mark is cleared 100 ms after the pointer leaves it.
    /// </summary>
    public class DragDropManager
    {
        private DropOverlay _dropOverlay;
        private Timer _dragOverTimer;
        private DragableItem _currentDragOverItem = null;
        private const int DragOverDelayMs = 100;

        public TopLevel TopLevelWindow { get; set; }
        public Func<Control, List<string>> GetFileItems { get; set; }
        public Control Control { get; set; }
        public DragDropEffects DragDropEffects { get; set; } = DragDropEffects.Move | DragDropEffects.Copy;
        public CanDrag CanDrag { get; set; }
        public BeforeDrop BeforeDrop { get; set; }
        public GetDropFullPath GetDropFullPath { get; set; }
        /// <summary>
        /// Called when a drag out of the control has ended, wherever it was dropped.
        /// </summary>
        public Action? DragEnded { get; set; }

        private Point? _pointPressed = null;

        public DragDropManager()
        {
            _dropOverlay = new DropOverlay();
        }
        public void Dispose()
        {
            _dropOverlay?.Close();
            _dragOverTimer?.Dispose();
            _dragOverTimer = null;
            // The control may be loaded again with a new manager, so this one lets go of it.
            if (Control != null)
            {
                Control.PointerMoved -= OnPointerMoved;
                Control.PointerReleased -= OnPointerReleased;
                Control.PointerPressed -= OnPointerPressed;
                DragDrop.RemoveDropHandler(Control, OnDropFile);
                DragDrop.RemoveDragEnterHandler(Control, OnDragEnter);
                DragDrop.RemoveDragLeaveHandler(Control, OnDragLeave);
                DragDrop.RemoveDragOverHandler(Control, OnDragOver);
            }
        }

        /// <summary>
        /// With AddHander false, only dragging out is wired up: the control allows drops, but no
        /// drop, enter, leave or over handlers are added.
        /// </summary>
        public void AttachDrapDrop(Control control, bool AddHander = true)
        {
            Control = control;
            DragDrop.SetAllowDrop(control, true);
            control.PointerMoved += OnPointerMoved;
            control.PointerReleased += OnPointerReleased;
            control.PointerPressed += OnPointerPressed;
            if (AddHander)
            {
                DragDrop.AddDropHandler(control, OnDropFile);
                DragDrop.AddDragEnterHandler(control, OnDragEnter);
                DragDrop.AddDragLeaveHandler(control, OnDragLeave);
                DragDrop.AddDragOverHandler(control, OnDragOver);
            }
        }
        
        private void OnPointerPressed(object? sender, PointerEventArgs e)
        {
            _pointPressed = null;
        }

        private void OnPointerReleased(object? sender, PointerEventArgs e)
        {
            _pointPressed = null;
        }

        /// <summary>
        /// 设置拖放悬停状态（带延迟隐藏）
        /// </summary>
        private void SetIsDragOverWithDelay(DragableItem item, bool isOver)
        {
            if (item == null) return;
            if (isOver)
            {
                // 进入目标项
                _dragOverTimer?.Dispose();
                _dragOverTimer = null;

                // 设置当前项为拖放悬停状态
                if (_currentDragOverItem != null && _currentDragOverItem != item)
                {
                    // Only the latest item keeps the drag-over mark.
                    _currentDragOverItem.IsDragOver = false;
                }

                _currentDragOverItem = item;
                item.IsDragOver = true;
            }
            else
            {
                // 离开目标项 - 添加延迟
                if (_currentDragOverItem != item) return;

                _dragOverTimer?.Dispose();
                // Hiding is delayed by 100 ms. A drag-over on any item within that time disposes
                // this timer and keeps the mark, so moving across child elements does not flicker.
                _dragOverTimer = new Timer(_ =>
                {
                    if (_currentDragOverItem != null)
                    {
                        _currentDragOverItem.IsDragOver = false;
                        _currentDragOverItem = null;
                    }
                    _dragOverTimer?.Dispose();
                    _dragOverTimer = null;
                }, null, DragOverDelayMs, Timeout.Infinite);
            }
        }

        // 开始拖放操作
        private bool _canBeginDrag = true;
        /// <summary>
        /// A drag starts only once per left-button hold. The first move with the button down only
        /// records the anchor, because press and release both clear it.
        /// </summary>
        private async void OnPointerMoved(object? sender, PointerEventArgs e)
        {
            if(e.GetCurrentPoint(sender as Control).Properties.IsLeftButtonPressed==false)
            {
                _canBeginDrag = true;
                return;
            }

            if (!_pointPressed.HasValue)
            {
                _pointPressed = e.GetPosition(Control);
                return;
            }

            if (GetFileItems == null || Control == null) return;            
            if (!_canBeginDrag) return;

            // 仅当按下拖动超过一定阈值时才启动拖放
            if (_pointPressed.HasValue)
            {
                var currentPoint = e.GetPosition(Control);
                // The pointer must move at least 10 units on either axis from the anchor. For
                // example, from (100,100) to (112,100) starts a drag, but (105,108) does not.
                if (Math.Abs(currentPoint.X - _pointPressed.Value.X) < 10 && Math.Abs(currentPoint.Y - _pointPressed.Value.Y) < 10)
                {
                    return;
                }
            }

            if (CanDrag!=null)
            {
                if (!CanDrag.Invoke(sender, e)) return;
            }

            // This is cleared before the selection is read, so an empty selection does not retry
            // until a move arrives with the left button up.
            _canBeginDrag = false;

            var selectedFiles = GetFileItems.Invoke(Control);
            if (selectedFiles == null || selectedFiles.Count == 0) return;


            _dropOverlay?.SetFileList(selectedFiles);
            _dropOverlay?.Show();

            // Every 100 ms the overlay is placed at the cursor position, shifted down by the
            // system cursor height, so it sits just below the pointer.
            var timer = new Timer(_ =>
            {
                if (Vanara.PInvoke.User32.GetCursorPos(out var cursorPosition))
                {
                    var nHeight=Vanara.PInvoke.User32.GetSystemMetrics(Vanara.PInvoke.User32.SystemMetric.SM_CYCURSOR);
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        if(_dropOverlay!=null)
                        {
                            _dropOverlay.Position = new PixelPoint(cursorPosition.x, cursorPosition.y + nHeight);
                        }
                    });
                }
            }, null, DragOverDelayMs, DragOverDelayMs);

            await BeginDragFile(e, selectedFiles, DragDropEffects);

            timer.Dispose();
            _dropOverlay?.Hide();
            DragEnded?.Invoke();

            _pointPressed = null;
        }

        // 开始执行拖拽
        protected async Task<bool> BeginDragFile(PointerEventArgs e, List<string> selectedFiles, DragDropEffects effects = DragDropEffects.Copy)
        {
            // Paths that are neither an existing folder nor an existing file are skipped, and so
            // are items the storage provider cannot resolve.
            var dataObject = new DataTransfer();
            var files = new List<IStorageItem>();
            var storage = GlobalParam.Instance.WindowMain?.StorageProvider;
            if (storage == null)
            {
                Logger.Error($"StorageProvider == null");
                return false;
            }
            foreach (var f in selectedFiles)
            {
                if (Directory.Exists(f))
                {
                    var s = await storage.TryGetFolderFromPathAsync(f);
                    if (s != null)
                    {
                        files.Add(s);
                    }
                }
                else if (System.IO.File.Exists(f))
                {
                    var x = await storage.TryGetFileFromPathAsync(f);
                    if (x != null)
                    {
                        files.Add(x);
                    }
                }
            }

            // 创建数据对象
            foreach (var f in files)
            {
                var ds = new DataTransferItem();
                ds.SetFile(f);
                dataObject.Add(ds);
            }
            
            // 执行拖动操作
            await DragDrop.DoDragDropAsync(e, dataObject, effects);
            return true;
        }

        // 处理拖入的文件
        public void OnDropFile(object? sender, DragEventArgs e)
        {
            // BeforeDrop can veto a drop before the event is marked handled.
            if (BeforeDrop != null)
            {
                if (!BeforeDrop.Invoke(sender, e)) return;
            }

            if (!e.DataTransfer.Contains(DataFormat.File)) return;
            e.Handled = true;
            var files = e.DataTransfer.TryGetFiles();
            if (files == null) return;

            string targetPath = "";
            // The drop target is taken from the data context of the element under the pointer.
            // When that gives no path, GetDropFullPath supplies one.
            var target = (e.Source as Control)?.DataContext as DragableItem;
            if (target != null)
            {
                targetPath = target.GetFullPath();
                SetIsDragOverWithDelay(target, false);
            }
            if (string.IsNullOrEmpty(targetPath))
            {
                if(GetDropFullPath!=null)
                {
                    targetPath = GetDropFullPath.Invoke(sender, e);
                }
            }
            if (string.IsNullOrEmpty(targetPath))
            {
                return;
            }

            // Dropped items without a local path are discarded, and an empty result ends the drop
            // with no menu.
            var filePaths = files.Select(f => f.TryGetLocalPath()).Where(s => !string.IsNullOrEmpty(s)).ToList();
            if (filePaths == null || filePaths?.Count==0) return;

            // Nothing is copied or moved until the user picks a menu entry.
            ShowDropContextMenu(e, filePaths!, targetPath);
        }

        private void ShowDropContextMenu(DragEventArgs e, List<string> filePaths, string targetPath)
        {
            // 显示快捷菜单让用户选择操作
            var menu = new ContextMenu();

            var copyItem = new MenuItem
            {
                Header = Properties.Resource.DragDrop_Copy,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.CopySimpleLight },
            };
            copyItem.Click += (s, args) =>
            {
                FileOperation.CopyMove(filePaths, targetPath, false);
            };
            menu.Items.Add(copyItem);

            var moveItem = new MenuItem
            {
                Header = Properties.Resource.DragDrop_Move,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.ArrowBendUpRightLight },
            };
            moveItem.Click += (s, args) =>
            {
                FileOperation.CopyMove(filePaths, targetPath, true);
            };
            menu.Items.Add(moveItem);


            var shortcutItem = new MenuItem
            {
                Header = Properties.Resource.DragDrop_CreateShortcut,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.LinkLight },
            };
            shortcutItem.Click += (s, args) =>
            {
                CreateShortcuts(filePaths, targetPath);
            };
            menu.Items.Add(shortcutItem);

            menu.Items.Add(new Separator());

            // Cancel has no handler, so choosing it or dismissing the menu leaves the files
            // untouched.
            var cancelItem = new MenuItem
            {
                Header = Properties.Resource.DragDrop_Cancel,
                Icon = new PackIconPhosphorIcons() { Kind = PackIconPhosphorIconsKind.HandLight },
            };
            menu.Items.Add(cancelItem);

            menu.Open(Control);
        }
        // 创建快捷方式
        private void CreateShortcuts(List<string> sourceFiles, string targetPath)
        {
            try
            {
                // The shortcut is named after the source without its extension. For example,
                // C:\a\report.txt dropped on D:\b gives D:\b\report.lnk. One failure stops the
                // remaining files, because the try wraps the whole loop.
                foreach (var file in sourceFiles)
                {
                    var name = File.Base.FileUtils.GetFileNameWithoutExtension(file);
                    var path = Path.Combine(targetPath, name + ".lnk");
                    Shell32Interop.CreateLnk(file, path);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"创建快捷方式失败: {ex.Message}");
            }
        }

        // 处理拖动经过事件
        public void OnDragOver(object? sender, DragEventArgs e)
        {
            e.Handled = true;
            // Non-file drags show no effect. Over an element without a DragableItem, the effect is
            // left as it was.
            if (!e.DataTransfer.Contains(DataFormat.File))
            {
                e.DragEffects = DragDropEffects.None;
                return;
            }
            var target = (e.Source as Control)?.DataContext as DragableItem;
            if (target == null) return;

            e.DragEffects = target.GetDropEffect();
            // 设置目标项为拖放悬停状态
            SetIsDragOverWithDelay(target, true);
        }
        public void OnDragEnter(object? sender, DragEventArgs e)
        {

        }
        public void OnDragLeave(object? sender, DragEventArgs e)
        {
            // Only file drags clear the drag-over mark on leave.
            if (!e.DataTransfer.Contains(DataFormat.File))
            {
                return;
            }

            var target = (e.Source as Control)?.DataContext as DragableItem;
            if (target == null) return;

            SetIsDragOverWithDelay(target, false);
            e.Handled = true;
        }
    }
}
