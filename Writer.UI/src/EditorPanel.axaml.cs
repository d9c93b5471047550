/*
 * Hosts one text editor with a status bar. Its model only decides whether the status bar shows,
 * the constructor wires the status bar to the editor's EditorInfo, and file loading is passed
 * straight to the text box.
 */
using Avalonia.Controls;
using EditorCore;
using ReactiveUI;
using System.Threading.Tasks;
using Ursa.Controls;

namespace Writer.UI
{
    #region EditorPanelModel
    public class EditorPanelModel : ReactiveObject
    {
        public bool ShowStatusBar
        {
            get => _showStatusBar;
            set
            {
                this.RaiseAndSetIfChanged(ref _showStatusBar, value);
            }
        }
        bool _showStatusBar = true;
    }
    #endregion

    #region EditorPanel
    public partial class EditorPanel : UserControl
    {
        #region Models
        public EditorPanelModel Model { get; set; } = new EditorPanelModel();
        #endregion

        #region EditorPanel
        public EditorPanel()
        {
            DataContext = Model;
            InitializeComponent();

            // Must follow InitializeComponent, which creates statusBar and textBox from the
            // markup.
            statusBar.Model.AttachEditorInfo(textBox.EditorInfo);
        }
        #endregion

        #region Funcs
        public async Task LoadFileAsync(string fullFileName)
        {
           await textBox.LoadFileAsync(fullFileName);
        }
        #endregion
    }
    #endregion
}
