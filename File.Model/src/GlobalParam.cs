/*
 * Process-wide singleton holding a settable reference to the main window.
 */
using Avalonia.Controls;

namespace File.Model
{
    public class GlobalParam
    {
        public Window WindowMain { get; set; }
        public static GlobalParam Instance { get; } = new GlobalParam();
    }
}
