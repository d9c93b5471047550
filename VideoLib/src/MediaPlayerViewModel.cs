/*
 * Holds the bindable state of a media player: a playlist of file paths with a current index,
 * playback state, volume and mute, position and duration, and the background color. Each setter
 * raises change notifications for the derived read-only properties that depend on it, so the view
 * refreshes titles, icons, tooltips and button states without computing them itself. Volume and
 * mute are read from and written back to Setting under keys built from the class and property
 * names. Position changes also recompute the progress value from Duration, so Duration needs to be
 * set for that value to be non-zero.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Windows.Controls;
using Avalonia.Media;
using File.Model;
using IconPacks.Avalonia.PhosphorIcons;
using Libs.UI;
using ReactiveUI;
using Utils;
using VideoLib.Properties;

namespace VideoLib
{
    public class MediaPlayerViewModel : ReactiveObject
    {
        #region properties

        public bool IsNextPrevVideoVisible { get; set; } = true;
        public ObservableCollection<string> Files { get; set; } = new();
        private int _currentFileIndex = -1;
        public int CurrentFileIndex
        {
            get => _currentFileIndex;
            set
            {
                // Out-of-range and unchanged values are ignored, so an index cannot be assigned
                // before Files holds that entry, and once set it can no longer go back to -1.
                if (value < 0 || value >= Files.Count || _currentFileIndex == value)
                    return;

                this.RaiseAndSetIfChanged(ref _currentFileIndex, value);
                // The properties below are derived from the index, so they are announced here
                // rather than in their own setters.
                this.RaisePropertyChanged(nameof(IsNextVideoEnable));
                this.RaisePropertyChanged(nameof(IsPrevVideoEnable));
                this.RaisePropertyChanged(nameof(WindowTitle));
                this.RaisePropertyChanged(nameof(IsAudio));
                this.RaisePropertyChanged(nameof(LeftSapce));
            }
        }

        /// <summary>
        /// Returns -1 when there is no earlier file, for example index 0 gives -1 and index 3 gives
        /// 2.
        /// </summary>
        public int GetPrevFileIndex()
        {
            if (CurrentFileIndex <= 0)
                return -1;
            else
                return CurrentFileIndex - 1;
        }

        /// <summary>
        /// With 5 files, index 4 gives -1 and index 2 gives 3. A negative current index also gives
        /// -1.
        /// </summary>
        public int GetNextFileIndex()
        {
            if (CurrentFileIndex < 0 || CurrentFileIndex >= Files.Count - 1)
                return -1;
            else 
                return CurrentFileIndex + 1;
        }

        /// <summary>
        /// get window title
        /// </summary>
        public string WindowTitle
        {
            get
            {
                // Falls back to the localized player name when no valid index is selected or the
                // stored path is blank.
                string fullPath = "";
                if (CurrentFileIndex >= 0 && CurrentFileIndex < Files.Count)
                    fullPath = Files[CurrentFileIndex];

                if (string.IsNullOrWhiteSpace(fullPath)) 
                    return Resource.MediaPlayer;

                // Shows a 1-based position, for example index 2 of 5 files at "C:\v\clip.mp4"
                // gives "clip.mp4 [ 3/5 ]".
                return $"{Path.GetFileName(fullPath)}" + $" [ {CurrentFileIndex + 1}/{Files.Count} ]";
            }
        }

        private Color _playerBackgroundColor = Colors.Black;

        /// <summary>
        /// The color is serialized through ColorJsonConverter, while the brush built from it is
        /// excluded from JSON.
        /// </summary>
        [JsonConverter(typeof(ColorJsonConverter))]
        public Color PlayerBackgroundColor
        {
            get => _playerBackgroundColor;
            set
            {
                this.RaiseAndSetIfChanged(ref _playerBackgroundColor, value);
                // PlayerBackgroundBrush is rebuilt on every read, so bindings need this
                // notification to pick up the new color.
                this.RaisePropertyChanged(nameof(PlayerBackgroundBrush));
            }
        }

        [JsonIgnore]
        public SolidColorBrush PlayerBackgroundBrush => new(PlayerBackgroundColor, 1);

        private bool _isButtonsVisible = true;
        [JsonIgnore]
        public bool IsButtonVisible
        {
            get => _isButtonsVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _isButtonsVisible, value);
            }
        }

        private MediaState _mediaState;
        [JsonIgnore]
        public MediaState MediaState
        {
            get => _mediaState;
            set
            {
                if (value == _mediaState)
                    return;
                // The play icon, its tooltip and IsPlaying all derive from MediaState, so all
                // three are re-announced together.
                this.RaiseAndSetIfChanged(ref _mediaState, value);
                this.RaisePropertyChanged(nameof(PlayButtonKind));
                this.RaisePropertyChanged(nameof(PlayButtonTip));
                this.RaisePropertyChanged(nameof(IsPlaying));
            }
        }

        public bool IsPlaying => MediaState == MediaState.Play;

        [JsonIgnore]
        public PackIconPhosphorIconsKind PlayButtonKind => MediaState == MediaState.Play ?
            PackIconPhosphorIconsKind.PauseCircle : PackIconPhosphorIconsKind.PlayCircle;

        /// <summary>
        /// Stored under "MediaPlayerViewModel.Volume"; 50 when nothing is stored or no Setting
        /// instance exists.
        /// </summary>
        private int _volume = Setting.Instance?.GetSetting<int>(nameof(MediaPlayerViewModel) + "." +nameof(Volume), 50) ?? 50;
        public int Volume
        {
            get => _volume;
            set
            {
                // The early return avoids writing an unchanged value back to Setting.
                if (_volume == value)
                    return;
                this.RaiseAndSetIfChanged(ref _volume, value);
                this.RaisePropertyChanged(nameof(SpeakerKind));
                // Each accepted change is persisted immediately under the same key the field
                // initializer reads.
                Setting.Instance?.SetSetting(nameof(MediaPlayerViewModel) + "." + nameof(Volume), value);
            }
        }

        private bool _isMuted =
            Setting.Instance?.GetSetting<bool>(nameof(MediaPlayerViewModel) + "." + nameof(IsMuted), false) ?? false;
        public bool IsMuted
        {
            get => _isMuted;
            set
            {
                if(_isMuted == value)
                    return;
                this.RaiseAndSetIfChanged(ref _isMuted, value);
                this.RaisePropertyChanged(nameof(SpeakerKind));
                // Persisted the same way as Volume, so mute state survives the next construction
                // of this view model.
                Setting.Instance?.SetSetting(nameof(MediaPlayerViewModel) + "." + nameof(IsMuted), value);
            }
        }

        [JsonIgnore]
        public PackIconPhosphorIconsKind SpeakerKind =>
            IsMuted ? PackIconPhosphorIconsKind.SpeakerX : 
                Volume > 50 ? PackIconPhosphorIconsKind.SpeakerHigh:  PackIconPhosphorIconsKind.SpeakerLow;

        /// <summary>
        /// The value is on a 0 to 1000 scale, computed in the Position setter rather than here.
        /// </summary>
        private int _positionPercent = 0;
        public int PositionPercent
        {
            get => _positionPercent;
            set
            {
                this.RaiseAndSetIfChanged(ref _positionPercent, value);
            }
        }

        private TimeSpan _position = TimeSpan.Zero;
        public TimeSpan Position
        {
            get => _position;
            set
            {
                if (_position == value)
                    return;
                this.RaiseAndSetIfChanged(ref _position, value);
                this.RaisePropertyChanged(nameof(PositionString));
                // Guards against division by zero. For example, Position 30 s with Duration 120 s
                // gives 30000 / 120000 * 1000 = 250. This is recomputed only when Position
                // changes, not when Duration does.
                PositionPercent = Duration.TotalMilliseconds > 0
                    ? (int)(Position.TotalMilliseconds / Duration.TotalMilliseconds * 1000)
                    : 0;
            }
        }

        private TimeSpan _duration = TimeSpan.Zero;
        public TimeSpan Duration
        {
            get => _duration;
            set
            {
                if (_duration == value)
                    return;
                this.RaiseAndSetIfChanged(ref _duration, value);
                this.RaisePropertyChanged(nameof(PositionString));
            }
        }

        public string PositionString
        {
            get
            {
                // For example, 65 s played of 3 min gives "00:01:05 / 00:03:00".
                string txt = "";
                if (Position == TimeSpan.Zero)
                    txt = "00:00:00";
                else
                    txt = Position.ToString(@"hh\:mm\:ss");
                if (Duration == TimeSpan.Zero)
                    txt += " / 00:00:00";
                else
                    txt += " / " + Duration.ToString(@"hh\:mm\:ss");
                return txt;
            }
        }

        public bool IsPrevVideoEnable
        {
            get
            {
                // Fewer than two files disables both navigation buttons. Otherwise only the first
                // file disables "previous".
                if (Files.Count <= 1) return false;
                if (CurrentFileIndex == 0) return false;
                return true;
            }
        }
        public bool IsNextVideoEnable
        {
            get
            {
                if (Files.Count <= 1) return false;
                // The last file in the list disables "next".
                if (CurrentFileIndex == Files.Count - 1) return false;
                return true;
            }
        }

        public string PlayButtonTip
        {
            get
            {
                if (MediaState == MediaState.Play)
                    return Resource.Pause;
                else
                    return Resource.Play;
            }
        }

        public bool IsAudio
        {
            get
            {
                // With no valid current file, the player is treated as audio.
                if (CurrentFileIndex < 0 || CurrentFileIndex >= Files.Count)
                    return true;
                return VideoHelper.IsAudio(Files[CurrentFileIndex]);
            }
        }

        /// <summary>
        /// Gives a smaller value for audio files than for video files.
        /// </summary>
        public int LeftSapce => IsAudio ? 40 : 160;

        #endregion
    }
}
