/*
 * Runs as a standalone Avalonia updater driven by command-line switches. App reads those switches,
 * then either shows the WindowNewVersion window for the -test switch or builds a DoUpdate with the
 * URLs and reference assembly path it parsed. DoUpdate.Init must run before UpdateAsync because it
 * creates the SparkleUpdater that UpdateAsync reads. UpdateAsync first sends a background request
 * to the check-update URL, then asks NetSparkle for an update, with or without its checking UI.
 * When run silently and no update is available, the process exits.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using NetSparkleUpdater;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.Avalonia;
using SparkleUpdater = NetSparkleUpdater.SparkleUpdater;

namespace AutoUpdater;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        var referenceAssembly = "";
        var urlAppCast = "";
        var urlCheckUpdate = "";
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var isTest = false;
            var showUi = false;
            // Switch names match case-insensitively and unknown arguments are ignored; for example
            // "-urlAppCast X -showui" sets urlAppCast to X and showUi to true.
            if (desktop.Args is { Length: > 0 })
            {
                for (var i = 0; i < desktop.Args.Length; i++)
                {
                    if (desktop.Args[i].ToLower() == "-test")
                    {
                        desktop.MainWindow = new WindowNewVersion();
                        isTest = true;
                    }
                    else if (desktop.Args[i].ToLower() == "-showui")
                    {
                        showUi = true;
                    }
                    else if (desktop.Args[i].ToLower() == "-referenceassembly")
                    {
                        // A value switch given as the last argument has no value to read, so the
                        // field keeps its empty default.
                        if (i + 1 < desktop.Args.Length)
                        {
                            referenceAssembly = desktop.Args[i+1];
                            // Skips the consumed value so it is not tested as a switch.
                            i += 1;
                        }
                    }
                    else if (desktop.Args[i].ToLower() == "-urlappcast")
                    {
                        if (i + 1 < desktop.Args.Length)
                        {
                            urlAppCast = desktop.Args[i+1];
                            i += 1;
                        }
                    }
                    else if (desktop.Args[i].ToLower() == "-urlcheckupdate")
                    {
                        if (i + 1 < desktop.Args.Length)
                        {
                            urlCheckUpdate = desktop.Args[i+1];
                            i += 1;
                        }
                    }
                }
            }
            
            if (!isTest)
            {
                var update = new DoUpdate
                {
                    ReferenceAssembly = referenceAssembly,
                    UrlAppCast = urlAppCast,
                    UrlCheckUpdate = urlCheckUpdate
                };
                
                update.Init();
                // The task is discarded rather than awaited, so framework start-up finishes while
                // the update check runs.
                var _ = update.UpdateAsync(showUi);
            }
        }

        base.OnFrameworkInitializationCompleted();
    }
}

public class DoUpdate
{
    public static string PublicKeyFile = "NetSparkle_Ed25519.pub";
    public string ReferenceAssembly { get; set; } = "";
    public string UrlAppCast { get; set; } = "";
    public string UrlCheckUpdate { get; set; } = "";
    public SparkleUpdater? _sparkle;

    private UpdateInfo? _updateInfo;
    public DoUpdate()
    {
        
    }

    public void Init()
    {
        
        var baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // ReferenceAssembly is resolved relative to the directory of the executing assembly; when
        // it is empty, Path.Combine returns just that directory.
        var assemblyPath = Path.Combine(baseDir!, ReferenceAssembly);
        
        var name = Assembly.GetEntryAssembly()?.GetName().Name;
        // Loads logo.ico as an embedded resource from the entry assembly, whose name is used both
        // as the resource prefix and as the assembly parameter.
        var iconBitmap = new Bitmap(AssetLoader.Open(new Uri("resm:" + name + ".Assets.logo.ico?assembly=" + name)));
        var icon = new WindowIcon(iconBitmap);
        _sparkle = new SparkleUpdater(
            UrlAppCast, 
            new Ed25519Checker(
                NetSparkleUpdater.Enums.SecurityMode.OnlyVerifySoftwareDownloads,
                publicKey: null,
                publicKeyFile: PublicKeyFile
            ),
            assemblyPath){
            UIFactory = new UIFactory(icon, "",""),
            ShowsUIOnMainThread = true,
            RelaunchAfterUpdate = false,
        };
        _sparkle.SecurityProtocolType = System.Net.SecurityProtocolType.Tls12;
    }

    
    
    public void CheckUpdate()
    {
        Task.Run(() =>
        {
            try
            {
                // Appends "&version=" directly, so UrlCheckUpdate must already contain a query
                // string; before Init, the version part is empty.
                var url = UrlCheckUpdate + $"&version={_sparkle?.Configuration.InstalledVersion}";

                Uri uri = new Uri(url);
                HttpClient httpClient = new HttpClient();
                httpClient.GetAsync(uri);
            }
            catch (Exception)
            {
                
            }
        });
    }

    public async Task UpdateAsync(bool showUi)
    {
        CheckUpdate();

        // UpdateAsync does nothing past the ping unless Init has already created _sparkle.
        if (_sparkle == null)
        {
            return;
        }
        
        if (showUi)
        {
            _updateInfo = await _sparkle.CheckForUpdatesAtUserRequest();
        }
        else
        {
            _updateInfo = await _sparkle.CheckForUpdatesNoCheckingUI();
            // Any status other than UpdateAvailable ends the silent run with exit code 0.
            if (_updateInfo.Status != NetSparkleUpdater.Enums.UpdateStatus.UpdateAvailable)
            {
                Environment.Exit(0);
            }
        }
    }
}
