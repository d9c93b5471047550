/*
 * Holds the application's names, library file names and web addresses as static members, with each
 * address built from the web root or API root and, for the update and membership addresses, the
 * lowercased product name.
 */
namespace Writer.UI;

public static class ConstDefine
{
    public static string ProductName { get; set; } = "Renrirex";

    public static string CompanyName { get; set; } = "Renrirex";

    public static string UrlWebRoot { get; } = "https://renrirex.com";

    public static string UrlApiRoot { get; } = "https://renrirex.com/api/v6";

    public const string ReferenceAssembly = "Writer.UI.dll";
    /// <summary>
    /// Static initializers run in textual order, so ProductName and UrlWebRoot are already set
    /// here; each derived address is computed once, so assigning ProductName later leaves this and
    /// the others unchanged.
    /// </summary>
    public static string UrlAppCast { get; set; } = $"{UrlWebRoot}/m/update/{ProductName.ToLower()}/appcast.xml";

    public static string UrlHome { get; set; } = $"{UrlWebRoot}/";
    
    public static string UrlVip { get; set; } = $"{UrlWebRoot}/vip/?from=app&product={ProductName.ToLower()}";

    public static string UrlCheckUpdate { get; set; } = $"{UrlWebRoot}/m/update/check/?product={ProductName.ToLower()}";

    public static string UrlLogin { get; set; } = $"{UrlWebRoot}/login/";

    public static string UrlDashboard { get; set; } = $"{UrlWebRoot}/dashboard/";

    public static string UrlNotepad { get; set; } = $"{UrlWebRoot}/notepad/";

    /// <summary>
    /// Endpoints from here down build on UrlApiRoot, not UrlWebRoot.
    /// </summary>
    public static string UrlLoginCallback { get; set; } = $"{UrlApiRoot}/auth/login-callback/";

    public static string UrlGetAuthInfo { get; set; } = $"{UrlApiRoot}/auth/get-auth-info/";

    public static string UrlCheck { get; set; } = $"{UrlApiRoot}/check/";

    public static string UrlGenerate { get; set; } = $"{UrlApiRoot}/generate/";
    public const string AssemblyUpdater = "AutoUpdater.exe";
}
