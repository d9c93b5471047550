/*
 * Provides the single shared client that sends proofreading requests over HTTP. CheckTextAsync
 * cancels any earlier pending call through the shared CancellationTokenSource and requires
 * UserClient to report a login. It then fills the auth and client identity via FillCheckRequest,
 * posts JSON to ClientAppConfig.UrlCheck, and parses the reply with CheckJson. Cancel stops and
 * drops the current token source. The static helpers build JSON or form bodies from arbitrary
 * objects.
 */
using System;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CheckLib;

/// <summary>
/// 客户端核心校对
/// </summary>
public class CheckerClient
{
    public NLog.Logger? Logger { get; set; }

    /// <summary>
    /// 取消令牌
    /// </summary>
    public CancellationTokenSource? CancellationTokenSource = new();

    /// <summary>
    /// 实例
    /// </summary>
    public static CheckerClient Instance => _instance;

    /// <summary>
    /// 实例
    /// </summary>
    private static readonly CheckerClient _instance = new();

    /// <summary>
    /// The private constructor keeps Instance as the only object.
    /// </summary>
    private CheckerClient()
    {
    }

    /// <summary>
    /// Returns null for blank text, an empty body or cancellation. A missing login, a non-success
    /// status, network errors and bad JSON are thrown to the caller.
    /// </summary>
    public async Task<CheckResponse<AllCheckResult>?> CheckTextAsync(string text, CommandName[] fixTypes)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            // Cancelling here makes an earlier call still awaiting throw
            // OperationCanceledException, which that call logs before returning null.
            if (CancellationTokenSource != null)
                CancellationTokenSource.Cancel();

            var cts = new CancellationTokenSource();
            CancellationTokenSource = cts;
            var token = cts.Token;

            // The login check comes after the cancel, so a call made while logged out still
            // cancels the previous request.
            if (!UserClient.Instance.IsLogin())
            {
                throw new Exception("请先登录！");
            }

            var request = new CheckRequest
            {
                Text = text,
                CheckCommandNames = fixTypes,
            };
            FillCheckRequest(request);

            var client = new HttpClient();
            var response = await client.PostAsJsonAsync(ClientAppConfig.UrlCheck, request, token);

            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync(token);
                throw new Exception($"请求失败: {response.StatusCode}: {content}");
            }

            var json = await response.Content.ReadAsStringAsync(token);
            if (!string.IsNullOrEmpty(json))
            {
                var result = CheckJson.Deserialize<CheckResponse<AllCheckResult>>(json);
                return result;
            }

            return null;
        }
        catch (OperationCanceledException)
        {
            // TaskCanceledException derives from OperationCanceledException, so an HttpClient
            // timeout also ends here and returns null.
            Logger?.Error("请求被取消.");
        }

        return null;
    }

    /// <summary>
    /// 取消请求
    /// </summary>
    public void Cancel()
    {
        // With the source set to null, the next CheckTextAsync skips the cancel and installs a
        // fresh source.
        CancellationTokenSource?.Cancel();
        this.CancellationTokenSource = null;
    }

    public static JsonContent GetHttpContent(object contentData)
    {
        var serializerOptions = new JsonSerializerOptions
        {
        };

        // Empty options keep property names exactly as declared, unlike PostAsJsonAsync without
        // options, which uses web defaults with camelCase names.
        var newHttpContent = JsonContent.Create(contentData, null, serializerOptions);
        return newHttpContent;
    }

    public static FormUrlEncodedContent GetHttpContentForm(object contentData)
    {
        var dict = new Dictionary<string, string>();
        var properties = contentData.GetType().GetProperties();
        foreach (var prop in properties)
        {
            // Only properties carrying JsonPropertyName are sent, with values taken from ToString
            // and nulls skipped. Two properties with the same JSON name would make Add throw.
            var key = prop.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name;
            var value = prop.GetValue(contentData)?.ToString();
            if (key != null && value != null)
            {
                dict.Add(key, value);
            }
        }

        var newHttpContent = new FormUrlEncodedContent(dict);
        return newHttpContent;
    }

    public static void FillCheckRequest(RequestBase checkRequest)
    {
        // The token is null when no AuthResult exists yet.
        checkRequest.AccessToken = UserClient.Instance.AuthResult?.AccessToken;
        checkRequest.ClientId = ClientAppConfig.ClientId;
        checkRequest.ClientVer = ClientAppConfig.ClientVer;
        checkRequest.HostId = ClientAppConfig.HostId;
        checkRequest.HostVer = ClientAppConfig.HostVer;

        try
        {
            checkRequest.ClientVer = Assembly.GetExecutingAssembly().GetName()?.Version?.ToString();
        }
        catch (Exception)
        {
        }
    }
}
