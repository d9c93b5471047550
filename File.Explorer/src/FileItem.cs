namespace File.Explorer;

using File.Explorer.Properties;
using Utils;

/// <summary>
/// Represents a file item with support for drag and drop and other UI operations.
/// </summary>
public class FileItem : FileFolderItem
{
    /// <summary>
    /// Initializes a new instance of the FileItem class from a path and a display name.
    /// </summary>
    /// <param name="fullPath">The full path to the file.</param>
    /// <param name="name">The display name of the item.</param>
    protected FileItem(string fullPath, string name)
        : base(fullPath, name)
    {
        FileFolderInfo = new FileInfo(fullPath);
        PathType = PathType.LocalFile;
    }
    
    /// <summary>
    /// Initializes a new instance of the FileItem class from a FileInfo object.
    /// </summary>
    /// <param name="fileInfo">The FileInfo object representing a file.</param>
    public FileItem(FileInfo fileInfo)
        : base(fileInfo.FullName, fileInfo.Name)
    {
        FileFolderInfo = fileInfo;
        PathType = PathType.LocalFile;
    }

    protected override void LoadAttributes()
    {
        try
        {
            if (FileFolderInfo == null)
                return;
            
            // File type
            var typeDesc = FileShell.GetFileTypeDescription(FileFolderInfo.Extension);
            // An empty shell description falls back to the localized unknown-type text.
            if (string.IsNullOrEmpty(typeDesc))
            {
                TypeDescription = Resource.UnknownType;
            }
            else
            {
                TypeDescription = typeDesc;
            }
            
            // Length throws for a file that no longer exists. The catch below then leaves size -1
            // and dates at MaxValue.
            FileSize = (FileFolderInfo as FileInfo)?.Length ?? 0;
            
            // Hidden
            if (FileFolderInfo.Attributes.HasFlag(FileAttributes.Hidden))
                IsHidden = true;
            
            DateModified = FileFolderInfo.LastWriteTime;
            DateCreated = FileFolderInfo.CreationTime;
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }
}
