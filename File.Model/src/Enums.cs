namespace File.Model
{
    /// <summary>
    /// How a folder's items are shown. Details is the default view; the file list calls it
    /// DataGridView (its grid), so the two are one value.
    /// </summary>
    public enum FileViewType
    {
        Details,
        Icons,
        DataGridView = Details,
    }

    /// <summary>
    /// Names match the file list's resource keys, which label the group-by menu.
    /// </summary>
    public enum GroupByType
    {
        None,
        Name,
        Type,
        DateModified,
        DateCreated,
        FileSize,
    }

    /// <summary>
    /// The grid columns name DateModified and ParentFullFileName (the relative path column) while
    /// SortByComparer switches on Modified and LinkName: each pair is one value.
    /// </summary>
    public enum SortByType
    {
        Name,
        Type,
        DateModified,
        Size,
        FullPath,
        ParentFullFileName,
        Modified = DateModified,
        LinkName = ParentFullFileName,
    }

    /// <summary>
    /// Vertical is the left/right split and Horizontal the top/bottom split.
    /// </summary>
    public enum SplitWindowType
    {
        None,
        Vertical,
        Horizontal,
        LeftRight = Vertical,
        TopBottom = Horizontal,
    }

    public enum ColorMode
    {
        System,
        Light,
        Dark,
    }

    /// <summary>
    /// How CopyUtils.GetNewFileName names a copy whose name is taken.
    /// </summary>
    public enum RenameType
    {
        Sequential,
        DateModified,
        CurrentDateTime,
        AppendCustomString,
    }

    /// <summary>
    /// SelectFilter's menu uses the Select* names and the file list's selection code the short
    /// ones: each pair is one value.
    /// </summary>
    public enum SelectFilterType
    {
        SelectAll,
        SelectNone,
        SelectInvert,
        SelectSameType,
        SelectFolder,
        SelectFile,
        None = SelectNone,
        InverseAll = SelectInvert,
        SameExtension = SelectSameType,
        Folder = SelectFolder,
        File = SelectFile,
    }

    public enum FileSizeUnit
    {
        Byte,
        KB,
        MB,
        GB,
        TB,
    }

    /// <summary>
    /// The variables that TemplateVariables expands, written {{name}} in a template. DateTime is
    /// the name Setting's snippet file name uses for the current date and time.
    /// </summary>
    public enum VariableType
    {
        文件名_不含扩展名,
        文件扩展名_包含点,
        完整文件名_含扩展名,
        当前日期,
        当前时间,
        当前日期和时间,
        当前年份,
        当前月份_两位数,
        当前日_两位数,
        当前小时_两位数,
        当前分钟_两位数,
        当前秒数_两位数,
        当前时间的ticks值,
        全局唯一标识符,
        短全局唯一标识符_8位,
        DateTime = 当前日期和时间,
    }

    /// <summary>
    /// The path of the selected tab, supplied by the tab host.
    /// </summary>
    public delegate string GetCurrentTabPath();

    /// <summary>
    /// Opens a path in a tab, supplied by the tab host.
    /// </summary>
    public delegate void CreateNewExplorer(string fullPath, string highlightFullPath, bool forceCreate);

    /// <summary>
    /// The paths of the open tabs, supplied by the tab host.
    /// </summary>
    public delegate List<string> GetOpendPath(bool includeCurrentTab, bool includeCurrentTabPinned);
}
