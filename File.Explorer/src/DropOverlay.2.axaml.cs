/*
 * Holds the drag overlay's preview data: up to four bitmaps and a file-count text. Each setter
 * uses RaiseAndSetIfChanged, which raises a change notification only when the new value differs
 * from the stored one. This lets bound views refresh individual preview slots or the count text
 * without rebuilding the whole overlay.
 */
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Media;
using Vanara.PInvoke;
using Avalonia.Media.Imaging;
using DynamicData;
using File.Model;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using Avalonia.Reactive;
using Avalonia.Input;
using Avalonia.Styling;
using Avalonia.Platform.Storage;
using File.Base;
using Ursa.Controls;

namespace File.Explorer;

public class FileImagesModel : ReactiveObject
{
    private Bitmap _image1;
    private Bitmap _image2;
    private Bitmap _image3;
    private Bitmap _image4;
    private string _textFileCount;


    public Bitmap Image1
    {
        get => _image1;
        set => this.RaiseAndSetIfChanged(ref _image1, value);
    }

    public Bitmap Image2
    {
        get => _image2;
        set => this.RaiseAndSetIfChanged(ref _image2, value);
    }

    public Bitmap Image3
    {
        get => _image3;
        set => this.RaiseAndSetIfChanged(ref _image3, value);
    }

    public Bitmap Image4
    {
        get => _image4;
        set => this.RaiseAndSetIfChanged(ref _image4, value);
    }

    public string TextFileCount
    {
        get => _textFileCount;
        set => this.RaiseAndSetIfChanged(ref _textFileCount, value);
    }
}
