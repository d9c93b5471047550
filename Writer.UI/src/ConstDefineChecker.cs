/*
 * Holds a second set of names, file names and addresses with the same shape as ConstDefine but its
 * own roots; here the product name goes into addresses as written, not lowercased.
 */
namespace Writer.UI;

public static class ConstDefineChecker
{
    public static string ProductName { get; set; } = $"client";
    public static string CompanyName { get; set; } = "PelroVan";

    public static string UrlWebRoot { get; } = "https://pelrovan.com";

    public static string UrlApiRoot { get; } = "https://api.pelrovan.com/api/v6";

    /// <summary>
    /// MainWindowModel.WithChecker probes for this same file name through its own literal, so
    /// renaming one does not rename the other.
    /// </summary>
    public const string ReferenceAssembly = $"CheckerNative.dll";
    /// <summary>
    /// A compile-time constant equal to ProductName's initial value; it stays fixed if ProductName
    /// is reassigned.
    /// </summary>
    public const string ProductNameChecker = "client";
    /// <summary>
    /// Built once during type initialization from the values above, so later changes to ProductName
    /// do not reach this or the other derived addresses.
    /// </summary>
    public static string UrlAppCast { get; set; } = $"{UrlWebRoot}/m/update/{ProductName}/appcast.xml";

    /// <summary>
    /// Unlike ConstDefine.UrlHome, this one carries a query string.
    /// </summary>
    public static string UrlHome { get; set; }=$"{UrlWebRoot}/?app";
    
    public static string UrlVip { get; set; } = $"{UrlWebRoot}/vip/?from=app&product={ProductName}";

    public static string UrlCheckUpdate { get; set; } = $"{UrlWebRoot}/m/update/check/?product={ProductName}";

    public static string UrlLogin { get; set; } = $"{UrlWebRoot}/login/";

    public static string UrlDashboard { get; set; } = $"{UrlWebRoot}/dashboard/";

    public static string UrlNotepad { get; set; } = $"{UrlWebRoot}/notepad/";

    public static string UrlLoginCallback { get; set; } = $"{UrlApiRoot}/auth/login-callback/";

    public static string UrlGetAuthInfo { get; set; } = $"{UrlApiRoot}/auth/get-auth-info/";

    public static string UrlCheck { get; set; } = $"{UrlApiRoot}/check/";

    public static string UrlGenerate { get; set; } = $"{UrlApiRoot}/generate/";
    public const string AssemblyUpdater = "AutoUpdater.exe";
}
