// Stand-in for the project's web services, which can't be reached here: a small server on
// 127.0.0.1 (port 5180 unless "--urls" says otherwise) with one route table. It serves the update
// feed that AutoUpdater reads (feed/<product>/appcast.xml, or the folder given by "--feed") and the
// check-update URL, where a program reports its installed version, and the text-check and
// sign-in API of CheckLib (CheckApi.cs).
using System.Collections.Concurrent;

namespace LocalServer;

public static class LocalServer
{
    public const string DefaultUrl = "http://127.0.0.1:5180";

    /// <summary>The reported installs, "product version", in the order they came.</summary>
    public static ConcurrentQueue<string> UpdateChecks { get; } = new();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        if (builder.Configuration["urls"] == null)
        {
            builder.WebHost.UseUrls(DefaultUrl);
        }
        var feed = builder.Configuration["feed"] ?? Path.Combine(AppContext.BaseDirectory, "feed");
        var app = builder.Build();

        // Update feed (AutoUpdater; File's SettingDefine and the Writer's ConstDefine/ConstDefineChecker).
        app.MapGet("/m/update/check/", (string product, string version) =>
        {
            UpdateChecks.Enqueue($"{product} {version}");
            Console.WriteLine($"update check: {product} {version}");
            return Results.Ok();
        });
        app.MapGet("/m/update/{product}/appcast.xml", (string product) =>
        {
            var path = Path.Combine(feed, product, "appcast.xml");
            return System.IO.File.Exists(path) ? Results.File(path, "application/xml") : Results.NotFound();
        });
        // CheckLib's text-check and sign-in API (the Writer).
        CheckApi.Map(app);
        return app;
    }
}
