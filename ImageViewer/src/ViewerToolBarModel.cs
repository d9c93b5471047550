/*
 * Holds the path of the file the toolbar shows. Setting FullFileName also raises a change for
 * Name, the file-name part taken from that path.
 */
using File.Base;
using File.Model;
using ReactiveUI;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text.Json.Nodes;
using Utils;
using static System.Net.Mime.MediaTypeNames;

namespace ImageViewer;

public class ViewerToolBarModel : ReactiveObject
{
    private string _fullPath;
    public string FullFileName { set { this.RaiseAndSetIfChanged(ref _fullPath, value); this.RaisePropertyChanged(nameof(Name)); } get { return _fullPath; } }
    public string Name { get { return Path.GetFileName(FullFileName); } }


}
