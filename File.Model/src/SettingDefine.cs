/*
 * Static names, update URLs and virtual path strings shared by the settings classes;
 * FileExplorerSetting uses VirtualPathMyComputer as its value for an empty path.
 */
using System.IO;

namespace File.Model
{
    public static class SettingDefine
    {
        public const string ReferenceAssembly = "File.UI.dll";
        public const string AssemblyUpdater = "AutoUpdater.exe";
        public static bool IsPro { get; set; } = true;
        public static string ProductName { get; set; } = "PelvaTor";
        public static string CompanyName { get; set; } = "PelvaTor";
        public static string UrlWebRoot { get; } = $"https://pelvator.example";
        /// <summary>
        /// Built from ProductName once, when the type initializes; changing ProductName afterwards
        /// leaves these URLs unchanged. File.UI.appsettings.json may set them.
        /// </summary>
        public static string UrlAppCast { get; set; } = $"{UrlWebRoot}/m/update/{ProductName.ToLower()}/appcast.xml";
        /// <summary>
        /// Like UrlAppCast, this relies on static initializers running in textual order: UrlWebRoot
        /// and ProductName are declared above, and would otherwise still be null here.
        /// </summary>
        public static string UrlCheckUpdate { get; set; } = $"{UrlWebRoot}/m/update/check/?product={ProductName.ToLower()}";
        public static string VirtualPathHeader { get; } = $"pelvator://";
        /// <summary>
        /// Virtual paths use VirtualPathHeader as a prefix, joined by plain concatenation.
        /// </summary>
        public static string VirtualPathMyComputer { get; } = VirtualPathHeader + "MyComputer";
        public static string VirtualPathSearch { get; } = VirtualPathHeader + "Search";
    }
}
