namespace TextControl.Properties;

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
///   A strongly typed resource class for looking up localized strings.
/// </summary>
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[DebuggerNonUserCode]
public class Resource
{
    private static ResourceManager? resourceMan;
    private static CultureInfo? resourceCulture;

    internal Resource()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("TextControl.Properties.Resource", typeof(Resource).Assembly);

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static CultureInfo? Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }

    /// <summary>
    ///   Looks up a localized string similar to Error.
    /// </summary>
    public static string Error => ResourceManager.GetString("Error", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Undo.
    /// </summary>
    public static string Undo => ResourceManager.GetString("Undo", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Redo.
    /// </summary>
    public static string Redo => ResourceManager.GetString("Redo", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Cut.
    /// </summary>
    public static string Cut => ResourceManager.GetString("Cut", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Copy.
    /// </summary>
    public static string Copy => ResourceManager.GetString("Copy", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Paste.
    /// </summary>
    public static string Paste => ResourceManager.GetString("Paste", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Select all.
    /// </summary>
    public static string SelectAll => ResourceManager.GetString("SelectAll", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Accept.
    /// </summary>
    public static string Accept => ResourceManager.GetString("Accept", resourceCulture)!;

    /// <summary>
    ///   Looks up a localized string similar to Ignore.
    /// </summary>
    public static string Reject => ResourceManager.GetString("Reject", resourceCulture)!;
}
