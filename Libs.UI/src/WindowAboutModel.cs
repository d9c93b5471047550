using Avalonia.Media.Imaging;
using ReactiveUI;

namespace Libs.UI;

public class WindowAboutModel : ReactiveObject
{
    /// <summary>
    /// Starts as null despite the non-nullable type, so read it only after it is set.
    /// </summary>
    private string _version = null!;
    private string _productName = "";
    private string _urlHome = "";
    private string _copyRight = "";
    private Bitmap? _appLogo;

    public string Version
    {
        get => _version;
        set => this.RaiseAndSetIfChanged(ref _version, value);
    }

    public string ProductName
    {
        get => _productName;
        set => this.RaiseAndSetIfChanged(ref _productName, value);
    }

    public string UrlHome
    {
        get => _urlHome;
        set => this.RaiseAndSetIfChanged(ref _urlHome, value);
    }

    public string CopyRight
    {
        get => _copyRight;
        set => this.RaiseAndSetIfChanged(ref _copyRight, value);
    }

    public Bitmap? AppLogo
    {
        get => _appLogo;
        set => this.RaiseAndSetIfChanged(ref _appLogo, value);
    }
}
