/*
 * A window that hosts mediaPlayerView bound to its own MediaPlayerViewModel. When the window
 * opens, it plays InitFullPath and loads that file's folder into the playlist through the view.
 * For audio paths it switches to a compact layout. It also watches IsButtonVisible to swap the
 * content background between the window background and the player color.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Libs.UI;
using Utils;
using Avalonia.Media;
using Avalonia.Threading;
using VideoLib.Properties;

namespace VideoLib
{
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
    public partial class WindowPlayer : NewWindow
    {
        MediaPlayerViewModel Model { get; set; } = new MediaPlayerViewModel();
        public string InitFullPath { get; set; } = "";

        public WindowPlayer()
        {
            InitWindow();
        }

        public WindowPlayer(string initFullPath)
        {
            InitFullPath = initFullPath;
            InitWindow();
            InitAudio();
        }
        
        void InitWindow()
        {
            // DataContext and handlers are attached before InitializeComponent, so bindings
            // created while loading the markup resolve against Model.
            DataContext = Model;
            Opened += WindowPlayer_Opened;
            Model.PropertyChanged += Model_PropertyChanged;
            InitializeComponent();
        }

        void InitAudio()
        {
            // Audio files get a fixed 400-wide window sized to its content height, without
            // minimize, maximize or full-screen buttons, and with a separate status key.
            if (VideoHelper.IsAudio(InitFullPath))
            {
                SizeToContent = SizeToContent.Height;
                WindowStatusKey = "WindowAudioPlayer";
                IsMinimizeButtonVisible = false;
                IsMaximizeButtonVisible = false;
                IsFullScreenButtonVisible = false;
                Width = 400;
            }
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            // Called again here so that a path assigned through InitFullPath after the
            // parameterless constructor still gets the audio layout.
            InitAudio();
            base.OnLoaded(e);
        }

        private void WindowPlayer_Opened(object? sender, EventArgs e)
        {
            // Runs on Opened rather than in the constructor, so the view exists before playback
            // and playlist loading begin.
            mediaPlayerView.PlayFile(InitFullPath);
            mediaPlayerView.UpdateFolderFiles(InitFullPath);
        }

        private void Model_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Model is null)
                return;
            
            if (e.PropertyName == nameof(Model.IsButtonVisible))
            {
                // While buttons are shown, the content uses the window background. While they are
                // hidden, it takes the player color.
                if (Model.IsButtonVisible)
                    MainContentBackground = this.Background;
                else
                    MainContentBackground = Model.PlayerBackgroundBrush;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // After the base handling, both Escape and Space close the window and mark the key as
            // handled.
            if (e.Key == Key.Escape || e.Key == Key.Space)
            {
                Close();
                e.Handled = true;
                return;
            }
        }
    }
}
