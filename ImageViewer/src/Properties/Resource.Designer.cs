using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace ImageViewer.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0"), DebuggerNonUserCode]
    public class Resource
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resource()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("ImageViewer.Properties.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string FullScreen { get { return ResourceManager.GetString(nameof(FullScreen), resourceCulture); } }
        public static string More { get { return ResourceManager.GetString(nameof(More), resourceCulture); } }
        public static string Next { get { return ResourceManager.GetString(nameof(Next), resourceCulture); } }
        public static string Prev { get { return ResourceManager.GetString(nameof(Prev), resourceCulture); } }
        public static string Rotate90CCW { get { return ResourceManager.GetString(nameof(Rotate90CCW), resourceCulture); } }
        public static string Rotate90CW { get { return ResourceManager.GetString(nameof(Rotate90CW), resourceCulture); } }
        public static string ShowGallery { get { return ResourceManager.GetString(nameof(ShowGallery), resourceCulture); } }
        public static string ShowProperties { get { return ResourceManager.GetString(nameof(ShowProperties), resourceCulture); } }
        public static string ShowVideo { get { return ResourceManager.GetString(nameof(ShowVideo), resourceCulture); } }
        public static string WheelZoom { get { return ResourceManager.GetString(nameof(WheelZoom), resourceCulture); } }
        public static string WindowTitle { get { return ResourceManager.GetString(nameof(WindowTitle), resourceCulture); } }
    }
}
