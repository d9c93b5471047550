/*
 * Keeps the user's login state and persists it as the user setting "UserClient". Instance loads
 * the saved state on first use, or creates a new one. Login URLs carry a per-instance GUID.
 * GetLoginCallback fetches the auth result and sets the login date, and GetAuthInfo refreshes the
 * result with the stored access token. Each successful result is saved.
 */
using System.Text.Json.Serialization;
using System.Net.Http;
using System.Net.Http.Json;

namespace CheckLib;

public class UserClient
{
    /// <summary>
    /// A new GUID is made for each instance; LoginGuid is excluded from JSON, so a loaded instance
    /// gets a fresh one.
    /// </summary>
    private string _loginGuid = Guid.NewGuid().ToString();
    private static UserClient? _instance;

    public DateTime? LoginDate { get; set; }
    public AuthResult? AuthResult { get; set; }

    [JsonIgnore]
    public string LoginGuid => _loginGuid;

    /// <summary>
    /// Tries the saved setting first and falls back to a new instance when nothing loads; later
    /// calls reuse the same object.
    /// </summary>
    public static UserClient Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = ClientConfigManager.Instance.LoadUserSetting<UserClient>("UserClient");
            }
            if (_instance == null)
            {
                _instance = new UserClient();
            }
            return _instance;
        }
    }

    public void Save()
    {
        ClientConfigManager.Instance.SaveUserSetting("UserClient", this);
    }

    public string GetLoginUrl()
    {
        return (ClientAppConfig.UrlLogin + "?loginGuid=" + LoginGuid);
    }

    public string GetLoginCallbackUrl()
    {
        return $"{ClientAppConfig.UrlLoginCallback}?loginGuid={LoginGuid}&clientId={ClientAppConfig.ClientId}";
    }

    public async Task<CheckResponse<AuthResult>?> GetAuthInfo()
    {
        var url = ClientAppConfig.UrlGetAuthInfo;
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }
        AuthParam authParam = new AuthParam();
        authParam.AccessToken = AuthResult?.AccessToken;
        // Without a stored access token, this returns LoginAgain and makes no network call.
        if (string.IsNullOrEmpty(AuthResult?.AccessToken))
        {
            return new CheckResponse<AuthResult>()
            {
                Error = CheckErrorMessage.LoginAgain,
            };
        }
        using (HttpClient client = new HttpClient())
        {
            var response = await client.PostAsJsonAsync(url, authParam);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<CheckResponse<AuthResult>>();
                if (result != null)
                {
                    // Error results and empty return values are passed back without replacing the
                    // stored auth result.
                    if (!result.Error.IsNoError() || result.ReturnValue == null)
                    {
                        return result;
                    }

                    AuthResult = result.ReturnValue;
                    Save();
                    return result;
                }
            }
        }
        // Returns null on a failed status or an empty body.
        return null;
    }

    public async Task<CheckResponse<AuthResult>?> GetLoginCallback()
    {
        try
        {
            var url = GetLoginCallbackUrl();
            HttpClient client = new HttpClient();
            var response = await client.GetAsync(url);
            // A failed status returns null, and so does any exception, because the catch below
            // swallows all errors.
            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                return null;
            }

            var result = await response.Content.ReadFromJsonAsync<CheckResponse<AuthResult>>();
            if (result != null)
            {
                if (!result.Error.IsNoError() || result.ReturnValue == null)
                {
                    return result;
                }

                AuthResult = result.ReturnValue;
                // Only the callback sets LoginDate; GetAuthInfo leaves it unchanged.
                LoginDate = DateTime.Now;
                Save();
                return result;
            }
        }
        catch (Exception)
        {
        }
        return null;
    }

    public void Logout()
    {
        // Clears both values that IsLogin checks, then saves, so the logout persists.
        LoginDate = null;
        AuthResult = null;
        Save();
    }

    public bool IsLogin()
    {
        if (LoginDate == null || string.IsNullOrEmpty(AuthResult?.AccessToken))
        {
            return false;
        }
        return true;
    }

}
