/*
 * Wraps a DriveInfo as a folder item: the base gets the drive name and DriveUtils' friendly name,
 * and the item is tagged PathType.DiskDrive.
 */
using System.IO;
using Avalonia.Media.Imaging;

namespace File.Explorer;

public class DriveItem : FolderItem
{
    public DriveInfo DriveInfo { get; set; }

    public DriveItem(DriveInfo driveInfo) : base(driveInfo.Name, DriveUtils.GetFriendlyName(driveInfo))
    {
        DriveInfo = driveInfo;
        PathType = PathType.DiskDrive;
    }

    protected override void LoadAttributes()
    {

    }
}
