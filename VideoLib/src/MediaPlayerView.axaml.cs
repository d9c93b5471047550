/*
 * Code-behind for a media player control that keeps a view model and an embedded player in step.
 * The control listens to player events, and one timer hides the controls two seconds after the
 * pointer last moved. A second timer copies duration and position from the player into the model
 * every 100 ms while playback is in the Play state. Seeking is split in two: while a drag flag is
 * set, changes to PositionPercent only update Model.Position, and the player is moved once, when
 * the drag or press ends. It also lists the neighbouring media files in a folder for previous and
 * next navigation, and toggles full screen on the host window.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using DynamicData;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using MediaState = System.Windows.Controls.MediaState;
using Utils;

namespace VideoLib
{
    public partial class MediaPlayerView : UserControl
    {
        /// <summary>
        /// Fires once after 2000 ms, because its Elapsed handler stops it. Pointer movement
        /// restarts it.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Runs on a thread-pool thread, and each tick marshals to the UI thread.
        /// </summary>
        private System.Timers.Timer _timerPlaying;
        private bool _isPointerOverToolBar = false;
        /// <summary>
        /// Last pointer position that counted as a move; stays null until the first move is seen.
        /// </summary>
        private Avalonia.Point? _pointOld;
        /// <summary>
        /// Window state saved on entering full screen, so that leaving full screen can restore it.
        /// </summary>
        private Avalonia.Controls.WindowState _windowState;
        /// <summary>
        /// True while the user holds the position slider, so that polling does not overwrite the
        /// position being chosen.
        /// </summary>
        private bool _isPositonDragging = false;
        public MediaPlayerViewModel Model { get; set; }
        public EventHandler PrevVideoEvent { get; set; }
        public EventHandler NextVideoEvent { get; set; }
        public MediaPlayerView()
        {
            // Subscribed before InitializeComponent, so a DataContext assigned while the markup
            // loads still sets Model.
            DataContextChanged += MediaPlayerView_DataContextChanged;
            Loaded += MediaPlayerView_Loaded;
            InitializeComponent();

            mediaPlayer.LeftButtonUp += MediaPlayer_LeftButtonUp;
            mediaPlayer.LeftButtonDoubleClick += MediaPlayer_LeftButtonDoubleClick;
            mediaPlayer.MouseMove += MediaPlayer_MouseMove;
            mediaPlayer.MediaStateChanged += MediaPlayer_MediaStateChanged;

            // Without a native player window (the stand-in here) no window messages come, and the
            // pointer over the video area reveals the controls the same way.
            videoGrid.PointerMoved += (s, e) => MediaPlayer_MouseMove(s, e.GetPosition(mediaPlayer));
            toolBar.PointerEntered += ToolBar_PointerEntered;
            toolBar.PointerExited += ToolBar_PointerExited;

            _timer = new System.Timers.Timer(2000);
            _timer.Elapsed += (sender, e) =>
            {
                _timer?.Stop();
                Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                {
                    // Controls stay visible for audio and while paused, since there is no picture
                    // to uncover.
                    if (Model is not null && Model.IsPlaying && !Model.IsAudio)
                    {
                        Model.IsButtonVisible = false;
                    }
                });
            };
            _timer?.Start();

            _timerPlaying = new System.Timers.Timer(100);
            _timerPlaying.Elapsed += (sender, e) =>
            {
                try
                {
                    Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                    {
                        try
                        {
                            if (Model is not null && Model.IsPlaying)
                            {
                                // Skipping the copy while dragging keeps the slider under the
                                // user's pointer instead of snapping back to the playing position.
                                if (_isPositonDragging == false)
                                {
                                    Model.Duration = mediaPlayer.Duration;
                                    Model.Position = mediaPlayer.Position;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                }
                catch (Exception ex)
                {
                }
            };
        }
        protected override void OnUnloaded(RoutedEventArgs e)
        {
            // Both timers are stopped before playback ends, so no tick reaches a player that is
            // shutting down.
            _timer?.Stop();
            _timerPlaying?.Stop();
            Stop();
            base.OnUnloaded(e);
        }
        #region Loaded
        private void MediaPlayerView_Loaded(object? sender, RoutedEventArgs e)
        {
            PositionSliderInit();
        }
        private bool PositionSliderInit()
        {
            // The slider's template parts are only present in the visual tree after load, which is
            // why this runs from Loaded.
            var children = sliderPosition.GetVisualDescendants();
            if (children is null)
            {
                return false;
            }
            var decreaseButton = children.OfType<Button>().FirstOrDefault(x => x.Name == "PART_DecreaseButton");
            if (decreaseButton is not null)
            {
                // The final true argument subscribes even to events the button already marked
                // handled, so a press on the track still sets the drag flag.
                decreaseButton?.AddHandler(InputElement.PointerPressedEvent, (sender, e) =>
                {
                    _isPositonDragging = true;
                }, Avalonia.Interactivity.RoutingStrategies.Bubble, true);
                decreaseButton?.AddHandler(InputElement.PointerReleasedEvent, (sender, e) =>
                {
                    _isPositonDragging = false;
                    if (Model is not null)
                    {
                        // The seek is applied only once, on release, using the position derived
                        // from PositionPercent, which the slider moved before the press reached
                        // this handler.
                        Model.Position = PositionOfPercent(Model);
                        mediaPlayer.Position = Model.Position;
                    }
                }, Avalonia.Interactivity.RoutingStrategies.Bubble, true);
            }

            // A press on either side of the thumb is treated the same way as a thumb drag: flag on
            // press, seek on release.
            var increaseButton = children.OfType<Button>().FirstOrDefault(x => x.Name == "PART_IncreaseButton");
            if (increaseButton is not null)
            {
                increaseButton?.AddHandler(InputElement.PointerPressedEvent, (sender, e) =>
                {
                    _isPositonDragging = true;
                }, Avalonia.Interactivity.RoutingStrategies.Bubble, true);
                increaseButton?.AddHandler(InputElement.PointerReleasedEvent, (sender, e) =>
                {
                    _isPositonDragging = false;
                    if (Model is not null)
                    {
                        Model.Position = PositionOfPercent(Model);
                        mediaPlayer.Position = Model.Position;
                    }
                }, Avalonia.Interactivity.RoutingStrategies.Bubble, true);
            }
            return true;
        }
        #endregion

        #region Events
        private void ToolBar_PointerEntered(object? sender, PointerEventArgs e)
        {
            _isPointerOverToolBar = true;
            _timer?.Stop();
        }
        private void ToolBar_PointerExited(object? sender, PointerEventArgs e)
        {
            _isPointerOverToolBar = false;
        }
        /// <summary>
        /// Polling runs only in the Play state, so a paused or stopped player leaves the last
        /// position shown.
        /// </summary>
        private void MediaPlayer_MediaStateChanged(object? sender, MediaState e)
        {
            if (Model is not null)
            {
                Model.MediaState = e;
                if (Model.MediaState == MediaState.Play)
                {
                    _timerPlaying?.Start();
                }
                else
                {
                    _timerPlaying?.Stop();
                }
            }
        }
        private void MediaPlayer_MouseMove(object? sender, Avalonia.Point e)
        {
            if (Model is null)
            {
                return;
            }
            // Moves under 2 px on both axes are ignored. For example, with the old point at
            // (100,100), (101,101) is ignored but (103,100) counts. Ignored moves do not update
            // _pointOld, so slow drift adds up until it passes the threshold.
            if (_pointOld is not null)
            {
                if (Math.Abs(e.X - _pointOld.Value.X) < 2)
                {
                    if (Math.Abs(e.Y - _pointOld.Value.Y) < 2)
                    {
                        return;
                    }
                }
            }
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
            {
                Model.IsButtonVisible = true;
                _timer?.Stop();
                // Over the toolbar the hide timer stays stopped, so the controls remain until the
                // pointer moves off it and moves again.
                if (!_isPointerOverToolBar)
                {
                    _timer?.Start();
                }
            });
            _pointOld = e;
        }
        private void MediaPlayerView_DataContextChanged(object? sender, EventArgs e)
        {
            // A DataContext of another type leaves Model null, and every handler then does
            // nothing.
            Model = DataContext as MediaPlayerViewModel;
            if (Model is not null)
            {
                Model.PropertyChanged += Model_PropertyChanged;
            }
        }
        private void Model_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Model is null)
            {
                return;
            }
            if (e.PropertyName == "IsButtonVisible")
            {
                if (Model?.IsButtonVisible ?? false)
                {
                    // Hidden controls give the video a 10 px bottom margin; visible controls
                    // remove it.
                    videoGrid.Margin = new Avalonia.Thickness(0, 0, 0, 0);
                }
                else
                {
                    videoGrid.Margin = new Avalonia.Thickness(0, 0, 0, 10);
                }
            }
            else if (e.PropertyName == "IsMuted")
            {
                mediaPlayer.IsMuted = Model.IsMuted;
            }
            else if (e.PropertyName == "Volume")
            {
                mediaPlayer.Volume = Model.Volume;
            }
            else if (e.PropertyName == "PositionPercent")
            {
                // Outside a drag, PositionPercent changes are ignored here, so polling that
                // updates the model does not feed back into a seek.
                if (_isPositonDragging)
                {
                    Model.Position = PositionOfPercent(Model);
                }
            }
        }
        #endregion

        /// <summary>
        /// The divisor of 1000 makes PositionPercent 1000 map to the full duration. For example, a
        /// 60 s duration (60000 ms) and PositionPercent 250 give 60000 × 250 / 1000 = 15000 ms, or
        /// 15 s.
        /// </summary>
        private static TimeSpan PositionOfPercent(MediaPlayerViewModel model) =>
            TimeSpan.FromMilliseconds(model.Duration.TotalMilliseconds * model.PositionPercent / 1000);

        #region MediaPlayer Event
        private void MediaPlayer_LeftButtonDoubleClick(object? sender, Avalonia.Point e)
        {
            FullScreen();
        }
        /// <summary>
        /// A single click toggles between pause and play; a double click also toggles full screen.
        /// </summary>
        private void MediaPlayer_LeftButtonUp(object? sender, Avalonia.Point e)
        {
            mediaPlayer.PauseOrPlay();
        }
        #endregion

        #region Button Event
        private void Play_Click(object? sender, RoutedEventArgs e)
        {
            mediaPlayer.PauseOrPlay();
        }
        #endregion

        public void UpdateFolderFiles(string filePath)
        {
            // The folder is only scanned when previous and next navigation is shown.
            if (Model?.IsNextPrevVideoVisible ?? false)
            {
                Task.Run(() =>
                {
                    try
                    {
                        string? dir = Path.GetDirectoryName(filePath);
                        if (string.IsNullOrWhiteSpace(dir))
                        {
                            return;
                        }
                        // Keeps only the top-level files that VideoHelper accepts as video or
                        // audio, sorted with the default string comparison so the index order is
                        // stable.
                        var files = Directory.GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly)
                                        .Where(f => VideoHelper.IsVideo(f) || VideoHelper.IsAudio(f))
                                        .OrderBy(f => f)
                                        .ToList();
                        Model.Files.Clear();
                        Model.Files.AddRange(files);
                        // The index is looked up with the exact path string passed in, so a path
                        // spelled differently from the directory listing may not be found.
                        Model.CurrentFileIndex = Model.Files.IndexOf(filePath);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the scan is logged, and the file list keeps whatever it
                        // held at that point.
                        Logger.Error(ex);
                    }
                });
            }
        }
        public void PlayFile(string filePath)
        {
            // An empty or missing path returns without stopping the current playback.
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
            {
                return;
            }

            if (Model is null)
            {
                return;
            }
            mediaPlayer.PlayFile(filePath);
            // The model's mute and volume are applied after the file starts, so a newly opened
            // file uses the current settings.
            mediaPlayer.IsMuted = Model.IsMuted;
            mediaPlayer.Volume = Model.Volume;
        }
        public void Stop()
        {
            mediaPlayer.Stop();
        }
        private void PrevVideo_Click(object? sender, RoutedEventArgs e)
        {
            if (Model is null)
            {
                return;
            }
            int prevIndex = Model.GetPrevFileIndex();
            // A negative index means there is no previous file.
            if (prevIndex < 0)
            {
                return;

            }
            string filePath = Model.Files[prevIndex];
            // The index is updated before playback. The event is raised even when PlayFile returns
            // early because the file has gone.
            Model.CurrentFileIndex = prevIndex;
            PlayFile(filePath);
            PrevVideoEvent?.Invoke(this, EventArgs.Empty);
        }
        private void NextVideo_Click(object? sender, RoutedEventArgs e)
        {
            if (Model is null)
            {
                return;
            }
            int nextIndex = Model.GetNextFileIndex();
            if (nextIndex < 0)
            {
                return;
            }
            string filePath = Model.Files[nextIndex];
            Model.CurrentFileIndex = nextIndex;
            PlayFile(filePath);
            NextVideoEvent?.Invoke(this, EventArgs.Empty);
        }
        private void Mute_Click(object? sender, RoutedEventArgs e)
        {
            if (Model is null)
            {
                return;
            }
            Model.IsMuted = !Model.IsMuted;
        }
        private void FullScreen()
        {
            Window? window = this.FindLogicalAncestorOfType<Window>();
            if (window is not null)
            {
                // A second toggle restores the saved state. If the window entered full screen some
                // other way, the field still holds its default, Normal.
                if (window.WindowState == WindowState.FullScreen)
                {
                    window.WindowState = _windowState;
                }
                else
                {
                    _windowState = window.WindowState;
                    window.WindowState = WindowState.FullScreen;
                }
            }
        }
        private void Rotate_Click(object? sender, RoutedEventArgs e)
        {
            // Each click adds 90 to the current rotation, and VideoHelper normalizes the sum
            // before it is applied.
            mediaPlayer.Rotate(VideoHelper.NormalizeRotation(mediaPlayer.GetRotate() + 90));
        }
        private void VolumeSlider_ValueChanged(object? sender, RoutedEventArgs e)
        {
            if (sender is Slider slider)
            {
                // The cast truncates, so a slider value of 37.8 sets volume 37. Only the player
                // changes, not Model.Volume.
                mediaPlayer.Volume = (int)slider.Value;
            }
        }
        #region Slider
        protected void OnThumbDragStarted(object? sender, Avalonia.Input.VectorEventArgs e)
        {
            // The thumb uses the same drag flag as the track buttons, which pauses polling and
            // makes PositionPercent changes update Model.Position.
            _isPositonDragging = true;
        }
        protected void OnThumbDragCompleted(object? sender, Avalonia.Input.VectorEventArgs e)
        {
            _isPositonDragging = false;
            if (Model is not null)
            {
                // Model.Position was kept current from PositionPercent during the drag, so the
                // single seek happens here.
                mediaPlayer.Position = Model.Position;
            }
        }
        #endregion
    }
}
