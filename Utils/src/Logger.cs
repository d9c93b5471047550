using NLog;

namespace Utils;

/// <summary>
/// The project's log: one NLog logger, written to a file beside the settings and to the console.
/// </summary>
public static class Logger
{
    private static readonly NLog.Logger Log = Create();

    private static NLog.Logger Create()
    {
        var config = new NLog.Config.LoggingConfiguration();
        var path = Path.Combine(AppContext.BaseDirectory, "logs", "log.txt");
        config.AddRule(LogLevel.Debug, LogLevel.Fatal, new NLog.Targets.FileTarget("file") { FileName = path });
        config.AddRule(LogLevel.Error, LogLevel.Fatal, new NLog.Targets.ConsoleTarget("console"));
        LogManager.Configuration = config;
        return LogManager.GetLogger("Utils");
    }

    public static void Error(Exception ex) => Log.Error(ex);

    public static void Error(string message) => Log.Error(message);

    public static void Debug(string message) => Log.Debug(message);
}
