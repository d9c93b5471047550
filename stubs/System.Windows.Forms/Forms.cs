// Stand-in for the parts of Windows Forms that the files name. Windows Forms makes Win32 windows,
// which Linux doesn't have: a control keeps its BackColor and has no window, so its Handle is zero
// (a NativeControlHost that returns it shows an empty area here).
using System.Drawing;

namespace System.Windows.Forms
{
    public class Control : IDisposable
    {
        public IntPtr Handle => IntPtr.Zero;

        public Color BackColor { get; set; }

        public void Dispose()
        {
        }
    }
}

namespace System.Windows.Forms.Integration
{
    /// <summary>Hosts a WPF element (the Child) in a Windows Forms control.</summary>
    public class ElementHost : Control
    {
        public object Child { get; set; }
    }
}
