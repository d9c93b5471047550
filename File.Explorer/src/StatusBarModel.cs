/*
 * Keeps the status bar's display state in sync with a FileExplorerSetting and turns raw values
 * into display text: view type into a label, icon and flags, scale into a percentage, selection
 * and item counts into formatted strings, and drive usage into text, a percentage and warning
 * flags. Setters for view type and scale write back to the setting, and the constructor copies the
 * setting's current values in. A handler on the setting's PropertyChanged then follows later Scale
 * and FullPath changes. Properties marked JsonIgnore are left out when the model is serialized
 * with System.Text.Json.
 */
using File.Base;
using File.Model;
using IconPacks.Avalonia.PhosphorIcons;
using ReactiveUI;
using System.ComponentModel;
using System.IO;
using System.Text.Json.Serialization;

namespace File.Explorer
{
    public class StatusBarModel : ReactiveObject
    {
        [JsonIgnore]
        public FileExplorerSetting FileExplorerSetting { get; }

        private FileViewType _fileViewType;
        public FileViewType FileViewType
        {
            get => _fileViewType;
            set
            {
                // The applied flag makes the first assignment always run, even when the value
                // equals the field's default, so the label, icon and flags get filled in during
                // construction.
                if (_fileViewType == value && _fileViewTypeApplied) return;
                _fileViewTypeApplied = true;

                // Written to the setting before the equality check in RaiseAndSetIfChanged, so the
                // setting is updated even on that first pass.
                this.FileExplorerSetting.FileViewType = value;
                this.RaiseAndSetIfChanged(ref _fileViewType, value);
                switch (_fileViewType)
                {
                    case FileViewType.Icons:
                        this.FileViewTypeString = Properties.Resource.Icons;
                        this.FileViewTypeKind = (PackIconPhosphorIconsKind)3618;
                        this.IsIconViewType = true;
                        this.IsDetailsViewType = false;
                        break;
                    case FileViewType.Details:
                        this.FileViewTypeString = Properties.Resource.Details;
                        this.FileViewTypeKind = (PackIconPhosphorIconsKind)4263;
                        this.IsIconViewType = false;
                        this.IsDetailsViewType = true;
                        break;
                }
                // The four display properties are plain auto-properties that raise nothing
                // themselves, so the notifications are sent here after all of them are set.
                this.RaisePropertyChanged(nameof(this.IsIconViewType));
                this.RaisePropertyChanged(nameof(this.IsDetailsViewType));
                this.RaisePropertyChanged(nameof(this.FileViewTypeString));
                this.RaisePropertyChanged(nameof(this.FileViewTypeKind));
            }
        }

        private bool _fileViewTypeApplied;

        [JsonIgnore]
        public bool IsIconViewType { get; set; }

        private double _scale;

        public double Scale
        {
            get => _scale;
            set
            {
                // Besides skipping no-op writes, this check ends the round trip when the setting
                // raises "Scale" for the write below and the handler assigns the same value back.
                if (value == _scale) return;

                this.FileExplorerSetting.Scale = value;
                this.RaiseAndSetIfChanged(ref _scale, value);
                // The cast truncates, so a scale of 1.25 gives "125%" and 0.999 gives "99%".
                this.ScaleString = $"{(int)(Scale * 100)}%";
            }
        }

        private string _scaleString = "";

        public string ScaleString
        {
            get => _scaleString;
            set => this.RaiseAndSetIfChanged(ref _scaleString, value);
        }

        private SelectFilter _selectFilter = new SelectFilter();

        public SelectFilter SelectFilter
        {
            get => _selectFilter;
            set
            {
                // Reassigning the current filter returns here, so no second PropertyChanged
                // handler is attached to it.
                if (_selectFilter == value) return;

                this.RaiseAndSetIfChanged(ref _selectFilter, value);

                SelectFilterEnabled = _selectFilter.IsFilterEnabled();

                // The handler reads the field when the event fires, so it always evaluates
                // whichever filter is current at that moment.
                _selectFilter.PropertyChanged += (s, e) =>
                {
                    SelectFilterEnabled = _selectFilter.IsFilterEnabled();
                };
            }
        }

