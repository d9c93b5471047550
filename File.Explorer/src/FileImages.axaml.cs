/*
 * Shows up to four small thumbnails for a list of file paths, plus a count when there is more than
 * one file. SetFileList clears the bound model and stores the list, then requests each thumbnail
 * asynchronously, posting results to the UI thread.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using File.Base;
using System.IO;

namespace File.Explorer;

public partial class FileImages : UserControl
{
    private FileImagesModel Model { get; } = new FileImagesModel();

    public List<string> FileList { get; set; } = new List<string>();

    public FileImages()
    {
        DataContext = Model;
        InitializeComponent();
    }

    public void Clear()
    {
        Model.Image1 = null;
        Model.Image2 = null;
        Model.Image3 = null;
        Model.Image4 = null;
        Model.TextFileCount = "";
    }

    public void SetFileList(List<string> fileList)
    {
        Clear();
        // A single file shows no count, while three files show "3".
        if (fileList.Count > 1)
        {
            Model.TextFileCount = $"{fileList.Count}";
        }

        FileList = fileList;

        for (int i = 0; i < Math.Min(4, fileList.Count); i++)
        {
            // Copies the loop variable so each callback keeps its own slot number rather than the
            // loop's final value.
            int index = i;

            ThumbnailManager.Instance.GetThumbAsync(fileList[i], ThumbnailManager.SmallThumbnailSize, info =>
            {
                // Falls back to the file's icon when no thumbnail comes back, and a null result
                // from the cast leaves that slot empty.
                var bmp = info?.ThumbImage ?? IconHelper.GetFileIcon(fileList[index], false) as Avalonia.Media.Imaging.Bitmap;
                if (bmp != null)
                {
                    Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // The reference comparison drops results for a list that a later
                        // SetFileList call has replaced, even one with equal contents.
                        if (!ReferenceEquals(FileList, fileList))
                        {
                            return;
                        }

                        switch (index)
                        {
                            case 0:
                                Model.Image1 = bmp;
                                break;
                            case 1:
                                Model.Image2 = bmp;
                                break;
                            case 2:
                                Model.Image3 = bmp;
                                break;
                            case 3:
                                Model.Image4 = bmp;
                                break;
                        }
                    });
                }
            });
        }
    }
}
