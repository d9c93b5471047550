namespace Libs.UI;

public static class UtilLib
{
    /// <summary>
    /// Opens the URL in the system's browser; a blank URL does nothing.
    /// </summary>
    public static void OpenUrl(string url) => WindowLogin.OpenUrl(url);
}
