/*
 * Per-explorer view state: current path, sizes, scale, view type, sorting, grouping and filters,
 * with [JsonIgnore] on values derived from others and on callbacks. Derived sizes are recomputed
 * from Scale and FileViewType, so their setters also raise change notifications for the derived
 * names. Every property change on any instance triggers a save of the global Setting singleton
 * through the handler added in the constructor.
 */
using Avalonia.Layout;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace File.Model
{
    public class FileExplorerSetting : ReactiveObject
    {
        public string _fullPath;
        public string FullPath
        {
            // On Windows an empty or whitespace path reads as SettingDefine.VirtualPathMyComputer;
            // on other systems the stored value, possibly null, is returned.
            get
            {
                if (string.IsNullOrWhiteSpace(_fullPath) && OperatingSystem.IsWindows())
                {
                    return SettingDefine.VirtualPathMyComputer;
                }

                return _fullPath;
            }
            set
            {
                // Null, whitespace and unchanged values are ignored, so assigning "" keeps the
                // current path and leaves the highlight text as it was.
                if (string.IsNullOrWhiteSpace(value) || _fullPath == value) return;

                // A new path clears the highlight text field before the path change is raised.
                _highlightText = string.Empty;

                this.RaiseAndSetIfChanged(ref _fullPath, value);
            }
        }

        private string _highlightFullPath;
        public string HighlightFullPath
        {
            get => _highlightFullPath;
            set => this.RaiseAndSetIfChanged(ref _highlightFullPath, value);
        }

        private int _defaultThumbnailSize = 100;
        public int DefaultThumbnailSize
        {
            get => _defaultThumbnailSize;
            set
            {
                this.RaiseAndSetIfChanged(ref _defaultThumbnailSize, value);

                // CurrentIconSize depends on this size in non-Details views, so bindings to it are
                // told to refresh.
                this.RaisePropertyChanged(nameof(CurrentIconSize));
            }
        }

        private int _defaultFontSize = 14;
        public int DefaultFontSize
        {
            get => _defaultFontSize;
            set
            {
                if (_defaultFontSize == value) return;

                this.RaiseAndSetIfChanged(ref _defaultFontSize, value);

                // CurrentFontSize mirrors this value, so its binding is refreshed too.
                this.RaisePropertyChanged(nameof(CurrentFontSize));
            }
        }

        private int _defaultIconSize = 20;
        public int DefaultIconSize
        {
            get => _defaultIconSize;
            set => this.RaiseAndSetIfChanged(ref _defaultIconSize, value);
        }

        /// <summary>
        /// Equals DefaultFontSize and ignores Scale; it is computed, so it is not serialized.
        /// </summary>
        [JsonIgnore]
        public int CurrentFontSize
        {
            get => DefaultFontSize;
        }

        [JsonIgnore]
        public int CurrentIconSize
        {
            // Details view scales the icon size and other views scale the thumbnail size; the int
            // cast truncates. Example: Details, 20 × 1.33 = 26.6 → 26; thumbnails, 100 × 1.5 =
            // 150.
            get => FileViewType == FileViewType.Details ?
                    (int)(DefaultIconSize * Scale)
                    : (int)(DefaultThumbnailSize * Scale);
        }

        private string _highlightText;
        public string HighlightText
        {
            get => _highlightText;
            set => this.RaiseAndSetIfChanged(ref _highlightText, value);
        }

        private int _defaultIconMaskSize = 8;
        public int DefaultIconMaskSize
        {
            get => _defaultIconMaskSize;
            set => this.RaiseAndSetIfChanged(ref _defaultIconMaskSize, value);
        }

        [JsonIgnore]
        public int CurrentIconMaskSize
        {
            // The mask size is scaled and truncated: 8 × 1.5 = 12, and 8 × 0.2 = 1.6 → 1.
            get => (int)(DefaultIconMaskSize * Scale);
        }

        private VerticalAlignment _iconMaskVerticalAlignment = VerticalAlignment.Bottom;
        public VerticalAlignment IconMaskVerticalAlignment
        {
            get => _iconMaskVerticalAlignment;
            set => this.RaiseAndSetIfChanged(ref _iconMaskVerticalAlignment, value);
        }

        private HorizontalAlignment _iconMaskHorizontalAlignment = HorizontalAlignment.Left;
        public HorizontalAlignment IconMaskHorizontalAlignment
        {
            get => _iconMaskHorizontalAlignment;
            set => this.RaiseAndSetIfChanged(ref _iconMaskHorizontalAlignment, value);
        }

        [JsonIgnore]
        public int IconTextSpace
        {
            // The gap between icon and text is 5, scaled and truncated: scale 2 gives 10, and
            // scale 0.5 gives 2.
            get => (int)(5 * Scale);
        }

        private double _scale = 1.0f;
        public double Scale
        {
            get => _scale;
            set
            {
                // Exact equality check; returning here keeps the three derived notifications from
                // firing when the scale does not change.
                if (_scale == value) return;

                this.RaiseAndSetIfChanged(ref _scale, value);

                this.RaisePropertyChanged(nameof(CurrentFontSize));
                this.RaisePropertyChanged(nameof(CurrentIconSize));
                this.RaisePropertyChanged(nameof(IconTextSpace));
            }
        }

        private FileViewType _fileViewType = FileViewType.Details;
        public FileViewType FileViewType
        {
            get => _fileViewType;
            set
            {
                this.RaiseAndSetIfChanged(ref _fileViewType, value);

                // Switching between Details and other views swaps the base size that
                // CurrentIconSize uses.
                this.RaisePropertyChanged(nameof(CurrentIconSize));
            }
        }

        private bool _isScrollToTopVisible = true;
        public bool IsScrollToTopVisible
        {
            get => _isScrollToTopVisible;
            set => this.RaiseAndSetIfChanged(ref _isScrollToTopVisible, value);
        }

        private GroupByType _groupBy;
        public GroupByType GroupBy
        {
            get => _groupBy;
            set => this.RaiseAndSetIfChanged(ref _groupBy, value);
        }

        private SortByType _sortBy;
        public SortByType SortBy
        {
            get => _sortBy;
            set => this.RaiseAndSetIfChanged(ref _sortBy, value); 
        }

        private bool _isAscending = true;
        public bool IsAscending
        {
            get => _isAscending;
            set => this.RaiseAndSetIfChanged(ref _isAscending, value);
        }

        private bool _isInFullWindow;

        public bool IsInFullWindow
        {
            get => _isInFullWindow;
            set =>this.RaiseAndSetIfChanged(ref _isInFullWindow, value);
        }

        private FileFolderFilter _fileFolderFilter = new FileFolderFilter();
        public FileFolderFilter FileFolderFilter 
        {
            get => _fileFolderFilter;
            set
            {
                // Reference comparison: assigning the same instance does nothing. Changes inside
                // the filter object raise on that object, not on this one.
                if (_fileFolderFilter == value) return;

                this.RaiseAndSetIfChanged(ref _fileFolderFilter, value);
            }
        }

        private SelectFilter _selectFilter = new SelectFilter();
        public SelectFilter SelectFilter
        {
            get => _selectFilter;
            set
            {
                if (_selectFilter == value) return;

                this.RaiseAndSetIfChanged(ref _selectFilter, value);
            }
        }

        /// <summary>
        /// Callbacks supplied at run time; the defaults do nothing and return null or an empty
        /// list, so they can be invoked before being assigned. They are not serialized.
        /// </summary>
        [JsonIgnore]
        public GetCurrentTabPath GetCurrentTabPath { get; set; } = new GetCurrentTabPath(() => { return null; });

        [JsonIgnore]
        public CreateNewExplorer CreateNewExplorer { get; set; } = new CreateNewExplorer((f, h, c) => { });

        [JsonIgnore]
        public GetOpendPath GetOpendPath { get; set; } = new GetOpendPath((i, p) => { return new List<string>(); });

        public ObservableCollection<PinFolderItem> PinFolderItems { get; set; } = new ObservableCollection<PinFolderItem>();

        /// <summary>
        /// Not serialized, so each new instance starts with 5 on every side.
        /// </summary>
        [JsonIgnore]
        public Avalonia.Thickness ListIconMargin { get; set; } = new Avalonia.Thickness(5);

        [JsonIgnore]
        public Avalonia.Thickness ListIconPadding { get; set; } = new Avalonia.Thickness(5);

        public double MinScale { get; set; } = 0.2;
        public double MaxScale { get; set; } = 10.0f;

        public int ThumbnailSizeStep { get; set; } = 5;

        public FileExplorerSetting()
        {
            // Any property change on this instance calls Save on the global Setting. One Scale
            // change raises four notifications and so four Save calls. The null-conditional skips
            // saving while Setting.Instance has no value yet.
            this.PropertyChanged += (s, e) =>
            {
               Setting.Instance?.Save();
            };
        }
    }
}
