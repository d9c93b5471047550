namespace File.Explorer;

using File.Base;
using System.Text.Json.Serialization;
using Utils;
using File.Model;
using File.Explorer.Properties;
using ReactiveUI;
using IconPacks.Avalonia.PhosphorIcons;
using System.Collections.Concurrent;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Input;

/// <summary>
/// Base class for file and folder items with support for drag and drop operations.
/// This abstract class provides common functionality for both files and folders,
/// including icon handling, display properties, selection state, and drag functionality.
/// </summary>
public abstract class FileFolderItem : DragableItem
{
    // Backing fields for properties that don't have dedicated FilderInfo classes
    private int _iconSize = IconHelper.SmallIconSize;
    private FileSystemInfo? _fileSystemInfo;
    /// <summary>
    /// DateTime.MaxValue means the date has not been loaded yet. The date string properties return
    /// null for it instead of formatting it.
    /// </summary>
    private DateTime _dateModified = DateTime.MaxValue;
    private DateTime _dateCreated = DateTime.MaxValue;
    private string _name = string.Empty;
    private PathType _pathType = PathType.Unknown;
    private IImage? _icon;
    private IImage? _iconMask;
    private IImage? _iconOpened;
    private IImage? _thumbnail;
    /// <summary>
    /// -1 means the size is unknown until attributes load.
    /// </summary>
    private long _fileSize = -1;
    private bool _isSelectedByCheckbox;
    private bool _isSelected = false;

    // Default icon for the file or folder, chosen by path type and icon size
    protected IImage? defaultIcon;
    
    /// <summary>
    /// Guard flags for the background loaders. Each flag is set before its load starts, so repeated
    /// getter reads during a load do not queue another one.
    /// </summary>
    public bool _lazyIconLoading = false;
    /// <summary>
    /// Once set, this stays true after the first thumbnail attempt. Only an IconSize change across
    /// the thumbnail size clears it.
    /// </summary>
    public bool _lazyThumbnailLoaded = false;
    public bool _lazyThumbnailLoading = false;
    public bool _lazyAttrLoading = false;
    
    private bool _isHidden;
    
    // Display text and highlight text for the item, allowing for dynamic updates and search highlighting
    private string? _displayText;
    private string? _displayTextPrefix;
    private string? _displayTextCenter;
    private string? _displayTextSuffix;
    private string? _highlightText;
    private string? _typeDescription;
    
    // ReSharper disable once UnusedMemberInSuper.Global
    protected abstract void LoadAttributes();

    /// <summary>
    /// The underlying FileSystemInfo object representing either a file or directory.
    /// </summary>
    protected FileSystemInfo? FileFolderInfo
    {
        get => _fileSystemInfo;
        set
        {
            if (_fileSystemInfo == value)
                return;

            this.RaiseAndSetIfChanged(ref _fileSystemInfo, value);
            
            // Every new info object starts a background attribute load. Dates, size and type
            // therefore follow the info, not the constructor arguments.
            LazyLoadAttributes();
        }
    }
    
    /// <summary>
    /// The type of this file system item (Drive, File, Folder, Other).
    /// </summary>
    public PathType PathType
    {
        get => _pathType;
        set
        {
            if (_pathType == value) return;
            this.RaiseAndSetIfChanged(ref _pathType, value);
            // defaultIcon depends on PathType, so it is recomputed here. Icon returns it until the
            // real icon arrives.
            UpdateDefaultIcon();
        }
    }

    protected FileFolderItem()
    {
        // Placeholder for derived constructors that assign FullPath and Name themselves.
        this.FullPath = "$Unknown";
        this.Name = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the FileFolderItem class.
    /// </summary>
    /// <param name="fullPath">The full path to the file or folder.</param>
    /// <param name="name">The display name of the item.</param>
    public FileFolderItem(string fullPath, string name)
    {
        this.FullPath = fullPath;
        this.Name = name;
    }

    /// <summary>
    /// Creates a FileFolderItem from a DriveInfo object.
    /// </summary>
    /// <param name="driveInfo">The DriveInfo object to create from.</param>
    /// <returns>A new FileFolderItem instance representing the drive.</returns>
    public static FileFolderItem CreateFromDriveInfo(DriveInfo driveInfo)
    {
        return new DriveItem(driveInfo);
    }

    /// <summary>
    /// Creates a FileFolderItem from a file or folder path by determining its type automatically.
    /// </summary>
    /// <param name="path">The file or folder path.</param>
    /// <returns>A new FileItem or FolderItem instance, or null if the path doesn't exist.</returns>
    public static FileFolderItem? CreateFromPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;

        try
        {
            if (Directory.Exists(path))
            {
                return new FolderItem(new DirectoryInfo(path));
            }
            
            if (System.IO.File.Exists(path))
            {
                return new FileItem(new FileInfo(path));
            }
        }
        catch (Exception ex)
        {
            Logger.Error($"Error creating FileFolderItem from path {path}: {ex.Message}");
        }
        
        return null;
    }
    
