/*
 * Top-level persisted settings singleton that groups rename, video, image and default explorer
 * settings, display formats, and four collections of explorer settings in two pinned/unpinned
 * pairs. Inited wires the nested objects' change events to the base class handlers, while each
 * FileExplorerSetting saves this instance on its own property changes.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json.Serialization;
using Utils;

namespace File.Model
{
    public class Setting : SettingBase
    {
        /// <summary>
        /// Created once, when the type initializes, from the company and product names that
        /// SettingDefine holds at that moment.
        /// </summary>
        public static Setting Instance { get; }
            = GetSettingInstance<Setting>(SettingDefine.CompanyName, SettingDefine.ProductName, nameof(Setting));

        public RenameSetting RenameSetting { get; set; } = new RenameSetting();

        public VideoSetting VideoSettings { get; set; } = new VideoSetting();

        public ImageSetting ImageSetting { get; set; } = new ImageSetting();

        /// <summary>
        /// Not subscribed in Inited; its own constructor handler calls Save on this singleton when
        /// it changes.
        /// </summary>
        public FileExplorerSetting FileExplorerSettingDefault { get; set; } = new FileExplorerSetting();

        private bool _saveTabs = true;
        public bool SaveTabs
        {
            get => _saveTabs;
            set => this.RaiseAndSetIfChanged(ref _saveTabs, value);
        }

        private string _dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public string DateTimeFormat
        {
            get => _dateTimeFormat;
            set => this.RaiseAndSetIfChanged(ref _dateTimeFormat, value);
        }

        private string _dateFormat = "yyyy-MM-dd";
        public string DateFormat
        {
            get => _dateFormat;
            set => this.RaiseAndSetIfChanged(ref _dateFormat, value);
        }

        private string _timeFormat = "HH:mm:ss";
        public string TimeFormat
        {
            get => _timeFormat;
            set => this.RaiseAndSetIfChanged(ref _timeFormat, value);
        }

        /// <summary>
        /// Extensions are listed with their leading dot; the default list holds three.
        /// </summary>
        public List<string> FileWithIcon { get; set; } = [".exe",".ico",".scr"];

        /// <summary>
        /// Each "{{{{" and "}}}}" yields a literal "{{" and "}}", giving snippet-{{DateTime}}, with
        /// the enum name inside double braces.
        /// </summary>
        private string _snippetFileName = $"snippet-{{{{{VariableType.DateTime}}}}}";
        public string SnippetFileName
        {
            get => _snippetFileName;
            set => this.RaiseAndSetIfChanged(ref _snippetFileName, value);
        }

        private int _maxHistoryCount = 100;
        public int MaxHistoryCount
        {
            get => _maxHistoryCount;
            set => this.RaiseAndSetIfChanged(ref _maxHistoryCount, value);
        }

        private ColorMode _colorMode;
        public ColorMode ColorMode
        {
            get => _colorMode;
            set => this.RaiseAndSetIfChanged(ref _colorMode, value);
        }

        private bool _fileListViewShowThumbnail = true;
        public bool FileListViewShowThumbnail
        {
            get => _fileListViewShowThumbnail;
            set => this.RaiseAndSetIfChanged(ref _fileListViewShowThumbnail, value);
        }

        /// <summary>
        /// Two pinned/unpinned pairs, suffixed 1 and 2; each element saves this singleton through
        /// its own constructor handler.
        /// </summary>
        public ObservableCollection<FileExplorerSetting> PinnedFileExplorerSettings1
        { get; set; } = new ObservableCollection<FileExplorerSetting>();

        public ObservableCollection<FileExplorerSetting> UnPinnedFileExplorerSettings1
        { get; set; } = new ObservableCollection<FileExplorerSetting>();

        public ObservableCollection<FileExplorerSetting> PinnedFileExplorerSettings2
        { get; set; } = new ObservableCollection<FileExplorerSetting>();

        public ObservableCollection<FileExplorerSetting> UnPinnedFileExplorerSettings2
        { get; set; } = new ObservableCollection<FileExplorerSetting>();

        private DateTime? _lastUpdateCheckTime = null;
        public DateTime? LastUpdateCheckTime
        {
            get => _lastUpdateCheckTime;
            set => this.RaiseAndSetIfChanged(ref _lastUpdateCheckTime, value);
        }

        private SplitWindowType _splitWindowType;
        public SplitWindowType SplitWindowType
        {
            get => _splitWindowType;
            set => this.RaiseAndSetIfChanged(ref _splitWindowType, value);
        }

        [JsonIgnore]
        public string ConfigSaveRootPath
        {
            get => SettingManager.Instance.ConfigSaveRootPath;
        }

        /// <summary>
        /// Computed once from SettingManager's root path at construction, whereas
        /// ConfigSaveRootPath reads the current value each time.
        /// </summary>
        private string _newFileTemplatePath = Path.Combine(SettingManager.Instance.ConfigSaveRootPath, "NewFileTemplate");
        public string NewFileTemplatePath
        {
            get => _newFileTemplatePath;
            set => this.RaiseAndSetIfChanged(ref _newFileTemplatePath,value);
        }

        /// <summary>
        /// Base initialization runs first. Then the change events of the nested objects and the
        /// four collections are routed to the base handlers. Objects or collections assigned after
        /// this call are not subscribed. FileExplorerSettingDefault and the items inside the
        /// collections are not hooked here; only changes to the collections' membership are.
        /// </summary>
        public override void Inited()
        {
            base.Inited();

            this.VideoSettings.PropertyChanged += base.Setting_PropertyChanged;

            this.ImageSetting.PropertyChanged += base.Setting_PropertyChanged;

            this.RenameSetting.PropertyChanged += base.Setting_PropertyChanged;

            this.PinnedFileExplorerSettings1.CollectionChanged += base.CollectionChanged;

            this.UnPinnedFileExplorerSettings1.CollectionChanged += base.CollectionChanged;

            this.PinnedFileExplorerSettings2.CollectionChanged += base.CollectionChanged;

            this.UnPinnedFileExplorerSettings2.CollectionChanged += base.CollectionChanged;

        }
    }
}
