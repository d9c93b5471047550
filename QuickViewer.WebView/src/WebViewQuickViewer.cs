/*
 * Registers a quick-view plugin for MHT, MHTML, HTM and HTML files. Its context View call replaces
 * the parent's children with a BrowserHost pointed at the file path, which loads once the host's
 * browser finishes initializing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using QuickView.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuickViewer.WebView
{
    public class WebViewQuickViewer : QuickView.Common.QuickViewer
    {
        public override string Name { get; } = "WebViewQuickViewer";
        public override int Priority { get; } = 1;
        public override List<string> SupportedExtensions { get; } = new List<string> { ".mht", ".mhtml",".htm",".html" };

        public override bool Init()
        {
            return true;
        }

        public override bool CanHandle(string fullPath)
        {
            // Lower-casing makes the match case-insensitive, so "Page.HTML" yields ".html" and is
            // accepted.
            return SupportedExtensions.Contains(System.IO.Path.GetExtension(fullPath).ToLower());
        }

        public override void Prepare(string path, ContextObject context)
        {

        }

        public override bool View(string path, ContextObject context)
        {
            if (!CanHandle(path))
                return false;

            if (context.ViewerParentControl == null)
                return false;

            // Clearing first leaves only the new browser in the parent.
            context.ViewerParentControl.Children.Clear();
            var web = new BrowserHost();
            // Called before the host is attached, so the path is only stored here and navigated to
            // after initialization.
            web.Navigate(path);
            web.Margin = new Avalonia.Thickness(5, 0, 5, 5);
            context.ViewerParentControl.Children.Add(web);
            return true;
        }

        public override void Cleanup()
        {

        }

        /// <summary>
        /// Always returns false: rendering needs the parent control supplied through a context.
        /// </summary>
        public override bool View(string fullPath)
        {
            return false;
        }
    }
}
