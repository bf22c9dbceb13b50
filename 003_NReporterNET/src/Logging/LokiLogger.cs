/*
 * Builds a JSON payload from each log entry, merges logger-wide attributes with the entry's own
 * data, and posts it to an HTTP endpoint, reporting the outcome as a bool. The fluent setters
 * change shared state that LogAsync reads at send time, so they should run before logging. The
 * level helpers pass through the tag/level/message overload into the core LogAsync(LogEntry),
 * which turns every failure into false instead of throwing.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace NReporter.NET.Logging;

/// <summary>
/// Loki logging API client for DalsaNix_KOR application.
/// Sends logs to Loki via RENLAREN WORKS client log API endpoint.
/// </summary>
public class LokiLogger : ILogger
{
    /// <summary>
    /// camelCase names, and null properties are left out, so an entry with no tag sends no "tag"
    /// key.
    /// </summary>
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    private const string TenantId = "<LOKI_TENANT_ID>";
    private const string DefaultEndpoint = "https://client-log-api.example/log";
    private const string Label = "nreporter";
    /// <summary>
    /// Only applies to the HttpClient this class creates; a client passed in keeps its own timeout.
    /// </summary>
    private static readonly TimeSpan s_defaultTimeout = TimeSpan.FromSeconds(2);

    private readonly string _endpoint;
    private readonly HttpClient _httpClient;

    private string? _deviceId;
    private string? _userId;
    /// <summary>
    /// Uses the default string comparer, so keys are case-sensitive: "App" and "app" are separate
    /// attributes.
    /// </summary>
    private readonly Dictionary<string, object?> _attributes;

    public LokiLogger(string? endpoint = null, HttpClient? httpClient = null)
    {
        _endpoint = endpoint ?? DefaultEndpoint;
        _httpClient = httpClient ?? new HttpClient { Timeout = s_defaultTimeout };
        _attributes = [];
    }

    /// <summary>Sets the device identifier for log entries.</summary>
    public LokiLogger SetDeviceId(string deviceId)
    {
        _deviceId = deviceId;
        return this;
    }

    /// <summary>Sets the user identifier for log entries.</summary>
    public LokiLogger SetUserId(string userId)
    {
        _userId = userId;
        return this;
    }

    /// <summary>Adds a custom attribute to be included with all log entries.</summary>
    public LokiLogger AddAttribute(string key, object? value)
    {
        // The indexer overwrites an existing key instead of throwing on a duplicate.
        _attributes[key] = value;
        return this;
    }

    /// <summary>Removes a custom attribute from all log entries.</summary>
    public LokiLogger RemoveAttribute(string key)
    {
        // Removing a key that is not present does nothing.
        _attributes.Remove(key);
        return this;
    }

    // ILogger implementation (required methods)
    public Task<bool> DebugAsync(string tag, string message) =>
        LogAsync(tag, LogLevel.Debug, message);

    public Task<bool> InfoAsync(string tag, string message) =>
        LogAsync(tag, LogLevel.Info, message);

    public Task<bool> WarningAsync(string tag, string message) =>
        LogAsync(tag, LogLevel.Warning, message);

    public Task<bool> ErrorAsync(string tag, string message) =>
        LogAsync(tag, LogLevel.Error, message);

    /// <summary>Convenience method for sending a log entry.</summary>
    public Task<bool> LogAsync(string tag, LogLevel level, string message) =>
        LogAsync(new LogEntry
        {
            Tag = tag,
            Level = level,
            Message = message
        });

    // ILogger implementation (core method)
    public async Task<bool> LogAsync(LogEntry entry)
    {
        try
        {
            // Copies the attributes so per-entry data never changes the shared dictionary.
            var data = new Dictionary<string, object?>(_attributes);
            if (entry.Data != null)
            {
                foreach (var kvp in entry.Data)
                {
                    // Entry data wins on a key clash: attribute app=A with entry data app=B sends
                    // app=B.
                    data[kvp.Key] = kvp.Value;
                }
            }

            // The level is lowercased (LogLevel.Warning becomes "warning"), and an entry's own
            // DeviceId or UserId takes precedence over the logger-wide value.
            var payload = new LokiPayload
            {
                TenantId = TenantId,
                Label = Label,
                Message = entry.Message,
                Level = entry.Level.ToString().ToLowerInvariant(),
                Tag = entry.Tag,
                DeviceId = entry.DeviceId ?? _deviceId,
                UserId = entry.UserId ?? _userId,
                Data = data.Count > 0 ? data : null
            };

            // When nothing was merged, Data is null here, so the "data" key is omitted from the
            // JSON.
            var json = JsonSerializer.Serialize(payload, s_jsonOptions);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync(_endpoint, content);
            // Any non-2xx status is reported as false.
            return response.IsSuccessStatusCode;
        }
        catch
        {
            // Serialization, network and timeout exceptions all end here as false.
            return false;
        }
    }

    /// <summary>
    /// Private shape of the JSON body; the property names become the camelCase keys.
    /// </summary>
    private class LokiPayload
    {
        public string TenantId { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string Level { get; set; } = "info";
        public string? Tag { get; set; }
        public string? DeviceId { get; set; }
        public string? UserId { get; set; }
        public Dictionary<string, object?>? Data { get; set; }
    }
}
