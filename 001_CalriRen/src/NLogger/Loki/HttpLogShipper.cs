/*
 * Posts a list of log entries to a fixed endpoint as one JSON array and returns success as a bool
 * rather than throwing. This lets the caller decide whether to queue the batch for a retry. The
 * HttpClient is either supplied by the caller or created here with a ten-second timeout, and
 * Dispose releases only a client created here.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalriRen.NLogger.Loki;

public class HttpLogShipper : ILogShipper, IDisposable
{
    private readonly HttpClient _httpClient;
    private readonly string _endpoint;
    private readonly bool _ownsHttpClient;
    private bool _disposed;

    // Loki 전송 시 camelCase 로 직렬화
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public HttpLogShipper(string endpoint, HttpClient? httpClient = null)
    {
        _endpoint = endpoint;
        // Ownership is recorded so that Dispose leaves a caller-supplied client open for its other
        // users.
        _ownsHttpClient = httpClient is null;
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    }

    public async Task<bool> SendAsync(IReadOnlyList<LokiLogEntry> entries, CancellationToken cancellationToken = default)
    {
        try
        {
            // A non-2xx status or any thrown exception returns false. This includes a timeout or a
            // cancelled token.
            using var response = await _httpClient.PostAsJsonAsync(_endpoint, entries, s_jsonOptions, cancellationToken);
            return response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        if (_ownsHttpClient)
            _httpClient.Dispose();
        _disposed = true;
    }
}
