/*
 * Holds the media files of one folder and which of them is selected, for the gallery view. Setting
 * PathToLoad scans the folder on a background task. Then, on the UI thread, it replaces Contents,
 * requests thumbnails and reselects CurrentFullFileName, falling back to the first item.
 * Thumbnails arrive through ThumbnailManager's ThumbCreated event and are matched to items by
 * FullPath. SelectedIndex holds the selection; changing it updates CurrentFullFileName except
 * while a load is being applied. SelectNext and SelectPrev wrap around at the ends.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using DynamicData;
using File.Base;
using File.Model;
using ImageLib;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ImageViewer;

public class GalleryControlModel : ReactiveObject
{
    private string _pathToLoad = string.Empty;
    private string? _currentFullFileName;
    private bool _isEnableLoadThumbImage = true;
    private bool _isThumbImageLoaded;
    private ObservableCollection<GalleryItemControlModel> _contents = new();
    private int _thumbSize = 100;

    public string PathToLoad
    {
        get
        {
            return _pathToLoad;
        }
        set
        {
            // Assigning the same path again does not rescan; ReloadGallery is the way to rescan
            // the current folder.
            if (_pathToLoad == value)
                return;
            this.RaiseAndSetIfChanged(ref _pathToLoad, value);
            LoadGallery(value);
        }
    }

    public string? CurrentFullFileName
    {
        get
        {
            return _currentFullFileName;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _currentFullFileName, value);
        }
    }

    public bool IsEnableLoadThumbImage
    {
        get
        {
            return _isEnableLoadThumbImage;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _isEnableLoadThumbImage, value);
            // Enabling after a load requests the thumbnails that were skipped while disabled.
            // _isThumbImageLoaded keeps the same contents from being requested twice.
            LoadThumbImage();
        }
    }

    /// <summary>
    /// Out-of-range indexes, including -1, give null.
    /// </summary>
    public GalleryItemControlModel? ContentModelSelected => Contents.ElementAtOrDefault(_selectedIndex);

    public ObservableCollection<GalleryItemControlModel> Contents
    {
        get
        {
            return _contents;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _contents, value);
        }
    }

    public int ThumbSize
    {
        get
        {
            return _thumbSize;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _thumbSize, value);
        }
    }

    private int _selectedIndex = -1;
    public int SelectedIndex
    {
        get
        {
            return _selectedIndex;
        }
        set
        {
            if (_selectedIndex == value)
                return;
            this.RaiseAndSetIfChanged(ref _selectedIndex, value);
            // While _isLoading is set, index changes leave CurrentFullFileName untouched, so the
            // file a load wants to reselect is kept until it is found.
            if (!_isLoading)
            {
                CurrentFullFileName = ContentModelSelected?.FullPath;
            }
        }
    }
    private bool _showVideo = true;
    private bool _isLoading;

    public bool ShowVideo
    {
        get
        {
            return _showVideo;
        }
        set
        {
            if (_showVideo == value)
                return;
            this.RaiseAndSetIfChanged(ref _showVideo, value);
            // Rescans the folder so the file filter in LoadGallery takes the new setting into
            // account.
            ReloadGallery();
        }
    }

    public GalleryControlModel()
    {
        // The lookup and assignment run on the UI thread, where LoadGallery also replaces
        // Contents, so the search never overlaps that replacement. Only the first item with a
        // matching path gets the thumbnail.
        ThumbnailManager.Instance.ThumbCreated += (s, e) =>
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                if (e.ThumbInfo == null || string.IsNullOrWhiteSpace(e.ThumbInfo.FullPath))
                    return;
                for (int i = 0; i < this.Contents.Count; i++)
                {
                    var item = this.Contents[i];
                    if (item.FullPath == e.ThumbInfo.FullPath)
                    {
                        item.ThumbImage = e.ThumbInfo.ThumbImage;
                        break;
                    }
                }
            });
        };
    }

    public void ReloadGallery()
    {
        LoadGallery(PathToLoad);
    }

    private void LoadGallery(string path)
    {
        if (string.IsNullOrEmpty(path))
            return;
        Task.Run(() =>
        {
            // Set here on the worker thread and cleared on the UI thread once Contents has been
            // refilled.
            _isLoading = true;
            var lst = new List<GalleryItemControlModel>();
            int selectedIndex = -1;
            // Only the top level of the folder is listed, in the order GetFiles returns.
            foreach (var file in Directory.GetFiles(path))
            {
                if (ThumbnailManager.Instance.IsSupported(file))
                {
                    if (ShowVideo || ImageHelper.IsSupportedImage(file))
                    {
                        var item = (new GalleryItemControlModel(file));
                        lst.Add(item);
                        // The current file is matched without regard to case, e.g. C:\a.JPG
                        // selects the entry C:\a.jpg. If several entries match, the last one wins.
                        if (this.CurrentFullFileName != null && file!=null && CurrentFullFileName.Equals(file, StringComparison.OrdinalIgnoreCase))
                        {
                            selectedIndex = lst.Count-1;
                        }
                    }
                }
            }
            Dispatcher.UIThread.Invoke(() =>
            {
                Contents.Clear();
                Contents.AddRange(lst);
                // Resetting the flag lets LoadThumbImage request thumbnails for the new items.
                _isThumbImageLoaded = false;
                LoadThumbImage();
                // Cleared before selecting, so the SelectByIndex calls below write the chosen file
                // to CurrentFullFileName.
                _isLoading = false;
                if (Contents == null)
                    SelectByIndex(-1);
                // An empty folder reaches neither branch and leaves SelectedIndex as it was.
                if (selectedIndex >= 0)
                    SelectByIndex(selectedIndex);
                else if (Contents != null && Contents.Count > 0)
                    SelectByIndex(0);
            });
        });
    }

    private void LoadThumbImage()
    {
        if (!this.IsEnableLoadThumbImage)
            return;
        if (_isThumbImageLoaded)
            return;
        _isThumbImageLoaded = true;
        foreach (var item in this.Contents)
        {
            if (string.IsNullOrEmpty(item.FullPath))
                continue;
            // The returned task is not awaited. The constructor's ThumbCreated handler assigns
            // each thumbnail by its path.
            ThumbnailManager.Instance.GetThumbAsync(item.FullPath, this.ThumbSize, null);
        }
    }

    public GalleryItemControlModel? GetGalleryItemControlModel(string fullPath)
    {
        foreach (var item in Contents)
        {
            // This path match is exact and case-sensitive, unlike the one in LoadGallery. The
            // first match is returned.
            if (item.FullPath == fullPath)
                return item;
        }
        return null;
    }

    public void SelectByIndex(int index)
    {
        this.SelectedIndex = index;
    }

    public void SelectContent(GalleryItemControlModel? contentModelSelected)
    {
        if (contentModelSelected == null)
        {
            SelectByIndex(-1);
            return;
        }
        for (int i = 0; i < this.Contents.Count; i++)
        {
            // An item that is not in Contents leaves the selection unchanged.
            if (this.Contents[i] == contentModelSelected)
            {
                SelectByIndex(i);
                break;
            }
        }
    }

    public void SelectNext()
    {
        if (Contents == null || Contents.Count == 0)
            return;
        // Index -1 steps to 0. The last index, or any index out of range, wraps to 0 after the
        // tooltip, e.g. with 5 items index 4 goes to 0.
        if (SelectedIndex < (Contents.Count - 1) && SelectedIndex >= -1)
            SelectByIndex(SelectedIndex + 1);
        else
        {
            TooltipHelper.ShowTooltipBegin();
            SelectByIndex(0);
        }
    }

    public void SelectPrev()
    {
        if (Contents == null || Contents.Count == 0)
            return;
        // Index 0 or below wraps to the last item, e.g. with 5 items index 0 goes to 4.
        if (SelectedIndex > 0)
            SelectByIndex(SelectedIndex - 1);
        else
        {
            TooltipHelper.ShowTooltipEnd();
            SelectByIndex((Contents.Count - 1));
        }
    }
}