        private bool _selectFilterEnabled;

        public bool SelectFilterEnabled
        {
            get => _selectFilterEnabled;
            set => this.RaiseAndSetIfChanged(ref _selectFilterEnabled, value);
        }

        private FileFolderFilter _fileFolderFilter;

        public FileFolderFilter FileFolderFilter
        {
            get => _fileFolderFilter;
            set
            {
                if (_fileFolderFilter == value) return;

                this.RaiseAndSetIfChanged(ref _fileFolderFilter, value);

                // A null filter counts as disabled, and no handler is attached to it.
                FileFolderFilterEnabled = _fileFolderFilter?.IsFilterEnabled() ?? false;

                if (_fileFolderFilter != null)
                {
                    _fileFolderFilter.PropertyChanged += (s, e) =>
                    {
                        FileFolderFilterEnabled = _fileFolderFilter.IsFilterEnabled();
                    };
                }
            }
        }

        private bool _fileFolderFilterEnabled;

        public bool FileFolderFilterEnabled
        {
            get => _fileFolderFilterEnabled;
            set => this.RaiseAndSetIfChanged(ref _fileFolderFilterEnabled, value);
        }

        [JsonIgnore]
        public long SelectedByteCount
        {
            get => _selectedByteCount;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedByteCount, value);

                // Zero or a negative count clears the text, and the status bar shows nothing for
                // the byte size.
                if (_selectedByteCount > 0)
                {
                    SelectedByteCountString = string.Format(Properties.Resource.BytesSelected, FileUtils.GetFileSizeString(SelectedByteCount));
                }
                else SelectedByteCountString = "";
            }
        }
        private long _selectedByteCount;


        private string _deskDriverSpaceString;

        [JsonIgnore]
        public string DeskDriverSpaceString
        {
            get => _deskDriverSpaceString;
            set => this.RaiseAndSetIfChanged(ref _deskDriverSpaceString, value);
        }

        /// <summary>
        /// The drive usage members from here down are plain auto-properties, and the FullPath
        /// handler raises their change notifications itself.
        /// </summary>
        public int DeskDriverSpaceUsed { get; set; }

        public string DeskDriverSpaceUsedString { get; set; }

        public bool IsDeskDriverSpaceDanger { get; set; }

        public bool IsDeskDriverSpaceWarning { get; set; }


        [JsonIgnore]
        public string SelectedByteCountString
        {
            get => _selectedByteCountString;
            set => this.RaiseAndSetIfChanged(ref _selectedByteCountString, value);
        }
        string _selectedByteCountString;

        [JsonIgnore]
        public int SelectedItemCount
        {
            get => _selectedItemCount;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedItemCount, value);
                if (_selectedItemCount > 0)
                {
                    SelectedItemCountString = string.Format(Properties.Resource.ItemsSelected, SelectedItemCount);
                }
                else SelectedItemCountString = "";
            }
        }
        private int _selectedItemCount;

        [JsonIgnore]
        public int SelectedItemIndex
        {
            get => _selectedItemIndex;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedItemIndex, value);
                // TotalItemCountString is computed from the index and the total, so both setters
                // raise its change for it.
                this.RaisePropertyChanged(nameof(this.TotalItemCountString));
            }
        }
        /// <summary>
        /// -1 means no item is selected, and the total text then leaves out the position.
        /// </summary>
        int _selectedItemIndex = -1;

        [JsonIgnore]
        public int TotalItemCount
        {
            get => _totalItemCount;
            set
            {
                this.RaiseAndSetIfChanged(ref _totalItemCount, value);
                this.RaisePropertyChanged(nameof(this.TotalItemCountString));
            }
        }
        int _totalItemCount;


        [JsonIgnore]
        public string SelectedItemCountString
        {
            get => _selectedItemCountString;
            set => this.RaiseAndSetIfChanged(ref _selectedItemCountString, value);
        }
        private string _selectedItemCountString;

        [JsonIgnore]
        public string TotalItemCountString
        {
            get
            {
                // Worked example: an index of 2 with a total of 10 formats TotalItemsWithIndex
                // with 3 and 10. An index of -1 uses TotalItems with 10. A total of 0 returns
                // null.
                if (_totalItemCount > 0)
                {
                    if (_selectedItemIndex >= 0)
                    {
                        return string.Format(Properties.Resource.TotalItemsWithIndex, _selectedItemIndex + 1, TotalItemCount);
                    }
                    else return string.Format(Properties.Resource.TotalItems, TotalItemCount);
                }
                else return null;
            }
        }

        [JsonIgnore]
        public string FileViewTypeString { get; set; } = "";

        [JsonIgnore]
        public PackIconPhosphorIconsKind FileViewTypeKind { get; set; } = (PackIconPhosphorIconsKind)4251;

        /// <summary>
        /// These initial values show until the view type is first applied during construction.
        /// </summary>
        [JsonIgnore]
        public bool IsDetailsViewType { get; set; } = true;

        public StatusBarModel(FileExplorerSetting fileExplorerSetting)
        {
            // Assigned first because the setters below write back to this setting.
            FileExplorerSetting = fileExplorerSetting;

            FileViewType = FileExplorerSetting.FileViewType;
            Scale = FileExplorerSetting.Scale;
            SelectFilter = FileExplorerSetting.SelectFilter;
            FileFolderFilter = FileExplorerSetting.FileFolderFilter;

            // Subscribed after the initial copies, so those assignments are not handled again
            // here.
            FileExplorerSetting.PropertyChanged += FileExplorerSetting_PropertyChanged;
        }

        /// <summary>
        /// Only "Scale" and "FullPath" are handled, and other setting changes are ignored.
        /// </summary>
        private void FileExplorerSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Scale")
            {
                Scale = FileExplorerSetting.Scale;
            }
            else if (e.PropertyName == "FullPath")
            {
                // Figures are computed only for a ready drive path. Otherwise just the size text is
                // cleared, and the percentage and flags keep their last values.
                if (!string.IsNullOrEmpty(FileExplorerSetting.FullPath) && FolderUtils.IsDriver(FileExplorerSetting.FullPath))
                {
                    DriveInfo di = new DriveInfo(FileExplorerSetting.FullPath);
                    if (!di.IsReady)
                    {
                        DeskDriverSpaceString = null;
                        return;
                    }
                    // Worked example: a total of 500 GB with 120 GB free gives (1 - 0.24) * 100 =
                    // 76 after truncation, so neither flag is set.
                    DeskDriverSpaceUsed = (int)((1 - (double)di.AvailableFreeSpace / di.TotalSize) * 100);
                    DeskDriverSpaceUsedString = $"{DeskDriverSpaceUsed}%";
                    DeskDriverSpaceString = FileUtils.GetFileSizeString(di.TotalSize - di.AvailableFreeSpace) + " / " + FileUtils.GetFileSizeString(di.TotalSize);
                    // Both flags are cleared first, so at most one is set: 90% and above is
                    // danger, and 80% to 89% is warning.
                    IsDeskDriverSpaceDanger = false;
                    IsDeskDriverSpaceWarning = false;
                    if (DeskDriverSpaceUsed >= 90)
                    {
                        IsDeskDriverSpaceDanger = true;
                    }
                    else if (DeskDriverSpaceUsed >= 80)
                    {
                        IsDeskDriverSpaceWarning = true;
                    }
                    this.RaisePropertyChanged(nameof(this.DeskDriverSpaceUsed));
                    this.RaisePropertyChanged(nameof(this.IsDeskDriverSpaceDanger));
                    this.RaisePropertyChanged(nameof(this.IsDeskDriverSpaceWarning));
                    this.RaisePropertyChanged(nameof(this.DeskDriverSpaceUsedString));
                }
                else
                {
                    DeskDriverSpaceString = null;
                }
            }
        }

        /// <summary>
        /// Each of these sets the view type through the property setter, so the setting, the label,
        /// the icon and the flags all update together.
        /// </summary>
        public void OnIconViewType()
        {
            FileViewType = FileViewType.Icons;
        }
        public void OnDetailsViewType()
        {
            FileViewType = FileViewType.Details;
        }
    }
}
