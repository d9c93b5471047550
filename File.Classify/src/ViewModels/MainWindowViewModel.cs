/*
 * Holds one MainContentViewModel, created in the constructor and exposed through a get-only
 * property.
 */
using System.Reactive;
using ReactiveUI;
using File.Classify.Models;

namespace File.Classify.ViewModels;

public class MainWindowViewModel : ViewModelBase
{
    public MainWindowViewModel()
    {
        // 初始化各个模块的ViewModel
        MainContentViewModel = new MainContentViewModel();
    }



    public MainContentViewModel MainContentViewModel { get; }


}
