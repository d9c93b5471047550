/*
 * Base for draggable items: IsDragOver raises change notifications, while GetDropEffect defaults
 * to Copy and GetFullPath to null, for subclasses to override.
 */
using Avalonia.Input;
using ReactiveUI;

namespace File.Model
{
    public class DragableItem : ReactiveObject
    {
        private bool _isDraOver;
        public bool IsDragOver
        {
            get => _isDraOver;
            set => this.RaiseAndSetIfChanged(ref _isDraOver, value);
        }

        public virtual DragDropEffects GetDropEffect()
        {
            return DragDropEffects.Copy;
        }

        public virtual string GetFullPath() => null;
    }
}
