namespace File.Model.Properties;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCode()]
public class Resource
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Resource()
    {
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (object.ReferenceEquals(resourceMan, null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("File.Model.Properties.Resource", typeof(Resource).Assembly);
                resourceMan = temp;
            }

            return resourceMan;
        }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return resourceCulture;
        }

        set
        {
            resourceCulture = value;
        }
    }

    /// <summary>
    ///   Looks up a localized string similar to Select All.
    /// </summary>
    public static string SelectAll => ResourceManager.GetString("SelectAll", resourceCulture);

    /// <summary>
    ///   Looks up a localized string similar to Select None.
    /// </summary>
    public static string SelectNone => ResourceManager.GetString("SelectNone", resourceCulture);

    /// <summary>
    ///   Looks up a localized string similar to Invert Selection.
    /// </summary>
    public static string SelectInvert => ResourceManager.GetString("SelectInvert", resourceCulture);

    /// <summary>
    ///   Looks up a localized string similar to Select Same Type.
    /// </summary>
    public static string SelectSameType => ResourceManager.GetString("SelectSameType", resourceCulture);

    /// <summary>
    ///   Looks up a localized string similar to Select Folders.
    /// </summary>
    public static string SelectFolder => ResourceManager.GetString("SelectFolder", resourceCulture);

    /// <summary>
    ///   Looks up a localized string similar to Select Files.
    /// </summary>
    public static string SelectFile => ResourceManager.GetString("SelectFile", resourceCulture);
}
