/*
 * Selection menu entries and the name pattern used to select items. The constructor builds the
 * fixed menu list, which is not serialized, so each instance rebuilds it from resource strings.
 */
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace File.Model
{
    public class SelectFilterItem : ReactiveObject
    {
        /// <summary>
        /// Plain properties, set by object initializers in SelectFilter's constructor; they raise
        /// no change notification.
        /// </summary>
        public string Name { get; set; }
        public SelectFilterType? SelectFilterType { get; set; }
    }

    public class SelectFilter : ReactiveObject
    {
        public SelectFilter()
        {
            SelectFilterItems.Add(new SelectFilterItem() { Name = Properties.Resource.SelectAll, SelectFilterType = File.Model.SelectFilterType.SelectAll });
            SelectFilterItems.Add(new SelectFilterItem() { Name = Properties.Resource.SelectNone, SelectFilterType = File.Model.SelectFilterType.SelectNone });
            SelectFilterItems.Add(new SelectFilterItem() { Name = Properties.Resource.SelectInvert, SelectFilterType = File.Model.SelectFilterType.SelectInvert });
            // This entry has no SelectFilterType, so consumers see null for it.
            SelectFilterItems.Add(new SelectFilterItem() { Name = "-" });
            SelectFilterItems.Add(new SelectFilterItem() { Name = Properties.Resource.SelectSameType, SelectFilterType = File.Model.SelectFilterType.SelectSameType });
            SelectFilterItems.Add(new SelectFilterItem() { Name = Properties.Resource.SelectFolder, SelectFilterType = File.Model.SelectFilterType.SelectFolder });
            SelectFilterItems.Add(new SelectFilterItem() { Name = Properties.Resource.SelectFile, SelectFilterType = File.Model.SelectFilterType.SelectFile });
        }

        [JsonIgnore]
        public ObservableCollection<SelectFilterItem> SelectFilterItems { get; set; } = new ObservableCollection<SelectFilterItem>();

        private string _nameRegex;
        public string NameRegex
        {
            get => _nameRegex;
            set => this.RaiseAndSetIfChanged(ref _nameRegex, value);
        }

        private SelectFilterItem _currentSelectFilterItem;
        public SelectFilterItem CurrentSelectFilterItem
        {
            get => _currentSelectFilterItem;
            set
            {
                // Assigns and raises every time, so subscribers are notified even when the same
                // item is set again.
                _currentSelectFilterItem = value;
                this.RaisePropertyChanged(nameof(CurrentSelectFilterItem));
            }
        }

        public bool IsFilterEnabled()
        {
            // Only the name pattern counts; null or empty means no filter, whatever the current
            // menu item is.
            return !string.IsNullOrEmpty(this.NameRegex);
        }

        private bool _selectAppend;
        public bool SelectAppend
        {
            get => _selectAppend;
            // Plain assignment: unlike the other properties here, changing it raises no
            // notification.
            set => _selectAppend = value;
        }

        private bool _showSelectCheckBox;
        public bool ShowSelectCheckBox
        {
            get => _showSelectCheckBox;
            set => this.RaiseAndSetIfChanged(ref _showSelectCheckBox, value);
        }

    }
}
