/*
 * Defines the error value carried by the response types, made of a numeric code and a display
 * message, plus a static catalogue of fixed instances that code assigns to a response's Error.
 * Code 0 means success, and responses start with that NoError instance. IsNoError checks only the
 * code, and ToString joins code and message for display or logging. The catalogue instances are
 * shared static objects whose properties are settable, so changing one is seen everywhere it is
 * referenced.
 */
namespace CheckLib;

/// <summary>
/// 校对错误
/// </summary>
[Serializable]
public class CheckError
{
    /// <summary>
    /// 错误码
    /// </summary>
    public int ErrorCode { get; set; }

    ///<summary>
    ///错误详情
    ///</summary>
    public string Message { get; set; }

    public CheckError(int errorCode, string message)
    {
        ErrorCode = errorCode;
        Message = message;
    }

    public bool IsNoError()
    { 
        // Compares codes only, so a CheckError built elsewhere with code 0 counts as success
        // whatever its message says.
        return ErrorCode == CheckErrorMessage.NoError.ErrorCode;
    }
    
    public override string ToString()
    {
        // Produces text such as "3: 没有要检查的文字。", with the code first and a colon before the
        // message.
        return $"{ErrorCode}: {Message}";
    }
}

/// <summary>
/// 校对错误信息
/// </summary>
public static class CheckErrorMessage
{
    /// <summary>
    /// 没有错误
    /// </summary>
    public static readonly CheckError NoError = new(0, "没有错误。");

    /// <summary>
    /// 发生异常
    /// </summary>
    public static readonly CheckError Exception = new(1, "");
    
    /// <summary>
    /// access token 错误
    /// </summary>
    public static readonly CheckError AccessTokenError = new(2, "AccessToken 错误，请重新登录。");

    /// <summary>
    /// 没有要检查的文字
    /// </summary>
    public static readonly CheckError NoText = new(3, "没有要检查的文字。");

    /// <summary>
    /// 参数错误
    /// </summary>
    public static readonly CheckError ParamError = new(5, "参数错误。");
    
    /// <summary>
    /// 未知错误
    /// </summary>
    public static readonly CheckError UnknownError = new(6, "未知错误。");
    
    /// <summary>
    /// 网络请求错误
    /// </summary>
    public static readonly CheckError RequestError = new(7, "网络请求错误。");

    /// <summary>
    /// 校对时服务器错误
    /// </summary>
    public static readonly CheckError ServerError = new(8, "校对服务器出现错误，请稍后再试。");

    /// <summary>
    /// 没有找到错误
    /// </summary>
    public static readonly CheckError NotFoundError = new(11, "没有在文字中找到错误。");

    /// <summary>
    /// 账号或密码错误
    /// </summary>
    public static readonly CheckError LoginError = new(12, "账号或密码错误，请重新输入。");
    
    /// <summary>
    /// 用户验证失败，请重新登录
    /// </summary>
    public static readonly CheckError LoginAgain = new(13, "用户验证失败或登录过期，请重新登录。");

    /// <summary>
    /// vip已过期
    /// </summary>
    public static readonly CheckError VipEnd = new(14, "您的 VIP 账号已过期，延长 VIP 请访问网址：https://pelrovan.com/vip/");

   /// <summary>
   /// 配额达到上限
   /// </summary>
   public static readonly CheckError UpToLimit = new(15, "今日校对、生成字数已达到上限。");
   
   /// <summary>
   /// 登录回调错误
   /// </summary>
   public static readonly CheckError LoginCallbackError = new(17, "没有获得登录信息。");

   public static readonly CheckError UserExist = new(18, "此手机号或邮箱已经注册。");
   
   public static readonly CheckError UserNameError = new(19, "手机号或邮箱不合法。");
   
   public static readonly CheckError PasswordShortError = new(20, "密码长度必须大于6位。");
   
   public static readonly CheckError VerificationCodeError = new(21, "验证码错误。");
   
   /// <summary>
   /// The 60-second wait appears only in the message text, and nothing in this class enforces it.
   /// </summary>
   public static readonly CheckError VerificationCodeSendedError = new(22, "验证码已发送，请60秒后再重新发送。");
   
   public static readonly CheckError NoUserError = new(23, "此用户不存在，请先注册。");
   
   public static readonly CheckError CaptchaError = new(24, "图形验证码错误，请重新输入。");
   
   public static readonly CheckError TooManyAttempts = new(25, "密码失败次数过多，请稍后再试。");
   
   public static readonly CheckError AvailableEmail = new(26, "此邮箱不可用，请用国内常用邮箱。");
}
