/*
 * Empty options object; Setting.Inited still subscribes to its change notifications.
 */
using ReactiveUI;

namespace File.Model
{
    public class VideoSetting : ReactiveObject
    {
    }
}