    /// <summary>
    /// Picks the placeholder shown until LoadIcon finishes. Sizes at or below SmallIconSize use the
    /// small images; anything larger uses the Large set. Path types not listed leave defaultIcon
    /// unchanged, which can be null.
    /// </summary>
    protected void UpdateDefaultIcon()
    {
        if (IconSize <= IconHelper.SmallIconSize)
        {
            switch (PathType)
            {
                case PathType.Unknown: defaultIcon = IconHelper.UnknownFileImage;
                    break;
                case PathType.Home: defaultIcon = IconHelper.HomeImage;
                    break;
                case PathType.DiskDrive: defaultIcon = IconHelper.DriveImage;
                    break;
                case PathType.LocalFolder: defaultIcon = IconHelper.FolderImage;
                    break;
                case PathType.LocalFile: defaultIcon = IconHelper.UnknownFileImage;
                    break;
            }
        }
        else
        {
            switch (PathType)
            {
                case PathType.Unknown: defaultIcon = IconHelper.UnknownFileImageLarge;
                    break;
                case PathType.Home: defaultIcon = IconHelper.HomeImageLarge;
                    break;
                case PathType.DiskDrive: defaultIcon = IconHelper.DriveImageLarge;
                    break;
                case PathType.LocalFolder: defaultIcon = IconHelper.FolderImageLarge;
                    break;
                case PathType.LocalFile: defaultIcon = IconHelper.UnknownFileImageLarge;
                    break;
            }
        }
    }
    
    /// <summary>
    /// Gets the icon for this item. Icons are lazy-loaded for better performance.
    /// </summary>
    public IImage? Icon
    {
        get
        {
            // Reading Icon before it is loaded queues LoadIcon and returns defaultIcon for now.
            if (_icon != null) return _icon;
            
            LazyLoadIcon();
            
            return defaultIcon;
        }
        protected set
        {
            // IconOpened, IconCurrent and Thumbnail all fall back to Icon, so bindings on them
            // must refresh when it changes.
            this.RaiseAndSetIfChanged(ref _icon, value);
            this.RaisePropertyChanged(nameof(IconOpened));
            this.RaisePropertyChanged(nameof(IconCurrent));
            this.RaisePropertyChanged(nameof(Thumbnail));
        }
    }

    /// <summary>
    /// Gets the icon mask for the item, if available.
    /// </summary>
    public IImage? IconMask
    {
        get => _iconMask;
        protected set => this.RaiseAndSetIfChanged(ref _iconMask, value);
    }
    
    /// <summary>
    /// Gets the icon shown for the opened item, falling back to Icon.
    /// </summary>
    public IImage? IconOpened
    {
        get
        {
            // For locale file or folder, icon is the same as opened icon
            if (_iconOpened != null)
                return _iconOpened;
            
            return Icon;
        }
        protected set
        {
            this.RaiseAndSetIfChanged(ref _iconOpened, value);
            this.RaisePropertyChanged(nameof(IconCurrent));
        }
    }
    
    /// <summary>
    /// Gets icon when the folder is expanded.
    /// </summary>
    public virtual IImage? IconCurrent
    {
        get
        {
            // For folder, icon is expanded when it is expanded
            if (IsExpanded && _iconOpened != null)
                return _iconOpened;
            
                
            return Icon;
        }
    }
    
