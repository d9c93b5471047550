/*
 * Opens a browser to the login URL three seconds after the window appears, then polls the login
 * callback once a second until it settles. On success it stops the timer, shows the user name in a
 * success message and closes with true. Any error other than the callback error is shown and
 * closes the window instead. The _showDialog flag stops overlapping poll results from showing a
 * second message.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CheckLib;
using Ursa.Controls;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using Libs.UI.Properties;

namespace Libs.UI
{
    public partial class WindowLogin : Window
    {
        /// <summary>
        /// Ticks every 1000 ms with AutoReset on a pool thread, so callbacks can overlap; it is
        /// stopped and disposed when the window closes.
        /// </summary>
        private System.Timers.Timer _timer;
        private bool _showDialog;

        public WindowLogin()
        {
            DataContext = this;
            InitializeComponent();

            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += Timer_Elapsed;
            _timer.AutoReset = true;
            Closed += (s, e) =>
            {
                _timer.Stop();
                _timer.Dispose();
            };

            // Skips polling and the browser launch in the designer preview.
            if (!Avalonia.Controls.Design.IsDesignMode)
            {
                _timer.Start();
                Task.Delay(3000).ContinueWith(t =>
                {
                    OpenUrl(UserClient.Instance.GetLoginUrl());
                });
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UserClient.Instance.GetLoginCallback().ContinueWith(task =>
            {
                // Marshals to the UI thread because the message box and Close touch the window.
                Dispatcher.UIThread.Invoke(() =>
                {
                    // A null result or null ReturnValue leaves the timer running, so the next tick
                    // polls again.
                    if (task.Result?.ReturnValue != null)
                    {
                        if (task.Result.Error.IsNoError())
                        {
                            _timer.Stop();
                            if(_showDialog)
                            {
                                return;
                            }
                            _showDialog =true;
                            MessageBox.ShowAsync(string.Format(Resource.LoginSuccess, task.Result.ReturnValue.UserName), Resource.Success, MessageBoxIcon.Success);
                            // Closes with true as the dialog result, unlike the error path.
                            Close(true);
                        }else if (task.Result.Error.ErrorCode != CheckErrorMessage.LoginCallbackError.ErrorCode)
                        {
                            // Reached only for errors whose code differs from LoginCallbackError;
                            // that one error code just means keep polling.
                            _timer.Stop();
                            if (_showDialog)
                            {
                                return;
                            }
                            _showDialog = true;
                            MessageBox.ShowAsync(task.Result.Error.ToString(), Resource.Error, MessageBoxIcon.Error);
                            Close();
                        }
                    }
                });
            });
        }

        private void OpenLogin_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(UserClient.Instance.GetLoginUrl());
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            Close(true);
        }

        public static void OpenUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            try
            {
                // Starting a URL directly can throw when shell execution is off, so the catch
                // retries per platform.
                Process.Start(url);
            }
            catch
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
                else
                {
                    // On other platforms the original exception is rethrown.
                    throw;
                }
            }
        }
    }
}
