/*
 * Defines an abstract base for file viewers whose members all have overridable defaults: no
 * extensions, an empty name, priority 1, false from every bool method and no-op Prepare and
 * Cleanup.
 */
using System.Collections.Generic;

namespace QuickView.Common;

public abstract class QuickViewer()
{
    public virtual List<string> SupportedExtensions { get; } = [];
    public virtual string Name { get; } = "";
    public virtual int Priority { get; } = 1;

    public virtual bool Init()
    {
        return false;
    }
    public virtual bool CanHandle(string fullPath)
    {
        return false;
    }
    public virtual void Prepare(string path, ContextObject context)
    {
    }
    /// <summary>
    /// Two View overloads exist, one with a ContextObject and one with only a path, and both return
    /// false unless overridden.
    /// </summary>
    public virtual bool View(string path, ContextObject context)
    {
        return false;
    }

    public virtual void Cleanup()
    {
    }
    public virtual bool View(string fullPath)
    {
        return false;
    }
}
