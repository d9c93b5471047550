using CheckLib;

namespace Utils;

/// <summary>
/// The settings folders of the running program; CheckLib's ClientConfigManager does the work.
/// </summary>
public class SettingManager : ClientConfigManager
{
    public static SettingManager Instance { get; } = new();

    public string GetUserSettingPath(string key) => GetuserSettingPath(key);
}
