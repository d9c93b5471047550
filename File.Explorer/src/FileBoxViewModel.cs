/*
 * Holds the state behind a file drop box: the dropped paths, a drag-over flag and a setting passed
 * in at construction. Every change to Files raises change notices for IsEmpty and FilesToolTip, so
 * bound views recompute those derived values. The flag and both derived properties are excluded
 * from JSON serialization.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using System.Text.Json.Serialization;
using File.Explorer.Properties;
using File.Explorer;
using File.Model;

namespace File.Explorer
{
    /// <summary>
    /// 檔案列表框檢視模型
    /// </summary>
    public class FileBoxViewModel : ReactiveObject
    {
        private bool _isDragOber;

        /// <summary>
        /// 是否有拖曳檔案過來
        /// </summary>
        [JsonIgnore]
        public bool IsDragOver
        {
            get { return _isDragOber; }
            set
            {
                // A change notice is raised only when the new value differs, so repeated drag-over
                // events do not refresh bindings.
                this.RaiseAndSetIfChanged(ref _isDragOber, value);
            }
        }
        public FileExplorerSetting FileExplorerSetting { get; }
        /// <summary>
        /// 檔案列表
        /// </summary>
        public ObservableCollection<string> Files { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// 檔案列表框檢視模型
        /// </summary>
        public FileBoxViewModel(FileExplorerSetting fileExplorerSetting)
        {
            this.FileExplorerSetting = fileExplorerSetting;
            //檔案列表有時異動時顯示
            this.Files.CollectionChanged += (s, e) => {
                this.RaisePropertyChanged(nameof(IsEmpty));
                this.RaisePropertyChanged(nameof(FilesToolTip));
            };
        }

        /// <summary>
        /// 返回 工具提示用的列表文字
        /// </summary>
        [JsonIgnore]
        public string? FilesToolTip
        {
            get
            {
                if (this.Files.Count > 0)
                {
                    var txt = "";
                    // At most the first ten paths are listed, one per line; with 12 files the
                    // tooltip has 10 path lines plus one count line formatted with 12.
                    for (int i = 0; i < 10 && i < this.Files.Count; i++)
                    {
                        if (i > 0)
                        {
                            txt += "\r\n";
                        }
                        txt += this.Files[i];
                    }
                    if (this.Files.Count > 10)
                    {
                        txt += $"\r\n{string.Format(Resource.FileBox_FileCount, this.Files.Count)}";
                    }
                    return txt;
                }
                // Null rather than empty text when there are no files.
                return null;
            }
        }

        /// <summary>
        /// 是否為空
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty { get { return this.Files.Count == 0; } }
    }

}
