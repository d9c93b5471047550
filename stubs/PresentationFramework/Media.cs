// Stand-in for WPF's MediaElement (Windows only) and what MediaPlayerControl uses beside it
// (MediaState, RotateTransform, RoutedEventArgs, PresentationSource/HwndSource). No picture or
// sound is played here. The player runs as a clock: Play, Pause, Stop and Position move it,
// Volume and IsMuted are kept, the duration is read with FFMpegCore (ffprobe) when the source is
// set, then MediaOpened is raised (MediaFailed if the file can't be read), and MediaEnded when the
// clock reaches the duration. The state sits where MediaPlayerControl reads it by reflection
// (the private _helper._currentState). No window source exists, so no message hook is added.
using System.Diagnostics;
using FFMpegCore;

namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException) => ErrorException = errorException;

        public Exception ErrorException { get; }
    }

    /// <summary>A length of time, or none yet (Automatic) when HasTimeSpan is false.</summary>
    public readonly struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
            HasTimeSpan = true;
        }

        public static Duration Automatic => default;

        public bool HasTimeSpan { get; }

        public TimeSpan TimeSpan { get; }
    }

    public abstract class PresentationSource
    {
        /// <summary>There are no WPF windows here, so no element has a source: null.</summary>
        public static PresentationSource FromVisual(object visual) => null;
    }
}

namespace System.Windows.Interop
{
    public delegate IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);

    public sealed class HwndSource : PresentationSource
    {
        private HwndSource()
        {
        }

        public void AddHook(HwndSourceHook hook)
        {
        }
    }
}

namespace System.Windows.Media
{
    public abstract class Transform
    {
    }

    /// <summary>No picture is shown here, so the angle goes nowhere.</summary>
    public sealed class RotateTransform : Transform
    {
        public RotateTransform(double angle)
        {
        }
    }
}

namespace System.Windows.Controls
{
    public enum MediaState
    {
        Manual = 0,
        Play = 1,
        Close = 2,
        Pause = 3,
        Stop = 4,
    }

    public class MediaElement
    {
        private sealed class PlayerState
        {
            internal MediaState _currentState = MediaState.Close;
        }

        private readonly PlayerState _helper = new();
        private readonly object _sync = new();
        private readonly Stopwatch _clock = new();
        private TimeSpan _position;
        private Duration _duration;
        private Uri _source;
        private Timer _endTimer;

        public MediaState LoadedBehavior { get; set; }

        public MediaState UnloadedBehavior { get; set; }

        public Media.Transform LayoutTransform { get; set; }

        public double Volume { get; set; } = 0.5;

        public bool IsMuted { get; set; }

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public Duration NaturalDuration
        {
            get { lock (_sync) return _duration; }
        }

        /// <summary>Setting a new source stops the old one and opens the new one.</summary>
        public Uri Source
        {
            get => _source;
            set
            {
                lock (_sync)
                {
                    Halt(TimeSpan.Zero, value == null ? MediaState.Close : MediaState.Stop);
                    _source = value;
                    _duration = Duration.Automatic;
                }
                if (value != null)
                    _ = OpenAsync(value);
            }
        }

        public TimeSpan Position
        {
            get
            {
                lock (_sync)
                {
                    var position = _position + _clock.Elapsed;
                    return _duration.HasTimeSpan && position > _duration.TimeSpan ? _duration.TimeSpan : position;
                }
            }
            set
            {
                lock (_sync)
                {
                    _position = value < TimeSpan.Zero ? TimeSpan.Zero : value;
                    if (_clock.IsRunning)
                        _clock.Restart();
                    else
                        _clock.Reset();
                    ScheduleEnd();
                }
            }
        }

        public void Play()
        {
            lock (_sync)
            {
                if (_source == null || _clock.IsRunning)
                    return;
                _clock.Start();
                _helper._currentState = MediaState.Play;
                ScheduleEnd();
            }
        }

        public void Pause()
        {
            lock (_sync)
            {
                if (_source != null)
                    Halt(Position, MediaState.Pause);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (_source != null)
                    Halt(TimeSpan.Zero, MediaState.Stop);
            }
        }

        public void Close()
        {
            Source = null;
        }

        /// <summary>Stops the clock at position and sets the state. Called under the lock.</summary>
        private void Halt(TimeSpan position, MediaState state)
        {
            _clock.Reset();
            _position = position;
            _helper._currentState = state;
            _endTimer?.Dispose();
            _endTimer = null;
        }

        /// <summary>While playing with a known duration, raises MediaEnded when the clock gets there.</summary>
        private void ScheduleEnd()
        {
            _endTimer?.Dispose();
            _endTimer = null;
            if (!_clock.IsRunning || !_duration.HasTimeSpan)
                return;
            var left = _duration.TimeSpan - (_position + _clock.Elapsed);
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (_sync)
                {
                    if (_endTimer != timer)
                        return;
                    Halt(_duration.TimeSpan, MediaState.Stop);
                }
                MediaEnded?.Invoke(this, new RoutedEventArgs());
            });
            _endTimer = timer;
            timer.Change(left < TimeSpan.Zero ? TimeSpan.Zero : left, Timeout.InfiniteTimeSpan);
        }

        private async Task OpenAsync(Uri source)
        {
            try
            {
                var analysis = await FFProbe.AnalyseAsync(source.LocalPath);
                lock (_sync)
                {
                    if (_source != source)
                        return;
                    _duration = new Duration(analysis.Duration);
                    ScheduleEnd();
                }
                MediaOpened?.Invoke(this, new RoutedEventArgs());
            }
            catch (Exception ex)
            {
                MediaFailed?.Invoke(this, new ExceptionRoutedEventArgs(ex));
            }
        }
    }
}
