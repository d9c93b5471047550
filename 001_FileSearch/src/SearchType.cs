namespace File.Search;

/// <summary>
/// The engine a search runs on: the local walk of the folder tree, or the Everything index.
/// </summary>
public enum SearchType
{
    FileNameSearch,
    Everything,
}
