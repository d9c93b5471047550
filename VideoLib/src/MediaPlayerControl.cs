/*
 * Plays a media file inside an Avalonia layout by hosting a WPF MediaElement in a WinForms
 * ElementHost, whose window handle is handed to NativeControlHost. CreateNativeControlCore builds
 * the player, hooks its window messages and subscribes to the open, fail and end events. Before
 * that call, and after DestroyNativeControlCore clears the fields, the playback members do nothing
 * or return zero values. PlayFile sets the source, applies the file's rotation and starts a 500 ms
 * timer. The timer polls the player state and raises MediaStateChanged on each change. Mouse
 * messages from the hosted window are turned into the button and move events, carrying client
 * coordinates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform;
using System.Windows.Interop;

namespace VideoLib;

public class MediaPlayerControl : NativeControlHost
{
    // 鼠标事件相关常量
    private const int WM_MOUSEMOVE = 0x0200;
    private const int WM_LBUTTONDOWN = 0x0201;
    private const int WM_LBUTTONUP = 0x0202;
    private const int WM_LBUTTONDBLCLK = 0x0203;
    private const int WM_RBUTTONDOWN = 0x0204;
    private const int WM_RBUTTONUP = 0x0205;
    private const int WM_RBUTTONDBLCLK = 0x0206;
    /// <summary>
    /// Created in CreateNativeControlCore and set to null in DestroyNativeControlCore; the public
    /// members check it, so calls made outside that window are ignored.
    /// </summary>
    private System.Windows.Controls.MediaElement? _mediaPlayer;
    private string? _currentFile;
    /// <summary>
    /// Hosts the MediaElement; its Handle is the native handle given to Avalonia, and its BackColor
    /// follows PlayerBackgroundColor.
    /// </summary>
    private System.Windows.Forms.Integration.ElementHost? _elementHost;
    /// <summary>
    /// Created by the first PlayFile call and reused by later calls; stopped, disposed and cleared
    /// on destroy.
    /// </summary>
    private System.Timers.Timer? _timer;

    public static readonly StyledProperty<Color> PlayerBackgroundColorProperty =
        AvaloniaProperty.Register<MediaPlayerControl, Color>(nameof(PlayerBackgroundColor), Colors.Black);


    // 背景颜色属性
    public Color PlayerBackgroundColor
    {
        get => GetValue(PlayerBackgroundColorProperty);
        set => SetValue(PlayerBackgroundColorProperty, value);
    }

    static MediaPlayerControl()
    {

        // Registered once for all instances. A change made before the native control exists is not
        // lost, because CreateNativeControlCore reads the current value when it builds the host.
        PlayerBackgroundColorProperty.Changed.Subscribe(e =>
       {
           if (e.Sender is MediaPlayerControl control)
           {
               var newColor = e.NewValue.GetValueOrDefault(Colors.Black);
               control.OnPlayerBackgroundColorChanged(newColor);
           }
       });

    }

    public event EventHandler<Avalonia.Point>? LeftButtonDown;
    public event EventHandler<Avalonia.Point>? LeftButtonUp;
    public event EventHandler<Avalonia.Point>? LeftButtonDoubleClick;
    public event EventHandler<Avalonia.Point>? RightButtonDown;
    public event EventHandler<Avalonia.Point>? RightButtonUp;
    public event EventHandler<Avalonia.Point>? RightButtonDoubleClick;
    public event EventHandler<Avalonia.Point>? MouseMove;
    /// <summary>
    /// Raised from the System.Timers.Timer callback with the newly detected state, so handlers run
    /// on a thread-pool thread, not the UI thread.
    /// </summary>
    public event EventHandler<System.Windows.Controls.MediaState>? MediaStateChanged;



    void OnPlayerBackgroundColorChanged(Color color)
    {
        if (_elementHost != null)
        {
            // Copies the four ARGB channels unchanged into the System.Drawing color that the
            // WinForms host uses.
            _elementHost.BackColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }

    /// <summary>
    /// Turns the whole player by angle degrees with a layout transform, so a 90 degree turn also
    /// swaps the width and height the player takes in layout. The angle is stored only when a
    /// player exists.
    /// </summary>
    public void Rotate(double angle)
    {
        if (_mediaPlayer == null)
        {
            return; /* not player created. */
        }

        _mediaPlayer.LayoutTransform = new System.Windows.Media.RotateTransform(angle);
        _angle = angle;
    }

    /// <summary>
    /// 获取当前视频播放器倾斜角度
    /// </summary>
    /// <returns>倾斜角度</returns>
    public double GetRotate() => _angle;

    /// <summary>
    /// Ignores empty paths and files that do not exist. A call before the native control is created
    /// still records the file and starts the timer, but plays nothing.
    /// </summary>
    public void PlayFile(string filePath)
    {
        if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
        {
            return;
        }

        _currentFile = filePath;
        // The rotation read from the file is applied before playback starts; Rotate itself returns
        // early when there is no player.
        Rotate(VideoHelper.GetVideoRotation(filePath));

        if (_mediaPlayer != null)
        {
            _mediaPlayer.Source = new Uri(filePath);
            _mediaPlayer.Play();
        }


        // Only one timer is created, so repeated PlayFile calls share the same polling loop.
        if (_timer == null)
        {
            _timer = new System.Timers.Timer(500);

            _timer.Elapsed += (sender, e) =>
            {
                var state = GetMediaState();
                // After MediaEnded, the state is reported as Stop whatever the polled value is,
                // until MediaOpened or PauseOrPlay clears the flag.
                if (_isMediaEnded)
                {
                    state = System.Windows.Controls.MediaState.Stop;
                }
                // A null result means the state could not be read, and that tick is skipped.
                // Events fire only on a change: polls of Play, Play, Pause raise one event, for
                // Pause.
                if (state.HasValue && state.Value != MediaState)
                {
                    MediaState = state.Value;
                    MediaStateChanged?.Invoke(sender, MediaState);
                }
            };

            _timer.AutoReset = true; // 设置计时器自动重置
            _timer.Start(); // 启动计时器
        }
    }

    /// <summary>
    /// Chooses between pause and play from the last state seen by the timer, which can lag the
    /// player by up to 500 ms.
    /// </summary>
    public void PauseOrPlay()
    {
        if (_mediaPlayer == null)
        {
            return;
        }

        if (MediaState == System.Windows.Controls.MediaState.Play)
        {
            _mediaPlayer.Pause();
        }
        else
        {
            // Playing after the end first rewinds to zero, so the file starts again from the
            // beginning.
            if (_isMediaEnded)
            {
                _isMediaEnded = false;
                Position = new TimeSpan(0);
            }
            _mediaPlayer.Play();
        }
    }

    public void Pause()
    {
        _mediaPlayer?.Pause();
    }

    public void Stop()
    {
        _mediaPlayer?.Stop();
    }

    public bool IsMuted
    {
        get => _mediaPlayer is not null && _mediaPlayer.IsMuted;
        set
        {
            if (_mediaPlayer is not null)
            {
                _mediaPlayer.IsMuted = value;
            }
        }
    }

    /// <summary>
    /// Uses a 0 to 100 scale. Setting 50 stores 0.5, and a stored 0.333 reads back as 33 because
    /// the cast truncates.
    /// </summary>
    public int Volume
    {
        get => _mediaPlayer is not null ? (int)(_mediaPlayer.Volume * 100) : 0;
        set
        {
            if (_mediaPlayer is not null)
            {
                _mediaPlayer.Volume = value / 100.0;
            }
        }
    }
    /// <summary>
    /// Zero until the player knows the media length, for example before the file has opened.
    /// </summary>
    public TimeSpan Duration => _mediaPlayer is not null && _mediaPlayer.NaturalDuration.HasTimeSpan ?
        _mediaPlayer.NaturalDuration.TimeSpan : new TimeSpan(0);


    public TimeSpan Position
    {
        get => _mediaPlayer is not null ? _mediaPlayer.Position : new TimeSpan(0);
        set
        {
            if (_mediaPlayer is not null)
            {
                _mediaPlayer.Position = value;
            }
        }
    }

    /// <summary>
    /// Written by the timer callback when the polled state changes; PauseOrPlay reads it to decide
    /// what to do.
    /// </summary>
    public System.Windows.Controls.MediaState MediaState { get; set; }


    /// <summary>
    /// Manual loaded and unloaded behavior leaves playback entirely to the Play, Pause and Stop
    /// calls made by this class.
    /// </summary>
    protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
    {
        // 创建一个新的MediaElement
        _mediaPlayer = new System.Windows.Controls.MediaElement
        {
            LoadedBehavior = System.Windows.Controls.MediaState.Manual,
            UnloadedBehavior = System.Windows.Controls.MediaState.Manual
        };

        // The host takes the current background color, because earlier changes only update an
        // existing host. Its Handle is read before the message hook is attached and is returned as
        // the control's native handle.
        _elementHost = new System.Windows.Forms.Integration.ElementHost
        {
            Child = _mediaPlayer,
            BackColor = System.Drawing.Color.FromArgb(PlayerBackgroundColor.A, PlayerBackgroundColor.R, PlayerBackgroundColor.G, PlayerBackgroundColor.B)
        };


        // 返回MediaElement的原生对象
        var vp = _elementHost.Handle;

        (System.Windows.PresentationSource.FromVisual(_mediaPlayer) as HwndSource)?.AddHook(ChildHwndSourceHook);


        // MediaOpened and MediaEnded drive the _isMediaEnded flag that the timer and PauseOrPlay
        // rely on.
        _mediaPlayer!.MediaOpened += videoMediaElement_MediaOpened;
        _mediaPlayer.MediaFailed += videoMediaElement_MediaFailed;
        _mediaPlayer.MediaEnded += videoMediaElement_MediaEnded;

        return new PlatformHandle(vp, "mediaPlayer");
    }
    private void videoMediaElement_MediaOpened(object sender, System.Windows.RoutedEventArgs e)
    {
        _isMediaEnded = false;
    }
    /// <summary>
    /// Set by MediaEnded; cleared by MediaOpened and by PauseOrPlay when it restarts playback.
    /// </summary>
    private bool _isMediaEnded;
    /// <summary>
    /// Last angle passed to Rotate while a player existed; GetRotate returns it.
    /// </summary>
    private double _angle;

    private void videoMediaElement_MediaEnded(object sender, System.Windows.RoutedEventArgs e)
    {
        _isMediaEnded = true;
    }
    private void videoMediaElement_MediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
    {
        // Playback failures are logged through the shared logger and not rethrown.
        Utils.Logger.Error(e.ErrorException);
    }


    /// <summary>
    /// Coordinates come from lParam: the low 16 bits give x and the high 16 bits give y. Each is
    /// cast through short, so positions left of or above the window stay negative. For example,
    /// lParam 0x00C80064 gives (100, 200). handled is never set and zero is returned, so each
    /// message still goes on to normal window processing.
    /// </summary>
    public nint ChildHwndSourceHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        int xPos = (short)((uint)lParam & 0xFFFF);
        int yPos = (short)((uint)lParam >> 16);

        switch (msg)
        {
            case WM_LBUTTONDOWN:
                LeftButtonDown?.Invoke(this, new Avalonia.Point(xPos, yPos));
                break;

            case WM_LBUTTONUP:
                LeftButtonUp?.Invoke(this, new Avalonia.Point(xPos, yPos));
                break;

            case WM_LBUTTONDBLCLK:
                LeftButtonDoubleClick?.Invoke(this, new Avalonia.Point(xPos, yPos));
                break;

            case WM_RBUTTONDOWN:
                RightButtonDown?.Invoke(this, new Avalonia.Point(xPos, yPos));
                break;

            case WM_RBUTTONUP:
                RightButtonUp?.Invoke(this, new Avalonia.Point(xPos, yPos));
                break;

            case WM_RBUTTONDBLCLK:
                RightButtonDoubleClick?.Invoke(this, new Avalonia.Point(xPos, yPos));
                break;

            case WM_MOUSEMOVE:
                MouseMove?.Invoke(this, new Avalonia.Point(xPos, yPos));
                break;

            default:
                break;
        }

        return IntPtr.Zero; // 或其他适当的返回值
    }

    /// <summary>
    /// Stops and closes the player, then stops and disposes the timer. Clearing the fields makes
    /// later calls to the public members do nothing, and a later PlayFile starts a fresh timer.
    /// </summary>
    protected override void DestroyNativeControlCore(IPlatformHandle control)
    {
        if (_mediaPlayer != null)
        {
            _mediaPlayer.Stop();
            _mediaPlayer.Close();
            _mediaPlayer = null;
        }
        _elementHost = null;

        if (_timer != null)
        {
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }

        base.DestroyNativeControlCore(control);
    }

    /// <summary>
    /// Reads MediaElement's non-public _helper field, then that object's _currentState field, by
    /// reflection. Returns null when the player is gone, when either field is missing or empty, or
    /// when the value is not a MediaState.
    /// </summary>
    private System.Windows.Controls.MediaState? GetMediaState()
    {
        // Get the _helper field of the MediaElement type using reflection
        var helperFieldInfo = typeof(System.Windows.Controls.MediaElement).GetField("_helper",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        if (helperFieldInfo == null || _mediaPlayer == null)
        {
            return null;
        }

        // Get the value of the _helper field
        var helperObject = helperFieldInfo.GetValue(_mediaPlayer);
        if (helperObject == null)
        {
            return null;
        }

        // Get the _currentState field of the _helper object using reflection
        var currentStateFieldInfo = helperObject.GetType().GetField("_currentState",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        var state = currentStateFieldInfo?.GetValue(helperObject) as System.Windows.Controls.MediaState?;


        // Return the value of the _currentState field
        return state;
    }
}
