/*
 * Produces display text for drives, using the volume label when one is available and a localized
 * drive-type description otherwise.
 */
using System.IO;

namespace File.Explorer;

public static class DriveUtils
{
    /// <summary>
    /// Maps DriveType to localized resource strings. Unknown, NoRootDirectory and Ram drives all
    /// fall into the "other" description.
    /// </summary>
    public static string GetTypeDescription(DriveInfo driveInfo)
    {
        string desp;
        switch (driveInfo.DriveType)
        {
            case DriveType.Removable:
                desp = Properties.Resource.RemovableDisk;
                break;
            case DriveType.CDRom:
                desp = Properties.Resource.CD_drive;
                break;
            case DriveType.Fixed:
                desp = Properties.Resource.LocalDisk;
                break;
            case DriveType.Network:
                desp = Properties.Resource.NetworkDisk;
                break;
            default:
                desp = Properties.Resource.OtherTypeDisk;
                break;
        }

        return desp;
    }

    public static string GetFriendlyName(this DriveInfo driveInfo)
    {
        // VolumeLabel is read only on a ready drive.
        if (driveInfo.IsReady)
        {
            var lable = string.IsNullOrWhiteSpace(driveInfo.VolumeLabel)
                ? GetTypeDescription(driveInfo)
                : driveInfo.VolumeLabel;
            // The root less its separator is kept: "C:\" with label "Data" gives "Data (C)", a
            // mount "/home" gives "Data (/home)".
            var friendlyName = $"{lable} ({driveInfo.Name.TrimEnd('\\', ':')})";
            return friendlyName;
        }

        // A drive that is not ready, such as an empty CD drive, always shows its type description,
        // for example "<CD_drive text> (D)".
        return $"{GetTypeDescription(driveInfo)} ({driveInfo.Name.TrimEnd('\\', ':')})";
    }
}
