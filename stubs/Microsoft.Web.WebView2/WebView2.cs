// Stand-in for the WebView2 Windows Forms control, whose browser engine is Windows only. No page
// is rendered or run here: initialization completes, each navigation completes with nothing
// shown, a script gives "null" and a preview capture writes no bytes.
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2CapturePreviewImageFormat
    {
        Png,
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment()
        {
        }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, object options)
            => Task.FromResult(new CoreWebView2Environment());
    }

    public class CoreWebView2
    {
        private readonly Action _navigated;

        internal CoreWebView2(Action navigated) => _navigated = navigated;

        /// <summary>
        /// Unlike WebView2, which raises NavigationCompleted later, once the page has loaded, this
        /// stub raises it before Navigate returns and ignores the uri.
        /// </summary>
        public void Navigate(string uri) => _navigated();

        public void NavigateToString(string htmlContent) => _navigated();

        public Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream) => Task.CompletedTask;

        public void Stop()
        {
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : System.Windows.Forms.Control
    {
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// The environment is ignored, and on the first call CoreWebView2InitializationCompleted is
        /// raised before this method returns, whereas WebView2 raises it once the browser has
        /// started.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2(() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs()));
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs());
            }
            return Task.CompletedTask;
        }

        public Task<string> ExecuteScriptAsync(string javaScript) => Task.FromResult("null");
    }
}
