/*
 * Code-behind for a user control whose constructor only loads its XAML-declared content.
 */
namespace File.Explorer;

using System.Collections.Concurrent;
using System.IO;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using File.Base;
using File.Copy;
using File.Model;
using File.Rename;
using IconPacks.Avalonia.PhosphorIcons;
using ReactiveUI;
using Utils;
using Setting = File.Model.Setting;

public partial class TaskPanel : UserControl
{
    public TaskPanel()
    {
        // This must run before the control's XAML-declared children exist for use.
        InitializeComponent();
    }
}
