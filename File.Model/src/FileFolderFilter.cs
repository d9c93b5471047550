/*
 * Holds the file list's show/hide options, name pattern, recursion flag and date range;
 * IsFilterEnabled tells whether any of them differs from its default.
 */
using ReactiveUI;
using System;

namespace File.Model
{
    public class FileFolderFilter : ReactiveObject
    {
        private bool _showHiddenFiles = false;
        public bool ShowHiddenFiles
        {
            get => _showHiddenFiles;
            set => this.RaiseAndSetIfChanged(ref _showHiddenFiles, value);
        }

        private bool _showSystemFiles = false;

        public bool ShowSystemFiles
        {
            get => _showSystemFiles;
            set => this.RaiseAndSetIfChanged(ref _showSystemFiles, value);
        }
        private bool _showFolders = true;

        public bool ShowFolders
        {
            get => _showFolders;
            set => this.RaiseAndSetIfChanged(ref _showFolders, value);
        }
        private bool _showFiles = true;

        public bool ShowFiles
        {
            get => _showFiles;
            set => this.RaiseAndSetIfChanged(ref _showFiles, value);
        }

        /// <summary>
        /// Null and empty both count as no pattern in IsFilterEnabled.
        /// </summary>
        private string _nameRegex;
        public string NameRegex
        {
            get => _nameRegex;
            set => this.RaiseAndSetIfChanged(ref _nameRegex, value);
        }

        private bool _recurseSubdirectories = false;
        public bool RecurseSubdirectories
        {
            get => _recurseSubdirectories;
            set => this.RaiseAndSetIfChanged(ref _recurseSubdirectories, value);
        }

        /// <summary>
        /// Both date bounds default to null, meaning no bound; IsFilterEnabled treats either one
        /// being set as an active filter.
        /// </summary>
        private DateTime? _beginDateTime = null;
        public DateTime? BeginDateTime
        {
            get => _beginDateTime;
            set => this.RaiseAndSetIfChanged(ref _beginDateTime, value);
        }

        private DateTime? _endDateTime = null;
        public DateTime? EndDateTime
        {
            get => _endDateTime;
            set => this.RaiseAndSetIfChanged(ref _endDateTime, value);
        }

        /// <summary>
        /// Returns false only when every option is at its default: files and folders shown, hidden
        /// and system files not shown, no recursion, no pattern and no dates. Any single change
        /// makes it true, for example ShowHiddenFiles = true or ShowFolders = false.
        /// </summary>
        public bool IsFilterEnabled()
        {
            if (ShowFiles == true &&
                ShowFolders == true &&
                ShowSystemFiles == false &&
                ShowHiddenFiles == false &&
                RecurseSubdirectories == false &&
                string.IsNullOrEmpty(NameRegex) &&
                EndDateTime == null &&
                BeginDateTime == null)
            {
                return false;
            }

            return true;
        }
    }
}
