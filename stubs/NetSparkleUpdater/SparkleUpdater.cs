// Stand-in for the NetSparkleUpdater packages, which are not served here: reads the appcast (a
// Sparkle RSS feed) at the URL it is given, compares the versions of its items with the version of
// the reference assembly and shows what it found through its UIFactory. Downloading and running
// an installer are not rebuilt.
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Authentication;
using System.Xml.Linq;
using Avalonia.Threading;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.Avalonia;

namespace NetSparkleUpdater;

public class SparkleUpdater
{
    private static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";
    private readonly string _appcastUrl;

    public SparkleUpdater(string appcastUrl, Ed25519Checker signatureVerifier, string referenceAssembly)
    {
        _appcastUrl = appcastUrl;
        Configuration = new Configuration(referenceAssembly);
    }

    public Configuration Configuration { get; }
    public UIFactory UIFactory { get; set; }
    public bool ShowsUIOnMainThread { get; set; }
    /// <summary>Kept for the caller; no installer is run here, so nothing is relaunched.</summary>
    public bool RelaunchAfterUpdate { get; set; }
    public SecurityProtocolType SecurityProtocolType { get; set; }

    /// <summary>Checks the feed and always shows the result: an update, none, or the error.</summary>
    public async Task<UpdateInfo> CheckForUpdatesAtUserRequest()
    {
        var info = await CheckForUpdates();
        await ShowUI(info);
        return info;
    }

    /// <summary>Checks the feed and shows a window only when an update is available.</summary>
    public async Task<UpdateInfo> CheckForUpdatesNoCheckingUI()
    {
        var info = await CheckForUpdates();
        if (info.Status == UpdateStatus.UpdateAvailable)
        {
            await ShowUI(info);
        }
        return info;
    }

    private async Task<UpdateInfo> CheckForUpdates()
    {
        var installed = Configuration.InstalledVersion;
        try
        {
            // SecurityProtocolType and SslProtocols share their values (Tls12 is 3072, the system
            // default is 0).
            using var handler = new HttpClientHandler { SslProtocols = (SslProtocols)(int)SecurityProtocolType };
            using var client = new HttpClient(handler);
            var appcast = XDocument.Parse(await client.GetStringAsync(_appcastUrl));
            var updates = appcast.Descendants("item")
                .Select(ReadItem)
                .Where(item => CompareVersions(item.Version, installed) > 0)
                .OrderByDescending(item => item.Version, Comparer<string>.Create(CompareVersions))
                .ToList();
            return new UpdateInfo(updates.Count > 0 ? UpdateStatus.UpdateAvailable : UpdateStatus.UpdateNotAvailable, updates);
        }
        catch (Exception e)
        {
            return new UpdateInfo(UpdateStatus.CouldNotDetermine, new List<AppCastItem>()) { Error = e.Message };
        }
    }

    private static AppCastItem ReadItem(XElement item)
    {
        var enclosure = item.Element("enclosure");
        return new AppCastItem
        {
            Title = (string)item.Element("title") ?? "",
            Version = (string)item.Element(SparkleNamespace + "version")
                      ?? (string)enclosure?.Attribute(SparkleNamespace + "version") ?? "",
            ReleaseNotes = ((string)item.Element("description") ?? "").Trim(),
        };
    }

    /// <summary>
    /// Compares dotted versions part by part as numbers, a missing part counting as 0, so "1.0.0"
    /// equals "1.0.0.0" and "1.10" is above "1.9".
    /// </summary>
    private static int CompareVersions(string a, string b)
    {
        var x = a.Split('.');
        var y = b.Split('.');
        for (var i = 0; i < Math.Max(x.Length, y.Length); i++)
        {
            var c = VersionPart(x, i).CompareTo(VersionPart(y, i));
            if (c != 0)
            {
                return c;
            }
        }
        return 0;
    }

    private static long VersionPart(string[] parts, int i) =>
        i < parts.Length && long.TryParse(new string(parts[i].Trim().TakeWhile(char.IsDigit).ToArray()), out var n) ? n : 0;

    private async Task ShowUI(UpdateInfo info)
    {
        if (UIFactory == null)
        {
            return;
        }
        if (ShowsUIOnMainThread)
        {
            await Dispatcher.UIThread.InvokeAsync(() => UIFactory.ShowResult(info, Configuration.InstalledVersion));
        }
        else
        {
            UIFactory.ShowResult(info, Configuration.InstalledVersion);
        }
    }
}

public class Configuration
{
    public Configuration(string referenceAssembly)
    {
        // The installed version is the reference assembly's; without that file, the program's own.
        var assembly = System.IO.File.Exists(referenceAssembly)
            ? AssemblyName.GetAssemblyName(referenceAssembly)
            : Assembly.GetEntryAssembly()?.GetName();
        InstalledVersion = assembly?.Version?.ToString() ?? "0";
    }

    public string InstalledVersion { get; }
}

public class UpdateInfo
{
    public UpdateInfo(UpdateStatus status, List<AppCastItem> updates)
    {
        Status = status;
        Updates = updates;
    }

    public UpdateStatus Status { get; }
    /// <summary>The feed's items newer than the installed version, newest first.</summary>
    public List<AppCastItem> Updates { get; }
    public string Error { get; init; } = "";
}

public class AppCastItem
{
    public string Title { get; init; } = "";
    public string Version { get; init; } = "";
    public string ReleaseNotes { get; init; } = "";
}
