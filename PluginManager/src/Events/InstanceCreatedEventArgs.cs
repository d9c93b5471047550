/*
 * Carries one newly created plug-in object together with the assembly its type came from.
 */
using System.Reflection;

namespace PluginManager.Events;

public class InstanceCreatedEventArgs<T> : EventArgs
{
    public InstanceCreatedEventArgs(T instance, Assembly assembly)
    {
        Instance = instance;
        Assembly = assembly;
    }

    public T Instance { get; }
    public Assembly Assembly { get; }
}
