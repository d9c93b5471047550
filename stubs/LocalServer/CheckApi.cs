// Stand-in for the text-check and sign-in API that CheckLib calls (the real service can't be
// reached here). Sign-in: the login page marks its loginGuid as signed in, and the login callback
// then hands out a fresh access token of a free (not paid) user; get-auth-info answers for known
// tokens only. Check: for a known token, every word written twice in a row (on one line) is a
// finding whose suggestion is the single word. Generate streams the reference text back.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using CheckLib;

namespace LocalServer;

public static class CheckApi
{
    private static readonly ConcurrentDictionary<string, bool> SignedInLogins = new();
    private static readonly ConcurrentDictionary<string, bool> Tokens = new();

    public static void Map(WebApplication app)
    {
        app.MapGet("/login/", (string loginGuid) =>
        {
            SignedInLogins[loginGuid] = true;
            return Results.Content("<html><body><h3>Signed in as a free user.</h3><p>You can go back to the program.</p></body></html>", "text/html");
        });
        app.MapGet("/dashboard/", () =>
            Results.Content("<html><body><h3>Free user</h3><p>No paid plan.</p></body></html>", "text/html"));
        app.MapGet("/api/v6/auth/login-callback/", (string loginGuid) =>
        {
            if (!SignedInLogins.TryRemove(loginGuid, out _))
            {
                return Results.Json(new CheckResponse<AuthResult> { Error = CheckErrorMessage.LoginCallbackError });
            }
            var token = Guid.NewGuid().ToString("N");
            Tokens[token] = true;
            return Results.Json(new CheckResponse<AuthResult> { ReturnValue = FreeUser(token) });
        });
        app.MapPost("/api/v6/auth/get-auth-info/", (AuthParam authParam) =>
            Tokens.ContainsKey(authParam.AccessToken ?? "")
                ? Results.Json(new CheckResponse<AuthResult> { ReturnValue = FreeUser(authParam.AccessToken) })
                : Results.Json(new CheckResponse<AuthResult> { Error = CheckErrorMessage.LoginAgain }));
        app.MapPost("/api/v6/check/", async (HttpRequest request) =>
        {
            var checkRequest = CheckJson.Deserialize<CheckRequest>(await new StreamReader(request.Body).ReadToEndAsync());
            var response = new CheckResponse<AllCheckResult>();
            if (!Tokens.ContainsKey(checkRequest?.AccessToken ?? ""))
                response.Error = CheckErrorMessage.AccessTokenError;
            else if (string.IsNullOrWhiteSpace(checkRequest.Text))
                response.Error = CheckErrorMessage.NoText;
            else
                response.ReturnValue = new AllCheckResult { AllCheckResults = FindDoubledWords(checkRequest.Text) };
            return Results.Content(CheckJson.Serialize(response), "application/json");
        });
        app.MapPost("/api/v6/generate/", async (HttpRequest request) =>
        {
            var generateRequest = CheckJson.Deserialize<GenerateRequest>(await new StreamReader(request.Body).ReadToEndAsync());
            return Tokens.ContainsKey(generateRequest?.AccessToken ?? "")
                ? Results.Text(generateRequest.ReferenceText ?? "", "text/event-stream")
                : Results.Unauthorized();
        });
    }

    private static AuthResult FreeUser(string token) => new() { AccessToken = token, IsVip = false, UserName = "free user" };

    /// <summary>
    /// "is is" in "This is is it" gives Wrong "is is" at 5..9 (end inclusive) and the suggestion
    /// "is"; the snippet around it is taken as the client expects.
    /// </summary>
    public static List<CheckResult> FindDoubledWords(string text)
    {
        var results = new List<CheckResult>();
        foreach (Match match in Regex.Matches(text, @"\b(\w+)[ \t]+\1\b"))
        {
            var result = new CheckResult
            {
                Wrong = match.Value,
                Message = $"\"{match.Groups[1].Value}\" is written twice.",
                ErrorLevel = ErrorLevel.Warning,
                ActionType = ActionType.Replace,
                Pos = new CheckDataPos { IndexBegin = match.Index, IndexEnd = match.Index + match.Length - 1 },
                SuggestList = [new SuggestWord { Words = [new SuggestOneWord { Word = match.Groups[1].Value }] }],
            };
            result.ExpandSnippet(text);
            results.Add(result);
        }
        return results;
    }
}
