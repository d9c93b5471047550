namespace File.Explorer;

using File.Base;
using File.Explorer.Properties;
using Utils;

/// <summary>
/// Represents a folder item with support for drag and drop and other UI operations.
/// </summary>
public class FolderItem : FileFolderItem
{
    /// <summary>
    /// Initializes a new instance of the FolderItem class from a path and a display name.
    /// </summary>
    /// <param name="fullPath">The full path to the folder.</param>
    /// <param name="name">The display name of the item.</param>
    protected FolderItem(string fullPath, string name)
        : base(fullPath, name)
    {
        if (!string.IsNullOrWhiteSpace(fullPath))
            FileFolderInfo = new DirectoryInfo(fullPath);
        
        PathType = PathType.LocalFolder;
    }
    
    /// <summary>
    /// Initializes a new instance of the FolderItem class from a fullpath (supports virtual paths).
    /// </summary>
    /// <param name="fullPath">The full path to the folder or virtual path.</param>
    public FolderItem(string? fullPath)
    {
        // Virtual or missing paths keep FileFolderInfo null. No attribute load runs for them, and
        // Name falls back to the raw path.
        if (!string.IsNullOrWhiteSpace(fullPath) && !FolderUtils.IsVirtualPath(fullPath) && Directory.Exists(fullPath))
        {
            FileFolderInfo = new DirectoryInfo(fullPath);
        }
        
        PathType = PathType.LocalFolder;
        FullPath = fullPath;
        Name = FileFolderInfo?.Name ?? fullPath;
    }
    
    /// <summary>
    /// Initializes a new instance of the FolderItem class from a DirectoryInfo object.
    /// </summary>
    /// <param name="directoryInfo">The DirectoryInfo object representing a folder.</param>
    public FolderItem(DirectoryInfo directoryInfo)
        : base(directoryInfo.FullName, directoryInfo.Name)
    {
        FileFolderInfo = directoryInfo;
        PathType = PathType.LocalFolder;
    }

    protected override void LoadAttributes()
    {
        try
        {
            // Virtual paths get no type, dates or emptiness, so their dates stay MaxValue and
            // display blank.
            if (FileFolderInfo is not DirectoryInfo directoryInfo || FolderUtils.IsVirtualPath(FullPath))
                return;
            
            // Folder
            IsEmptyFolder = FolderShell.IsEmptyFolder(FullPath);
            // TypeDescription depends on IsEmptyFolder, so that is computed first.
            TypeDescription = IsEmptyFolder ? Resource.EmptyFolder : Resource.Folder;
                
            // Hidden
            if (directoryInfo.Attributes.HasFlag(FileAttributes.Hidden))
                IsHidden = true;

            DateModified = directoryInfo.LastWriteTime;
            DateCreated = directoryInfo.CreationTime;
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }
}
