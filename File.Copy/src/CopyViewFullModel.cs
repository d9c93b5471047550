/*
 * Exposes the shared copy task collection and a selected task for a view to bind, raising a change
 * notification when the selection changes.
 */
using System.Collections.ObjectModel;
using ReactiveUI;

namespace File.Copy;

public class CopyViewFullModel : ReactiveObject
{
    public CopyTaskModel? CurrentCopyTask
    {
        get => _currentCopyTask;
        set => this.RaiseAndSetIfChanged(ref _currentCopyTask, value);
    }

    /// <summary>
    /// Starts at the shared list's first task, or null if the list is empty at construction.
    /// </summary>
    private CopyTaskModel? _currentCopyTask = CopyTaskListManager.Instance.CopyTaskModels.FirstOrDefault();

    public ObservableCollection<CopyTaskModel> CopyTaskModels { get; set; } =
        CopyTaskListManager.Instance.CopyTaskModels;
}