    /// <summary>
    /// Gets the thumbnail for this item, falling back to Icon if no thumbnail is available.
    /// Loads lazily from ThumbnailManager.
    /// </summary>
    public IImage? Thumbnail
    {
        get
        {
            // The fallback reads Icon, so one Thumbnail read can start both the thumbnail and the
            // icon load.
            if (_thumbnail != null) return _thumbnail;
            
            LazyLoadThumbnail();
            
            return Icon;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _thumbnail, value);
        }
    }
    
    /// <summary>
    /// Gets or sets the current icon size in pixels. Changing this will trigger icon refresh if needed.
    /// </summary>
    public int IconSize
    {
        get => _iconSize;
        set
        {
            var oldSize = _iconSize;
            this.RaiseAndSetIfChanged(ref _iconSize, value);
            UpdateDefaultIcon();
            
            // The cached icon is dropped only when the old and new sizes sit on different sides of
            // SmallIconSize, or one equals it, because small and large images come from different
            // sets. If SmallIconSize were 16, 8→32 and 16→32 reload, while 24→32 and 8→12 keep the
            // icon.
            if (oldSize != value && (value >= IconHelper.SmallIconSize || oldSize >= IconHelper.SmallIconSize) && 
                (value <= IconHelper.SmallIconSize || oldSize <= IconHelper.SmallIconSize))
            {
                _icon = null;
                this.RaisePropertyChanged(nameof(Icon));
            }
            
            // Same crossing test against SmallThumbnailSize. Clearing the loaded flag lets the
            // next Thumbnail read request one at the new size.
            if (oldSize != value && (value >= ThumbnailManager.SmallThumbnailSize || oldSize >= ThumbnailManager.SmallThumbnailSize) &&
                (value <= ThumbnailManager.SmallThumbnailSize || oldSize <= ThumbnailManager.SmallThumbnailSize))
            {
                _lazyThumbnailLoaded = false;
                _thumbnail = null;
                this.RaisePropertyChanged(nameof(Thumbnail));
            }
        }
    }

    public virtual bool IsExpanded { get; set; }
    
    /// <summary>
    /// Gets or sets whether the item is selected in a list using checkboxes.
    /// </summary>
    public bool IsSelectedByCheckbox
    {
        get => _isSelectedByCheckbox;
        set => this.RaiseAndSetIfChanged(ref _isSelectedByCheckbox, value);
    }
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            this.RaiseAndSetIfChanged(ref _isSelected, value);
            this.RaisePropertyChanged(nameof(IconCurrent));
        }
    }

    /// <summary>
    /// Gets the date and time when the item was last modified.
    /// </summary>
    public DateTime DateModified
    {
        get => _dateModified;
        protected set
        {
            this.RaiseAndSetIfChanged(ref _dateModified, value);
            this.RaisePropertyChanged(nameof(DateModifiedString));
        }
    }
    
    /// <summary>
    /// Gets the formatted string representation of the last modified date.
    /// </summary>
    public string? DateModifiedString
    {
        get
        {
            // An unloaded date shows as an empty cell. With no Setting instance, ToString(null)
            // uses the current culture's default format.
            if (DateModified == DateTime.MaxValue)
                return null;
            
            return DateModified.ToString(Setting.Instance?.DateTimeFormat);
        }
    }
    
    /// <summary>
    /// Gets the date and time when the item was created.
    /// </summary>
    public DateTime DateCreated
    {
        get => _dateCreated;
        protected set
        {
            this.RaiseAndSetIfChanged(ref _dateCreated, value);
            this.RaisePropertyChanged(nameof(DateCreatedString));
        }
    }
    
    /// <summary>
    /// Gets the formatted string representation of the creation date.
    /// </summary>
    public string? DateCreatedString
    {
        get
        {
            if (DateCreated == DateTime.MaxValue)
                return null;
            
            return DateCreated.ToString(Setting.Instance?.DateTimeFormat);
        }
    }

    /// <summary>
    /// Lazy icon loading.
    /// </summary>
    protected virtual void LazyLoadIcon()
    {
        if (_lazyIconLoading) return;
        _lazyIconLoading = true;
        // LoadIcon runs on a worker thread and posts its results to the UI thread itself.
        Task.Run(() =>
        {
            LoadIcon();
            _lazyIconLoading = false;
        });
    }
    
    /// <summary>
    /// Lazy load thumbnail from ThumbnailManager.
    /// </summary>
    public void LazyLoadThumbnail()
    {
        if (_lazyThumbnailLoaded || _lazyThumbnailLoading)
            return;
        
        // Marked as attempted before the request, so an unsupported path or an empty result is not
        // asked again at the same size.
        _lazyThumbnailLoaded = true;
        _lazyThumbnailLoading = true;
        
        if (ThumbnailManager.Instance.IsSupported(FullPath))
        {
            ThumbnailManager.Instance.GetThumbAsync(FullPath, IconSize,
                info =>
                {
                    if (info?.ThumbImage != null)
                    {
                        // The assignment is posted to the UI thread so bindings receive the change
                        // there.
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            Thumbnail = info?.ThumbImage;
                        });
                    }

                    // Cleared even when no image came back; Thumbnail then keeps falling back to
                    // Icon.
                    _lazyThumbnailLoading = false;
                });
        }
    }

    /// <summary>
    /// Lazy attribute loading.
    /// </summary>
    protected virtual void LazyLoadAttributes()
    {
        if (_lazyAttrLoading) return;
        _lazyAttrLoading = true;
        // LoadAttributes runs on a worker thread. The overrides catch their own exceptions, so the
        // flag is reset afterwards.
        Task.Run(() =>
        {
            LoadAttributes();
            _lazyAttrLoading = false;
        });
    }
    
    /// <summary>
    /// Gets or sets whether the item is hidden from normal view.
    /// </summary>
    public bool IsHidden
    {
        get => _isHidden;
        set => this.RaiseAndSetIfChanged(ref _isHidden, value);
    }

    /// <summary>
    /// Gets or sets the full path to the file or folder.
    /// </summary>
    public string FullPath { get; protected init; }

    /// <summary>
    /// Gets or sets the root path for relative calculations.
    /// </summary>
    public string? RootPath { get; set; }
    
    /// <summary>
    /// Gets the relative path from the root path.
    /// </summary>
    [JsonIgnore]
    public string RelativePath
    {
        get
        {
            // With FullPath /a/b/c.txt: RootPath /a gives "./b", RootPath /a/b gives "./", and no
            // RootPath gives "/a/b".
            string currentDir = Path.GetDirectoryName(FullPath) ?? "";
            if (string.IsNullOrEmpty(RootPath))
                return currentDir;
            
            // For root directory, return "."
            if (currentDir == RootPath)
                return $".{Path.DirectorySeparatorChar}";
            
            // Calculate relative path from root
            var relative = Path.GetRelativePath(RootPath, currentDir);
            return $".{Path.DirectorySeparatorChar}{relative}";
        }
    }

    /// <summary>
    /// Gets or sets the display text shown in the UI.
    /// </summary>
    public string? DisplayText
    {
        get => _displayText;
        set => this.RaiseAndSetIfChanged(ref _displayText, value);
    }
    
    /// <summary>
    /// Gets or sets the prefix text for highlighted display text.
    /// </summary>
    [JsonIgnore]
    public string? DisplayTextPrefix
    {
        get => _displayTextPrefix;
        set => this.RaiseAndSetIfChanged(ref _displayTextPrefix, value);
    }
    
    /// <summary>
    /// Gets or sets the center highlighted portion of display text.
    /// </summary>
    [JsonIgnore]
    public string? DisplayTextCenter
    {
        get => _displayTextCenter;
        set => this.RaiseAndSetIfChanged(ref _displayTextCenter, value);
    }
    
    /// <summary>
    /// Gets or sets the suffix text for highlighted display text.
    /// </summary>
    [JsonIgnore]
    public string? DisplayTextSuffix
    {
        get => _displayTextSuffix;
        set => this.RaiseAndSetIfChanged(ref _displayTextSuffix, value);
    }
    
    /// <summary>
    /// Gets or sets the text to highlight in search results.
    /// </summary>
    [JsonIgnore]
    public string? HighlightText
    {
        get => _highlightText;
        set
        {
            // Setting the same text again keeps the current split.
            if (_highlightText == value)
                return;
            
            this.RaiseAndSetIfChanged(ref _highlightText, value);

            var index = -1;
            if (!string.IsNullOrEmpty(_highlightText) && !string.IsNullOrEmpty(DisplayText))
            {
                // Case-insensitive, and only the first match is split out. For "Report.txt" with
                // "PORT", the parts are "Re" | "port" | ".txt", with the center keeping
                // DisplayText's casing. With no match or empty text, everything goes into the
                // prefix.
                index = DisplayText.IndexOf(_highlightText, StringComparison.OrdinalIgnoreCase);
            }

            // Update display text properties for highlighting
            if (index >= 0 && !string.IsNullOrEmpty(_highlightText))
            {
                DisplayTextPrefix = DisplayText?.Substring(0, index);
                DisplayTextCenter = DisplayText?.Substring(index, _highlightText.Length);
                DisplayTextSuffix = DisplayText?.Substring(index + _highlightText.Length);
            }
            else
            {
                DisplayTextPrefix = DisplayText;
                DisplayTextCenter = string.Empty;
                DisplayTextSuffix = string.Empty;
            }
        }
    }

    /// <summary>
    /// Gets or sets the name of the file or folder.
    /// Changing this also updates the display text.
    /// </summary>
    public string Name
    {
        get => _name;
        set
        {
            this.RaiseAndSetIfChanged(ref _name, value);
            // A rename resets the split to the plain name. The current HighlightText is not
            // reapplied here.
            DisplayText = _name;
            DisplayTextPrefix = _displayText;
            DisplayTextCenter = string.Empty;
            DisplayTextSuffix = string.Empty;
        }
    }
    
    /// <summary>
    /// Gets or sets the type description of the file or folder.
    /// </summary>
    public string? TypeDescription
    {
        get => _typeDescription;
        protected set => this.RaiseAndSetIfChanged(ref _typeDescription, value);
    }

    /// <summary>
    /// Gets the file size in bytes, or -1 if size cannot be determined.
    /// </summary>
    public long FileSize
    {
        get => _fileSize;
        protected set
        {
            this.RaiseAndSetIfChanged(ref _fileSize, value);
            this.RaisePropertyChanged(nameof(FileSizeString));
        }
    }
    
    /// <summary>
    /// Gets the formatted string representation of the file size with appropriate units.
    /// </summary>
    public string FileSizeString => FileUtils.GetFileSizeString(FileSize);
    
    /// <summary>
    /// Indicates if the folder is empty.
    /// Used for displaying folder icons.
    /// </summary>
    public bool IsEmptyFolder { get; set; }
    
    /// <summary>
    /// Indicates if the folder has subfolders.
    /// Used for displaying expander icons.
    /// </summary>
    public bool HasSubFolder { get; set; }

    /// <summary>
    /// Loads the appropriate icon for this item based on its type (drive, file, folder, etc.).
    /// </summary>
    protected virtual void LoadIcon()
    {
        try
        {
            // Results are built in locals on the worker thread and published together on the UI
            // thread.
            IImage? iconOpenTemp = null;
            IImage? iconTemp = null;
            IImage? iconMaskTemp = null;
            
            // Folder images are chosen in order: empty, then System, then Hidden. A hidden system
            // folder therefore gets the system image.
            if (PathType is PathType.LocalFolder)
            {
                // Icon OpenTemp
                iconOpenTemp = IconSize <= IconHelper.SmallIconSize ? IconHelper.FolderOpenedImage : IconHelper.FolderOpenedImageLarge;
                
                if (IsEmptyFolder)
                {
                    // Empty folder icon
                    iconTemp = IconSize <= IconHelper.SmallIconSize ? IconHelper.EmptyFolderImage : IconHelper.EmptyFolderImageLarge;
                }
                else if (FileFolderInfo?.Attributes.HasFlag(FileAttributes.System) == true)
                {
                    // System folder icon
                    iconTemp = IconSize <= IconHelper.SmallIconSize ? IconHelper.FolderImageSystem : IconHelper.FolderImageSystemLarge;
                }
                else if(FileFolderInfo?.Attributes.HasFlag(FileAttributes.Hidden) == true)
                {
                    // Hidden folder icon
                    iconTemp = IconSize <= IconHelper.SmallIconSize ? IconHelper.FolderImageHidden : IconHelper.FolderImageHiddenLarge;
                }
                else
                {
                    // Normal folder icon
                    iconTemp = IconSize <= IconHelper.SmallIconSize ? IconHelper.FolderImage : IconHelper.FolderImageLarge;
                }
            }
            else if (PathType is PathType.LocalFile)
            {
                // Files and drives use the same image opened and closed.
                iconTemp = IconHelper.GetFileIcon(FullPath, IconSize > IconHelper.SmallIconSize);
                iconOpenTemp = iconTemp;
            }
            else if (PathType is PathType.DiskDrive)
            {
                iconTemp = IconHelper.GetDriveIcon(FullPath, IconSize > IconHelper.SmallIconSize);
                iconOpenTemp = iconTemp;
            }

            // Assigned icon, to trigger property changed event in UI thread.
            if (null != iconTemp)
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // _iconOpened is written before Icon, so the notifications raised by the Icon
                    // setter already see the new opened image.
                    _iconOpened = iconOpenTemp;
                    Icon = iconTemp;
                    IconMask = iconMaskTemp;
                });
            }
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }
    
    public override DragDropEffects GetDropEffect()
    {
        // Only folders and drives accept drops; everything else reports None.
        if (PathType is PathType.LocalFolder or PathType.DiskDrive)
            return DragDropEffects.Copy;
        
        return DragDropEffects.None;
    }
    
    public override string GetFullPath()
    {
        return FullPath;
    }
}
