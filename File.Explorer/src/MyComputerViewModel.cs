/*
 * Lists the machine's disk drives as bindable items and totals their capacity. The constructor
 * links a source list to Drives and to watchers on each drive's space, then loads. LoadDrives
 * reads drives off the UI thread and posts the list swap back to it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Avalonia.Threading;
using DynamicData;
using DynamicData.Binding;
using File.Model;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;

namespace File.Explorer;

public class MyComputerViewModel : ReactiveObject
{
    private readonly SourceList<DiskDriveItem> _driveSource = new();
    private readonly ReadOnlyObservableCollection<DiskDriveItem> _drives;

    [JsonIgnore]
    public FileExplorerSetting FileExplorerSetting { get; set; }

    public ReadOnlyObservableCollection<DiskDriveItem> Drives => _drives;
    public MyComputerViewModel()
    {
        var driveList = _driveSource.Connect();
        // Batches of more than 25 changes reach Drives as one reset; Subscribe starts the
        // pipeline.
        driveList.Bind(out _drives, resetThreshold: 25).Subscribe();
        driveList.WhenPropertyChanged(x => x.TotalSpace, notifyOnInitialValue: true)
            .Subscribe(_ => UpdateTotalStorageInfo());
        driveList.WhenPropertyChanged(x => x.FreeSpace, notifyOnInitialValue: true)
            .Subscribe(_ => UpdateTotalStorageInfo());
        LoadDrives();
    }

    public async void LoadDrives()
    {
        await Task.Run(() =>
        {
            // Non-Windows systems drop RAM drives.
            var drives = DriveInfo.GetDrives().Where(d => OperatingSystem.IsWindows() || d.DriveType != DriveType.Ram).Select(d => new DiskDriveItem(d)).ToList();
            // The source list is replaced on the UI thread, where the bound Drives collection
            // changes.
            Dispatcher.UIThread.Post(() =>
            {
                _driveSource.Clear();
                _driveSource.AddRange(drives);
                UpdateTotalStorageInfo();
            });
        });
    }

    public void RefreshDrives()
    {
        LoadDrives();
    }

    private void UpdateTotalStorageInfo()
    {
        if (!_drives.Any()) return;

        // Drives that are not ready or report zero size are left out of the totals.
        var driveList = _drives.Where(d => d.DriveInfo.IsReady && d.TotalSpace > 0).ToList();
        if (!driveList.Any()) return;

        long totalSpace = driveList.Sum(d => d.TotalSpace);
        long totalFree = driveList.Sum(d => d.FreeSpace);
        long totalUsed = totalSpace - totalFree;

        // A fraction from 0 to 1, e.g. 500 total and 200 free give 300 / 500 = 0.6.
        double usedPercentage = totalSpace > 0 ? (double)totalUsed / totalSpace : 0.0;
    }
}
