/*
 * Wraps one system drive for data binding, exposing its name, type description, icon and space
 * figures as change-notifying properties. The constructor stores the DriveInfo and calls
 * LoadAttributes. That method reads the drive's sizes once and keeps them. Every usage figure and
 * size string is then recomputed from those stored totals on each read. Because the computed
 * properties have no setters, LoadAttributes raises their change notifications by hand, so calling
 * it again refreshes bound views.
 */
using System.IO;
using Avalonia.Media;
using File.Base;
using ReactiveUI;

namespace File.Explorer;

public sealed class DiskDriveItem : ReactiveObject
{
    private string _displayText;
    private string _fullPath;
    private string _description;
    private IImage? _icon;

    public DriveInfo DriveInfo { get; }
    public long FreeSpace { get; private set; }
    public long TotalSpace { get; private set; }

    /// <summary>
    /// Both flags read the same percentage, so a drive at 90% or more is flagged as warning and
    /// danger at once, while one at 85% is flagged only as warning.
    /// </summary>
    public bool IsDeskDriverSpaceDanger => UsagePercentage >= 90;
    public bool IsDeskDriverSpaceWarning => UsagePercentage >= 80;

    public long UsedSpace => !DriveInfo.IsReady || TotalSpace <= 0 ? 0: TotalSpace - FreeSpace;
    public bool HasValidSize => DriveInfo.IsReady && TotalSpace > 0;
    
    /// <summary>
    /// The int cast truncates: 400 used of 500 total gives 80, and 899 of 1000 gives 89.9, shown as
    /// 89.
    /// </summary>
    public int UsagePercentage => !HasValidSize ? 0 : (int)((double)UsedSpace / TotalSpace * 100);
    public string UsagePercentageString => $"{UsagePercentage}%";
    public string UsedSpaceString => !HasValidSize ? "--" : FileUtils.GetFileSizeString(UsedSpace);
    public string FreeSpaceString => !HasValidSize ? "--" : FileUtils.GetFileSizeString(FreeSpace);
    public string TotalSpaceString => !HasValidSize ? "--" : FileUtils.GetFileSizeString(TotalSpace);

    public string DisplayText
    {
        get => _displayText;
        set => this.RaiseAndSetIfChanged(ref _displayText, value);
    }

    public string FullPath
    {
        get => _fullPath;
        set => this.RaiseAndSetIfChanged(ref _fullPath, value);
    }

    public string Description
    {
        get => _description;
        set => this.RaiseAndSetIfChanged(ref _description, value);
    }

    public IImage? Icon
    {
        get
        {
            // The icon is fetched on the first read after FullPath is set and then cached in
            // _icon.
            if (_icon == null && !string.IsNullOrEmpty(FullPath))
            {
                _icon = IconHelper.GetDriveIcon(FullPath, true);
            }

            return _icon;
        }
    }
    public DiskDriveItem(DriveInfo drive)
    {
        DriveInfo = drive;
        FullPath = drive.Name;
        LoadAttributes();
    }

    public void LoadAttributes()
    {
        DisplayText = DriveUtils.GetFriendlyName(DriveInfo);
        Description = DriveUtils.GetTypeDescription(DriveInfo);
        // -1 marks a drive that is not ready, so HasValidSize is false, the size strings show "--"
        // and the percentage is 0.
        TotalSpace = -1;

        if (DriveInfo.IsReady)
        {
            TotalSpace = DriveInfo.TotalSize;
            FreeSpace = DriveInfo.AvailableFreeSpace;
        }

        this.RaisePropertyChanged(nameof(FreeSpace));
        this.RaisePropertyChanged(nameof(TotalSpace));
        this.RaisePropertyChanged(nameof(UsedSpace));
        this.RaisePropertyChanged(nameof(HasValidSize));
        this.RaisePropertyChanged(nameof(UsagePercentage));
        this.RaisePropertyChanged(nameof(UsagePercentageString));
        this.RaisePropertyChanged(nameof(UsedSpaceString));
        this.RaisePropertyChanged(nameof(FreeSpaceString));
        this.RaisePropertyChanged(nameof(TotalSpaceString));
        this.RaisePropertyChanged(nameof(IsDeskDriverSpaceDanger));
        this.RaisePropertyChanged(nameof(IsDeskDriverSpaceWarning));
    }
}
