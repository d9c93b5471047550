using System.Collections.ObjectModel;
using ReactiveUI;

namespace File.Copy
{
    /// <summary>
    /// Single shared list of tasks: CopyTaskModels keeps every task, CopyingTaskModels only those
    /// not yet finished.
    /// </summary>
    public class CopyTaskListManager : ReactiveObject
    {
        public ObservableCollection<CopyTaskModel> CopyTaskModels { get; set; } =
            new();

        public ObservableCollection<CopyTaskModel> CopyingTaskModels { get; set; } =
            new();

        public static CopyTaskListManager Instance { get; } = new();

        private CopyTaskListManager() { }

        public CopyTaskModel AddNewCopyTask(FileCopyOption fileCopyOption)
        {
            var copyTask = new CopyTaskModel();
            // A task leaves CopyingTaskModels once IsEverythingDone is true, but it stays in
            // CopyTaskModels.
            copyTask.CopyTask.CopyTaskStatusChanged += (s, e) =>
            {
                if (copyTask.CopyTask.IsEverythingDone)
                {
                    Avalonia.Threading.Dispatcher.UIThread.Post(() => CopyingTaskModels.Remove(copyTask));
                }
            };
            CopyTaskModels.Add(copyTask);
            CopyingTaskModels.Add(copyTask);
            // Copying starts about one second later, posted to the UI thread that owns the task's
            // bound properties, so AddNewCopyTask returns at once with the task already listed.
            Task.Run(() =>
            {
                Thread.Sleep(1000);
                Avalonia.Threading.Dispatcher.UIThread.Post(() => copyTask.BeginCopy(fileCopyOption));
            });
            return copyTask;
        }
    }
}
