/*
 * Finds and runs file viewers loaded as plugins. The singleton loads the plugins once in its
 * constructor and keeps them sorted by Priority. GetQuickViewer returns the first viewer whose
 * CanHandle accepts an existing file. View prepares that viewer with the shared ContextObject and
 * first lets it show the file itself; a QuickViewWindow is created to host it only when it
 * declines.
 */
using Utils;
using PluginManager;
using PluginManager.Events;
using System.Security.Principal;
using QuickView.Common;
using Avalonia.Media;

namespace QuickView;

public class QuickViewerManager
{
    public const string QuickViewerDllPrefix = "QuickViewer.";

    public List<QuickView.Common.QuickViewer> QuickViewers { get; set; } = [];

    public ContextObject ContextObject { get; set; } = new();

    public static QuickViewerManager Instance { get; } = new();

    #region Initialization

    private QuickViewerManager()
    {
        LoadPlugins();
    }

    public void LoadPlugins()
    {
        // Plugins are searched in the folder of the running assembly; without that folder nothing
        // loads and the list stays empty.
        var runningdir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        if (string.IsNullOrEmpty(runningdir))
        {
            return;
        }

        var manager = new PluginManager<QuickView.Common.QuickViewer>(runningdir);
        manager.OnInstanceCreated += (s, e) =>
        {
            if (e.Instance is not null)
            {
                AddQuickViewer(e.Instance);

                Logger.Debug($"Loaded QuickViewer: {e.Assembly?.Location}");
            }
        };

        // Only files whose name starts with the prefix are loaded, for example
        // "QuickViewer.Pdf.dll".
        manager.Load(s => Path.GetFileName(s).StartsWith(QuickViewerDllPrefix));

        // Ascending order: a viewer with Priority 1 is asked before one with 5, so lower values
        // win when several viewers can handle a file.
        QuickViewers.Sort((x, y) => x.Priority - y.Priority);
    }

    public void AddQuickViewer(QuickView.Common.QuickViewer viewer)
    {
        if (viewer is null)
        {
            throw new ArgumentNullException(nameof(viewer), "Viewer cannot be null.");
        }

        QuickViewers.Add(viewer);
    }

    #endregion

    /// <summary>
    /// Returns null for an empty path, a missing file, or when no viewer accepts the file.
    /// </summary>
    public QuickView.Common.QuickViewer? GetQuickViewer(string filePath)
    {
        if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
        {
            return null;
        }

        foreach (var viewer in QuickViewers)
        {
            if(viewer.CanHandle(filePath))
            {
                return viewer;
            }
        }

        return null;
    }

    public void View(string filePath)
    {
        var viewer = GetQuickViewer(filePath);
        if(viewer is null)
        {
            return;
        }

        try
        {
            viewer.Prepare(filePath, ContextObject);

            // A false result means the viewer did not show the file on its own and needs the
            // hosted window.
            if (!viewer.View(filePath))
            {
                ViewInQuickView(filePath, viewer);
            }
        }
        catch(Exception ex)
        {
            Logger.Error(ex);
        }
    }
    private void ViewInQuickView(string filePath, QuickView.Common.QuickViewer viewer)
    {
        var _quickViewWindow = new QuickViewWindow
        {
            QuickViewer = viewer
        };
        _quickViewWindow.Closing += (s, e) => _quickViewWindow = null;

        _quickViewWindow.SetFilePath(filePath);

        // The panel is set on the context before View is called, so the viewer can place its
        // content inside this window.
        ContextObject.ViewerParentControl = _quickViewWindow.ViewerParentControl;

        // A viewer that can't show the file leaves the window unshown.
        if (viewer.View(filePath, ContextObject))
        {
            _quickViewWindow.Show();
        }
    }

    public bool IsSupportedQuickView(string? filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return false;
        }

        return GetQuickViewer(filePath) is not null;
    }
}
