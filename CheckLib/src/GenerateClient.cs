/*
 * Streams generated text from a remote endpoint and caches each finished result. One shared
 * instance keeps up to 30 completed requests, matched by an MD5 of the reference text plus the
 * other parameters. A match is returned as a single chunk unless regeneration is forced. Otherwise
 * the previous generation is cancelled through the shared token source and login is checked. The
 * request is then posted with an event-stream Accept header, and the body is read in chunks of at
 * most 10 characters that are yielded as they arrive. The full text is added to the cache only
 * when the stream ends, and Cancel stops the current generation.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;

namespace CheckLib;

public class GenerateClient
{
    /// <summary>
    /// Created eagerly; the private constructor makes Instance the only way to reach it.
    /// </summary>
    private static readonly GenerateClient _instance = new GenerateClient();
    /// <summary>
    /// Completed results, oldest first; the list is capped at 30 by removing index 0 after each
    /// add.
    /// </summary>
    private List<GenerateRequestCache> _generateRequests = new List<GenerateRequestCache>();
    /// <summary>
    /// Token source of the latest uncached generation; replacing it on each call lets a new
    /// generation cancel the stream still running.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    public static GenerateClient Instance => _instance;

    private GenerateClient()
    {
    }

    /// <summary>
    /// 解决部分平台不支持同步 Send 的问题
    /// </summary>
    /// <param name="client"></param>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private static HttpResponseMessage SendRequestPreNet6(HttpClient client, HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Blocks on the async send; the headers-read option returns once headers arrive, so the
        // body can still be streamed.
        Task<HttpResponseMessage> sendTask = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        HttpResponseMessage response = sendTask.GetAwaiter().GetResult();
        return response;
    }

    public static HttpRequestMessage CreatePostEventStreamRequest(string uri, HttpContent content)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, uri);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
        request.Content = content;
        return request;
    }

    /// <summary>
    /// Nothing runs until the caller starts enumerating, and the request is driven only as far as
    /// the caller keeps pulling chunks.
    /// </summary>
    public async IAsyncEnumerable<string> GenerateTextAsync(string? referenceText, CommandName generateType, int? generateTextLength, string? commandRequirement, bool forceReGenerate)
    {
        using MD5 md5 = MD5.Create();
        // A null reference text hashes like an empty one; the ReferenceText equality in the lookup
        // still keeps them apart.
        byte[] referenceBytes = Encoding.UTF8.GetBytes(referenceText ?? "");
        byte[] hashBytes = md5.ComputeHash(referenceBytes);
        // Bytes 0xAB,0x01 become "AB-01" and then "ab01", so the MD5 gives 32 lowercase hex
        // characters.
        string hash = BitConverter.ToString(hashBytes).Replace("-", "").ToLower();

        if (!forceReGenerate)
        {
            // The hash is compared first as a quick filter, then all five fields must match, with
            // null matching only null.
            GenerateRequestCache? cacheRequest = _generateRequests.FirstOrDefault(x => x.ReferenceTextMD5 == hash
                      && x.ReferenceText == referenceText
                      && x.GenerateCommandName == generateType
                      && x.GenerateTextLength == generateTextLength
                      && x.CommandRequirement == commandRequirement);
            if (cacheRequest != null)
            {
                yield return cacheRequest.GeneratedText ?? "";
                yield break;
            }
        }

        // The previous generation is cancelled before the login check, so even a call that fails
        // login stops the earlier stream.
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource = new CancellationTokenSource();
        CancellationToken cancellationToken = _cancellationTokenSource.Token;
        if (!UserClient.Instance.IsLogin())
        {
            throw new Exception("请先登录！");
        }

        GenerateRequest request = new GenerateRequest()
        {
            ReferenceText = referenceText,
            GenerateCommandName = generateType,
            GenerateTextLength = generateTextLength,
            CommandRequirement = commandRequirement,
        };
        CheckerClient.FillCheckRequest(request);
        HttpClient httpClient = new HttpClient();

        JsonContent content = CheckerClient.GetHttpContent(request);

        using var eventstreamReq = GenerateClient.CreatePostEventStreamRequest(ClientAppConfig.UrlGenerate ?? "", content);
        HttpResponseMessage response;
        try
        {
            response = httpClient.Send(eventstreamReq, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        }
        catch (PlatformNotSupportedException)//部分平台不支持同步 Send
        {
            // A new request message is built for the retry, because one already passed to Send may
            // not be sent again; the same content object is reused.
            using var eventstreamReq1 = GenerateClient.CreatePostEventStreamRequest(ClientAppConfig.UrlGenerate ?? "", content);
            response = SendRequestPreNet6(httpClient, eventstreamReq1, cancellationToken);
        }
        // On failure the body is read as text and placed, with the status code, into the exception
        // message.
        if (!response.IsSuccessStatusCode)
        {
            var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
            throw new Exception($"请求失败: {response.StatusCode}: {errorContent}");
        }

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using StreamReader sr = new StreamReader(stream);

        // The buffer length sets the largest chunk yielded: 10 characters.
        Memory<char> buffer = new Memory<char>(new char[10]);
        int charsRead = 0;
        string cacheText = "";
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // ReadBlockAsync fills the whole buffer unless the stream ends, and it counts
            // characters, not bytes, despite the variable name.
            int bytesRead = await sr.ReadBlockAsync(buffer, cancellationToken);
            charsRead = bytesRead;
            // Zero marks the end of the stream, where the accumulated text is cached; if
            // enumeration stops early or is cancelled, nothing is cached.
            if (charsRead == 0)
            {
                _generateRequests.Add(new GenerateRequestCache()
                {
                    ReferenceText = referenceText,
                    ReferenceTextMD5 = hash,
                    GenerateCommandName = generateType,
                    GenerateTextLength = generateTextLength,
                    CommandRequirement = commandRequirement,
                    GeneratedText = cacheText,
                });
                // The 31st add drops the oldest entry, keeping 30.
                if (_generateRequests.Count > 30)
                {
                    _generateRequests.RemoveAt(0);
                }
                yield break;
            }
            // Only the last block can be short. Slicing keeps characters left from the previous
            // read out of the output; for example, 4 characters read become a 4-character chunk.
            if (charsRead < buffer.Length)
            {
                buffer = buffer.Slice(0, charsRead);
            }
            cacheText += buffer.ToString();

            yield return buffer.ToString();
        }
    }

    /// <summary>
    /// The token source is also dropped, so the next uncached call creates a fresh one.
    /// </summary>
    public void Cancel()
    {
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource = null;
    }
}
