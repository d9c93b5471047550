using System.Reflection;
using PluginManager.Events;

namespace PluginManager;

/// <summary>
/// Loads the plug-in assemblies of one folder and creates an instance of each public concrete
/// type that is a T.
/// </summary>
public class PluginManager<T> where T : class
{
    public string Folder { get; }

    public event EventHandler<InstanceCreatedEventArgs<T>> OnInstanceCreated;

    public PluginManager(string folder)
    {
        Folder = folder;
    }

    /// <summary>
    /// Loads every dll of the folder (not its subfolders) whose path passes the filter. A dll that
    /// fails to load or a type that fails to construct is skipped.
    /// </summary>
    public void Load(Func<string, bool> pathFilter)
    {
        if (!Directory.Exists(Folder))
            return;

        foreach (var path in Directory.GetFiles(Folder, "*.dll").OrderBy(p => p))
        {
            if (pathFilter != null && !pathFilter(path))
                continue;

            Assembly assembly;
            Type[] types;
            try
            {
                assembly = Assembly.LoadFrom(path);
                types = assembly.GetExportedTypes();
            }
            catch (Exception ex)
            {
                Utils.Logger.Error(ex);
                continue;
            }

            foreach (var type in types)
            {
                if (type.IsAbstract || type.IsInterface || !typeof(T).IsAssignableFrom(type)
                    || type.GetConstructor(Type.EmptyTypes) is null)
                    continue;
                try
                {
                    var instance = (T)Activator.CreateInstance(type);
                    OnInstanceCreated?.Invoke(this, new InstanceCreatedEventArgs<T>(instance, assembly));
                }
                catch (Exception ex)
                {
                    Utils.Logger.Error(ex);
                }
            }
        }
    }
}
