/*
 * Code-behind for the control: whenever its data context becomes an ImageInformationControlModel,
 * it keeps a reference to that model and subscribes to the model's property change notifications.
 */
using Avalonia.Controls;
using System.ComponentModel;

namespace ImageViewer
{
    public partial class ImageInformationControl : UserControl
    {
        public ImageInformationControlModel? FavoriteControlModel { get; set; }
        public ImageInformationControl()
        {
            // Subscribing before InitializeComponent means a data context assigned while the
            // markup loads is also caught.
            this.DataContextChanged += FavoriteControl_DataContextChanged;
            InitializeComponent();
        }

        private void FavoriteControl_DataContextChanged(object? sender, EventArgs e)
        {
            FavoriteControlModel = this.DataContext as ImageInformationControlModel;
            if(FavoriteControlModel != null)
            {
                FavoriteControlModel.PropertyChanged += FavoriteControlModel_PropertyChanged;
            }
        }

        private void FavoriteControlModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            
        }
    }
}
