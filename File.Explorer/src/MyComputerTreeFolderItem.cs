/*
 * Virtual "my computer" tree node whose children are the machine's drives, read synchronously
 * rather than by folder enumeration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using DynamicData;
using File.Explorer.Properties;
using File.Model;
using Utils;

namespace File.Explorer;

public class MyComputerTreeFolderItem : TreeFolderItem
{
    public MyComputerTreeFolderItem() : base(string.Empty, Resource.MyComputer, null)
    {
        FullPath = SettingDefine.VirtualPathMyComputer;
        LoadChildren();
    }

    protected override void LoadIcon()
    {
        // Icon is set through the UI dispatcher so the bound image changes on the UI thread.
        Dispatcher.UIThread.InvokeAsync(() => { Icon = IconHelper.MyComputerImage; });
    }

    public override async Task LoadChildrenAsync(CancellationToken token)
    {
        // Runs the synchronous LoadChildren on a pool thread.
        await Task.Run(() => { LoadChildren(); });
    }

    public override void LoadChildren()
    {
        if (IsChildrenLoaded) return;
        _cancelToken?.Cancel();
        _cancelToken = new CancellationTokenSource();
        InitializeChildren();
        try
        {
            if (_actualChildren == null)
                _actualChildren = new SynchronizedCollection<TreeFolderItem>();
            else
                _actualChildren.Clear();

            // RAM drives are listed only on Windows.
            var drives = DriveInfo.GetDrives().Where(d => OperatingSystem.IsWindows() || d.DriveType != DriveType.Ram);
            foreach (var d in drives) _actualChildren.Add(new TreeFolderItem(d));

            Children.Clear();
            Children.AddRange(_actualChildren);

            foreach (var child in Children) child.FileFolderFilter = FileFolderFilter;
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }

        // The flag is set even after an error, so later calls return early until ReLoadChildren
        // clears it.
        IsChildrenLoaded = true;
        // The base IsExpanded setter then calls LoadChildren, which returns at once because the
        // flag is already set.
        IsExpanded = true; // 节点下的项加载完毕就展开
    }
}
