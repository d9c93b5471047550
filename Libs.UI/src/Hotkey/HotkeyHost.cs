/*
 * Pairs a control with a HotkeyService built for that control when the host is constructed.
 */
using Avalonia.Controls;

namespace Libs.UI.Hotkey
{
    internal class HotkeyHost
    {
        public HotkeyService HotkeyService { get; set; }
        public Control Control { get; set; }

        public HotkeyHost(Control control)
        {
            Control = control;
            HotkeyService = new HotkeyService(Control);
        }
    }
}
