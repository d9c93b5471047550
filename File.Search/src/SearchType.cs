namespace File.Search;

public enum SearchType
{
    FileNameSearch,
    Everything,
}
