/*
 * Hosts a WinForms WebView2 browser inside an Avalonia layout through NativeControlHost. Navigate
 * and SetHtml store their argument and forward it only if CoreWebView2 already exists; otherwise
 * the initialization-completed handler replays the stored value. CreateNativeControlCore builds
 * the control, returns its handle at once, and creates the browser environment asynchronously with
 * a user-data folder under ConfigSaveRootPath, finishing initialization on the Avalonia UI thread.
 * DestroyNativeControlCore detaches the handlers, stops and disposes the control, and clears the
 * field so later calls do nothing.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utils;
using File.Model;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace QuickViewer.WebView
{
    /// <summary>
    /// WebView2 Control Wrapper
    /// </summary>
    public class BrowserHost : NativeControlHost
    {
        public string ConfigSaveRootPath { get; set; } = "";

        /// <summary>
        /// Pending targets, replayed by the initialization handler for calls made before
        /// CoreWebView2 existed.
        /// </summary>
        private string _uri = "";
        private string _html = "";
        WebView2 _webview;

        public delegate void InitializationCompleted();
        public event InitializationCompleted OnInitializationCompleted;

        public delegate void NavigationCompleted();
        public event NavigationCompleted OnNavigationCompleted;


        public void Navigate(string uri)
        {
            _uri = uri;
            _webview?.CoreWebView2?.Navigate(uri);
        }

        public void SetHtml(string html)
        {
            _html = html;
            if (!string.IsNullOrEmpty(html))
            {
                // Drops any text before the first "<html>", but only when the tag is not already
                // at position 0. For "xx<html>..." idx is 2 and navigation starts at "<html>". The
                // field keeps the unstripped original, which is what a replay sends.
                int idx = html.IndexOf("<html>");
                if (idx > 0)
                {
                    html = html.Substring(idx);
                }
            }
            _webview?.CoreWebView2?.NavigateToString(html);
        }

        public void CopyAll()
        {
            // Both scripts are started without awaiting. Selection is requested before the copy so
            // that the copy covers the whole document.
            _webview?.ExecuteScriptAsync("document.execCommand(\"SelectAll\")");
            _webview?.ExecuteScriptAsync("document.execCommand(\"Copy\")");
        }

        public async Task<Bitmap> GetScreenshotAsync()
        {
            // Returns null when no control exists. Otherwise a PNG preview is written into memory
            // and rewound to position 0 so that Bitmap decodes it from the start.
            MemoryStream memStream = new MemoryStream();
            if (_webview == null)
                return default;

            await _webview.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, memStream);
            if (memStream != null && memStream.Length > 0)
            {
                memStream.Position = 0;
                return new Bitmap(memStream);
            }
            return default;
        }

        protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
        {
            _webview = new();
            _webview.CoreWebView2InitializationCompleted += _webview_CoreWebView2InitializationCompleted;
            _webview.NavigationCompleted += _webview_NavigationCompleted;

            // An empty path falls back to the shared Setting value, and the result is written back
            // to the property.
            if (string.IsNullOrEmpty(ConfigSaveRootPath))
            {
                ConfigSaveRootPath = Setting.Instance.ConfigSaveRootPath;
            }
            string userData = Path.Combine(ConfigSaveRootPath, "BrowserUserData");
            // The continuation may run off the UI thread, so Invoke moves initialization back onto
            // it. environment.Result rethrows a failed creation inside the try, where it is
            // logged.
            CoreWebView2Environment.CreateAsync(null, userData, null)
            .ContinueWith(environment =>
            {
                Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                {
                    try
                    {
                        _webview.EnsureCoreWebView2Async(environment.Result);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                });
            });
            // The handle is returned before the browser is ready; the stored navigation happens
            // later, in the completion handler.
            return new PlatformHandle(_webview.Handle, "WebView2");
        }

        private void _webview_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            OnNavigationCompleted?.Invoke();
        }

        private void _webview_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // If both a URI and HTML are stored, they are issued in that order.
            if (!string.IsNullOrEmpty(_uri))
            {
                _webview?.CoreWebView2?.Navigate(_uri);
            }
            if (!string.IsNullOrEmpty(_html))
            {
                _webview?.CoreWebView2?.NavigateToString(_html);
            }
            OnInitializationCompleted?.Invoke();
        }

        protected override void DestroyNativeControlCore(IPlatformHandle control)
        {
            try
            {
                if (_webview == null)
                    return;
                // Handlers are removed before Dispose so that no events reach this object
                // afterwards.
                _webview.CoreWebView2InitializationCompleted -= _webview_CoreWebView2InitializationCompleted;
                _webview.NavigationCompleted -= _webview_NavigationCompleted;
                if (_webview.CoreWebView2 != null)
                {
                    _webview.CoreWebView2?.Stop();
                }
                _webview.Dispose();
                _webview = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

    }
}
