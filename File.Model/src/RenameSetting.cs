/*
 * Rename options held as plain auto-properties with defaults; assigning them raises no change
 * notification.
 */
using ReactiveUI;

namespace File.Model
{
    public class RenameSetting : ReactiveObject
    {
        public RenameType RenameType { get; set; }
        public string TimeFormat { get; set; } = "(yyyy-MM-dd)";
        public string AppendString { get; set; } = "(new)";
    }
}
