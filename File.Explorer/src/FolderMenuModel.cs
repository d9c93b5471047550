/*
 * Data context for the folder menu: optional shared settings plus an eagerly created root item.
 */
using File.Model;
using ReactiveUI;

namespace File.Explorer
{
    public class FolderMenuModel:ReactiveObject
    {
        public FileExplorerSetting? FileExplorerSetting { get; set; }
        public  FolderRootItem FolderRootItem { get; set; }=new FolderRootItem();
    }
}
