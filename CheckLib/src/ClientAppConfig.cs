/*
 * Holds process-wide static settings: service URLs, host and client identity, the company and
 * product names used for the local config folder, and a character-count tip threshold. Entries
 * without defaults stay null until assigned, for example by CheckJson.LoadStaticSettings from the
 * appsettings file.
 */
namespace CheckLib;

/// <summary>
/// 客户端配置
/// </summary>
public class ClientAppConfig
{
    /// <summary>
    /// 底层服务的url
    /// </summary>
    public static string? UrlCheck { get; set; }
    public static string? UrlGenerate { get; set; }
    public static string? HostId { get; set; }
    public static string? HostVer { get; set; }
    public static string? ClientId { get; set; }
    public static string? ClientVer { get; set; }
    public static string? UrlLogin { get; set; }
    public static string? UrlGetAuthInfo { get; set; }
    public static string? UrlLoginCallback { get; set; }
    public static string? UrlDashboard { get; set; }

    /// <summary>
    /// 产品名称
    /// </summary>
    public static string? ProductName { get; set; } = "PelroVan";
    
    /// <summary>
    /// 公司名称
    /// </summary>
    public static string? CompanyName { get; set; } = "PelroVan";

    /// <summary>
    /// 字数超过2000会提示充值
    /// </summary>
    public static int TipForMaxCheck { get; set; } = 2000;
}
