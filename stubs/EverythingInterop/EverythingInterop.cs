// Stand-in for the interop with the Everything search engine, a Windows program whose DLL can't be
// loaded here: it is never available, so FileSearchManager runs the local search. A query that
// is made all the same fails and finds nothing.
namespace File.Search;

public static class EverythingInterop
{
    public static bool IsAvailable => false;

    public static string Search { get; set; } = "";

    public static bool IsMatchCase { get; set; }

    public static bool IsMatchWholeWord { get; set; }

    public static bool UseRegex { get; set; }

    /// <summary>Finds no engine DLL to load: false.</summary>
    public static bool LoadWrightDll() => false;

    public static bool Query(bool wait) => false;

    public static uint GetNumFileResults() => 0;

    public static string GetResultFullPathName(uint index) => throw new ArgumentOutOfRangeException(nameof(index));
}
