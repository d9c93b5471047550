/*
 * Orders file and folder items for lists and trees. The generic comparer first puts local folders
 * before other item types, then compares by the chosen SortBy field, using a natural order for
 * names and paths. The non-generic SortByComparer wraps the same logic for the object-based
 * IComparer. Descending order negates the whole result, so in that order folders also come after
 * the other types.
 */
using System;
using File.Model;

namespace File.Explorer;

public class SortByComparer : SortByComparerI<FileFolderItem>, System.Collections.IComparer
{
    public SortByComparer(SortByType sortBy, bool isAscending) : base(sortBy, isAscending)
    {
    }

    /// <summary>
    /// 比较两个item,相等返回0，x>y返回1，x<y返回-1
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public int Compare(object x, object y)
    {
        // Arguments that are not FileFolderItem become null and make InternalCompare throw
        // NotSupportedException.
        if (IsAscending == false)
            return -InternalCompare(x as FileFolderItem, y as FileFolderItem);

        return InternalCompare(x as FileFolderItem, y as FileFolderItem);
    }
}

/// <summary>
/// 泛型，可用于树型结构TreeFolderItem排序使用  
/// </summary>
/// <typeparam name="T"></typeparam>
public class SortByComparerI<T> : System.Collections.Generic.IComparer<T>
{
    public bool IsAscending { get; set; }

    public SortByType SortBy { get; set; }

    public SortByComparerI(SortByType sortBy, bool isAscending)
    {
        SortBy = sortBy;
        IsAscending = isAscending;
    }

    protected int InternalCompare(T x, T y)
    {
        if (x is FileFolderItem itemX && y is FileFolderItem itemY)
        {
            // When the types differ, a LocalFolder item sorts first; fields are compared only
            // between items of the same type.
            if (itemX.PathType != itemY.PathType)  // 不同类型的做根据类型排序
            {
                return itemX.PathType == PathType.LocalFolder ? -1 : 1;
            }

            switch (SortBy)
            {
                case SortByType.Size:
                    return itemX.FileSize.CompareTo(itemY.FileSize);
                case SortByType.Modified:
                    return itemX.DateModified.CompareTo(itemY.DateModified);
                case SortByType.Type:
                    // The comparison is ordinal, so type descriptions compare by character code
                    // and case matters.
                    return string.Compare(itemX.TypeDescription, itemY.TypeDescription, StringComparison.Ordinal);
                case SortByType.FullPath:
                    return CompareNatural(itemX.FullPath, itemY.FullPath);
                case SortByType.LinkName:
                    return CompareNatural(itemX.RelativePath, itemY.RelativePath);
                // Name and any other SortBy value use the natural name order.
                default:
                    return CompareNatural(itemX.Name, itemY.Name);
            }
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// 按照升序和降序进行排序。
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns>返回0为相等，1为大，-1为小</returns>
    public int Compare(T x, T y)
    {
        if (IsAscending == false)
            return -InternalCompare(x, y);

        return InternalCompare(x, y);
    }

    /// <summary>
    /// 字符串的自然排序，连续数字按数值比较。
    /// </summary>
    /// <param name="str1"></param>
    /// <param name="str2"></param>
    /// <returns></returns>
    private static int CompareNatural(string str1, string str2)
    {
        // Null sorts before any string.
        if (str1 == null && str2 == null) return 0;
        if (str1 == null) return -1;
        if (str2 == null) return 1;

        var len1 = str1.Length;
        var len2 = str2.Length;
        var marker1 = 0;
        var marker2 = 0;

        while (marker1 < len1 && marker2 < len2)
        {
            var ch1 = str1[marker1];
            var ch2 = str2[marker2];

            // Runs of digits compare by numeric value: "file2" sorts before "file10" because 2 <
            // 10 after the equal "file" prefix.
            if (char.IsDigit(ch1) && char.IsDigit(ch2))
            {
                long value1 = 0;
                long value2 = 0;

                while (marker1 < len1 && char.IsDigit(str1[marker1]))
                {
                    value1 = value1 * 10 + (str1[marker1] - '0');
                    marker1++;
                }

                while (marker2 < len2 && char.IsDigit(str2[marker2]))
                {
                    value2 = value2 * 10 + (str2[marker2] - '0');
                    marker2++;
                }

                // Equal values let the scan continue past both runs, so "a01" and "a1" compare
                // equal.
                if (value1 != value2)
                    return value1.CompareTo(value2);
            }
            else
            {
                // Other characters compare by their upper-case code, which ignores case.
                var cmp = char.ToUpperInvariant(ch1).CompareTo(char.ToUpperInvariant(ch2));
                if (cmp != 0) return cmp;
                marker1++;
                marker2++;
            }
        }

        // When one string runs out, the one with fewer characters left sorts first: "ab" before
        // "abc".
        return (len1 - marker1).CompareTo(len2 - marker2);
    }
}
