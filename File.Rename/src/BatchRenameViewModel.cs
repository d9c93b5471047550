using File.Rename.Properties;
using ReactiveUI;
using Utils;
using System.Collections.ObjectModel;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using System;

namespace File.Rename;

public class BatchRenameViewModel : ReactiveObject
{
  private bool _applyToExtension;
  public bool ApplyToExtension
  {
    get => _applyToExtension;
    set
    {
      this.RaiseAndSetIfChanged(ref _applyToExtension, value);
      foreach (var operation in Operations)
      {
        operation.ApplyToExtension = value; // 同步设置每个操作的ApplyToExtension属性
      }
    }
  }

  private BatchRenameItem? _selectedItem;
  public BatchRenameItem? SelectedItem
  {
    get => _selectedItem;
    set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
  }
  public ObservableCollection<BatchRenameItem> Items { get; } = new();
  public ObservableCollection<BatchRenameOperationItem> Operations { get; } = new ObservableCollection<BatchRenameOperationItem>();

  public BatchRenameViewModel(List<string> fullPaths)
  {
    for (int i = 0; i < fullPaths.Count; i++)
    {
      Items.Add(new BatchRenameItem(fullPaths[i], i));
    }
    // Any add, remove or move re-runs the preview, so reordering steps changes the result.
    Operations.CollectionChanged += (_, _) => UpdatePreview();
    // Hooks each new step so edits to it refresh the preview; steps only become live through this
    // handler.
    Operations.CollectionChanged += (sender, e) =>
    {
      if (e.NewItems != null)
      {
        foreach (BatchRenameOperationItem item in e.NewItems)
        {
          item.PropertyChanged += (_, _) => UpdatePreview();
        }
      }
    };
    // Must come after both subscriptions, or the default step would not refresh the preview when
    // edited.
    AddOperation(); // 默认添加一个重命名操作
  }

  public void AddOperation()
  {
    Operations.Add(new BatchRenameOperationItem { BatchRenameViewModel = this, ApplyToExtension = _applyToExtension });
    UpdateMoveEnable();
  }

  public void RemoveOperation(BatchRenameOperationItem operation)
  {
    Operations.Remove(operation);
    UpdateMoveEnable();
  }

  public void MoveUpOperation(BatchRenameOperationItem operation)
  {
    if (Operations.IndexOf(operation) > 0)
    {
      var index = Operations.IndexOf(operation);
      Operations.Move(index, index - 1);
      UpdateMoveEnable();
    }
  }

  public void MoveDownOperation(BatchRenameOperationItem operation)
  {
    if (Operations.IndexOf(operation) < Operations.Count - 1)
    {
      var index = Operations.IndexOf(operation);
      Operations.Move(index, index + 1);
      UpdateMoveEnable();
    }
  }

  /// <summary>
  /// The first step cannot move up and the last cannot move down; a single step can do neither.
  /// </summary>
  public void UpdateMoveEnable()
  {
    // 更新每个操作的移动按钮状态
    for (int i = 0; i < Operations.Count; i++)
    {
      Operations[i].CanMoveUp = i > 0;
      Operations[i].CanMoveDown = i < Operations.Count - 1;
    }
  }

  public void ApplyChanges()
  {
    // Items are renamed one by one; a failure is logged and skipped, and earlier renames stay in
    // place.
    foreach (var item in Items)
    {
      // 重命名文件
      if (item.NewFileName != item.OldFileName)
      {
        try
        {
          var oldPath = item.FullPath;
          // The new name stays in the original folder; with no parent directory the bare name is
          // used.
          var newPath = Path.Combine(Path.GetDirectoryName(oldPath) ?? string.Empty, item.NewFileName);
          // A path that is neither a folder nor a file is passed over without a log entry.
          if (Directory.Exists(oldPath))
          {
            Directory.Move(oldPath, newPath);
          }
          else if (System.IO.File.Exists(oldPath))
          {
            System.IO.File.Move(oldPath, newPath);
          }
          else
          {
            continue;
          }
          // The view stays open, so the item takes its new path and name for the next apply.
          item.FullPath = newPath;
          item.OldFileName = item.NewFileName;
        }
        catch (Exception ex)
        {
          Logger.Error($"Failed to rename {item.OldFileName} to {item.NewFileName}: {ex.Message}");
          continue; // 忽略无法重命名的文件
        }
      }
    }
  }

  void UpdatePreview()
  {
    for (int i = 0; i < Items.Count; i++)
    {
      var item = Items[i];
      var newName = item.OldFileName;
      // Enabled steps are chained in list order, each taking the previous output; i is the item's
      // original list position.
      foreach (var op in Operations.Where(op => op.IsEnabled))
      {
        newName = op.ApplyOperation(newName, i);
      }
      item.NewFileName = newName;
    }
  }
}
