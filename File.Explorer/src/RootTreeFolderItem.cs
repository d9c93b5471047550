/*
 * Top tree node holding a single My Computer child; Refresh replaces that child with a freshly
 * built one and passes the current filter down to it.
 */
using File.Explorer.Properties;

namespace File.Explorer;

public class RootTreeFolderItem : TreeFolderItem
{
    public RootTreeFolderItem() : base(string.Empty, Resource.HomeName, null)
    {
        Refresh();
    }

    public TreeFolderItem MyComputerRoot { get; set; }

    public void Refresh()
    {
        InitializeChildren();
        MyComputerRoot = new MyComputerTreeFolderItem();
        MyComputerRoot.FileFolderFilter = FileFolderFilter;
        Children.Clear();
        Children.Add(MyComputerRoot);
        IsChildrenLoaded = true;
    }
}
