/*
 * Holds the access token sent for authorization and the account details that come back. Until they
 * are filled in, the defaults describe a non-VIP account with fixed character and daily limits.
 */
namespace CheckLib
{
    public class AuthParam
    {
        public string AccessToken { get; set; } = "";
    }

    public class AuthResult
    {
        public string AccessToken { get; set; } = "";
        public bool IsVip { get; set; } = false;
        public int CheckCharMax { get; set; } = 500;
        public int ReferenceTextMax { get; set; } = 2000;
        public int DayLimitWord { get; set; } = 20000;
        /// <summary>
        /// Starts equal to DayLimitWord, and nothing here keeps the two in step.
        /// </summary>
        public int DayLimitWordRemain { get; set; } = 20000;

        public int? CheckTextLength { get; set; }
        public int? GenerateTextLength { get; set; }
        public string VipEndDate { get; set; } = "";
        public string UserName { get; set; } = "";
        public int UserId { get; set; } = -1;
    }
}
