namespace CheckLib;

/// <summary>
/// 校对响应
/// </summary>
public class CheckResponseAllCheckResult
{
    /// <summary>
    /// 校对返回值
    /// </summary>
    public AllCheckResult? ReturnValue { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    public CheckError Error { get; set; } = CheckErrorMessage.NoError;
}

/// <summary>
/// 校对响应
/// </summary>
public class CheckResponse<T>
{
    /// <summary>
    /// 返回值
    /// </summary>
    public T? ReturnValue { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    public CheckError Error { get; set; } = CheckErrorMessage.NoError;
}

/// <summary>
/// 所有的校对结果
/// </summary>
public class AllCheckResult
{
    /// <summary>
    /// 主列表
    /// </summary>
    public List<CheckResult> AllCheckResults { get; set; } = new List<CheckResult>();
    
    /// <summary>
    /// Counts entries, so an empty list gives 0. If the JSON sets AllCheckResults to null, the list
    /// becomes null and this throws.
    /// </summary>
    public int GetAllErrorCount()
    {
        return AllCheckResults.Count;
    }
}
