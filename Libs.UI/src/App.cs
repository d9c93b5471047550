using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Styling;
using Avalonia.Threading;
using ReactiveUI;
namespace Libs.UI;

/// <summary>
/// UI Application base class for Avalonia applications with single instance support.
/// </summary>
public class App
{
    /// <summary>
    /// Any argument that contains this text, in any letter case, makes a second instance run on its
    /// own instead of forwarding its arguments. For example, "--newwindow" matches.
    /// </summary>
    public static string ArgNewWindow { get; } = "NewWindow";

    /// <summary>
    /// Any argument that contains this text, in any letter case, makes the Writer load the files'
    /// content only instead of opening them.
    /// </summary>
    public static string ArgLoadContentOnly { get; } = "LoadContentOnly";

    /// <summary>
    /// Never replaced in this class, so after StopPipeServer a later StartPipeServer loop exits at
    /// once.
    /// </summary>
    private static CancellationTokenSource _pipeServerCts = new();

    /// <summary>
    /// 构建Avalonia应用程序
    /// </summary>
    /// <typeparam name="TApp">应用程序类型</typeparam>
    /// <returns>应用程序构建器</returns>
    public static AppBuilder BuildAvaloniaApp<TApp>()
    where TApp : Application, new()
    {
        // This is required to register the platform-specific RxApp services to support property-changed
        // notifications for styled properties/avaloniaProperty.
        PlatformRegistrationManager.SetRegistrationNamespaces(RegistrationNamespace.Avalonia);
        var builder = AppBuilder.Configure<TApp>();
        // Windows versions below 6.2 get software rendering only.
        if (Environment.OSVersion.Version < new Version(6, 2))
        {
            builder.With(new Win32PlatformOptions
            {
                RenderingMode = [Win32RenderingMode.Software],
            });
        }
        builder.UsePlatformDetect();
        builder.WithInterFont();
        builder.LogToTrace();
        return builder;
    }

    public static void StopPipeServer() => _pipeServerCts?.Cancel();

    public static void StartPipeServer(string pipeName, Action<string[]> handleArgs)
    {
        // Only the instance that created the mutex serves the pipe; a later one would take the
        // pipe over from it.
        if (!_isFirstInstance)
        {
            return;
        }
        _ = Task.Run(async () =>
        {
            while (!_pipeServerCts.Token.IsCancellationRequested)
            {
                try
                {
                    // Allows one server instance for this name. A fresh pipe is created for each
                    // connection and disposed before the next one is accepted.
                    using var pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.In, 1);
                    await pipeServer.WaitForConnectionAsync(_pipeServerCts.Token);

                    using var reader = new StreamReader(pipeServer);
                    // Only the first line is read, and the client writes the whole argument array
                    // as one JSON line.
                    var json = await reader.ReadLineAsync();
                    if (!string.IsNullOrEmpty(json))
                    {
                        var args = System.Text.Json.JsonSerializer.Deserialize<string[]>(json);
                        if (args != null)
                        {
                            // handleArgs runs on the UI thread, and the loop waits for it before
                            // accepting the next client.
                            await Dispatcher.UIThread.InvokeAsync(() => handleArgs?.Invoke(args));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation while waiting for a client ends the loop.
                    break;
                }
                catch (Exception)
                {
                    // Malformed JSON, pipe errors and handler exceptions all lead to a one-second
                    // pause and then a fresh pipe.
                    await Task.Delay(1000, _pipeServerCts.Token); // Prevent spam on repeated failures
                }
            }
        });
    }

    /// <summary>
    /// Kept in a static field so the named mutex stays referenced for the life of the process.
    /// </summary>
    static Mutex? _mutex = null;

    /// <summary>
    /// False once CanRunNext found the mutex of a running instance.
    /// </summary>
    static bool _isFirstInstance = true;

    /// <summary>
    /// Checks if the application is the only instance, handles pipe communication for existing instance.
    /// </summary>
    public static bool CanRunNext(string[] args, string mutexName, string pipeName)
    {
        // Try to create mutex - if it already exists, another instance is running
        _mutex = new Mutex(initiallyOwned: true, name: mutexName, out var createdNew);
        _isFirstInstance = createdNew;

        // A second launch with no arguments, or null arguments, returns true and runs alongside
        // the first.
        if (!createdNew && args?.Length > 0)
        {
            if (!args.Any(arg => arg.Contains(ArgNewWindow, StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    using var pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
                    // Waits up to 5000 ms. A timeout or any other failure makes this launch run
                    // itself.
                    pipeClient.Connect(timeout: 5000);
                    using var writer = new StreamWriter(pipeClient);
                    // Serialize args to JSON
                    var json = System.Text.Json.JsonSerializer.Serialize(args);
                    writer.WriteLine(json);
                    writer.Flush();
                }
                catch (Exception)
                {
                    return true;
                }

                // false tells the caller to exit, because the running instance now has the
                // arguments.
                return false; // Successfully sent args to existing instance, exit now
            }
        }

        return true; // This is the first instance
    }
}
