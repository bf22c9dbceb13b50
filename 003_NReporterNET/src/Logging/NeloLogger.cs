/*
 * An ILogger that sends each log entry as one flat JSON object in an HTTP POST to a collector
 * endpoint. Fluent setters store a device ID, a user ID and extra attributes on the instance, and
 * LogAsync merges these into every entry. The four level methods only wrap LogAsync. Logging never
 * throws: a non-success status or any exception yields false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace NReporter.NET.Logging
{
    /// <summary>
    /// Nelo2 로거 구현 (Native HTTP 방식)
    /// </summary>
    public class NeloLogger : ILogger
    {
        /// <summary>
        /// Created once and shared by every instance, since System.Text.Json caches serialization
        /// metadata per options object.
        /// </summary>
        private static readonly JsonSerializerOptions s_jsonOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Used only when the logger creates its own HttpClient; a supplied client keeps its own
        /// timeout.
        /// </summary>
        private static readonly TimeSpan s_defaultTimeout = TimeSpan.FromSeconds(2);

        private const string DefaultEndpoint = "http://log-collector.example/_store";
        private readonly string _endpoint;
        private readonly string _txtToken;
        private readonly string _projectVersion;
        /// <summary>
        /// Instance defaults; a DeviceId or UserId set on a single entry overrides them for that
        /// entry only.
        /// </summary>
        private string? _deviceId;
        private string? _userId;
        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();
        private readonly HttpClient _httpClient;

        public NeloLogger(string txtToken, string projectVersion, string? endpoint = null, HttpClient? httpClient = null)
        {
            _txtToken = txtToken;
            _projectVersion = projectVersion;
            _endpoint = endpoint ?? DefaultEndpoint;
            _httpClient = httpClient ?? new HttpClient { Timeout = s_defaultTimeout };
            // The Accept header goes into the client's defaults, so it also applies to any other
            // request sent through a caller-supplied client.
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public NeloLogger SetDeviceId(string deviceId)
        {
            _deviceId = deviceId;
            return this;
        }

        public NeloLogger SetUserId(string userId)
        {
            _userId = userId;
            return this;
        }

        /// <summary>
        /// Setting an existing key replaces its value, and the attribute is then added to every
        /// later entry.
        /// </summary>
        public NeloLogger AddAttribute(string key, object value)
        {
            _attributes[key] = value;
            return this;
        }

        /// <summary>
        /// Removing a key that is not present does nothing.
        /// </summary>
        public NeloLogger RemoveAttribute(string key)
        {
            _attributes.Remove(key);
            return this;
        }

        public Task<bool> DebugAsync(string tag, string message)
        {
            return LogAsync(new LogEntry { Tag = tag, Level = LogLevel.Debug, Message = message });
        }

        public Task<bool> InfoAsync(string tag, string message)
        {
            return LogAsync(new LogEntry { Tag = tag, Level = LogLevel.Info, Message = message });
        }

        public Task<bool> WarningAsync(string tag, string message)
        {
            return LogAsync(new LogEntry { Tag = tag, Level = LogLevel.Warning, Message = message });
        }

        public Task<bool> ErrorAsync(string tag, string message)
        {
            return LogAsync(new LogEntry { Tag = tag, Level = LogLevel.Error, Message = message });
        }

        public async Task<bool> LogAsync(LogEntry entry)
        {
            try
            {
                // Keys are written in a fixed order and later writes win: instance attributes can
                // overwrite any earlier key, including txtToken, and entry.Data overwrites all of
                // them.
                var payload = new Dictionary<string, object>
                {
                    ["txtToken"] = _txtToken,
                    ["projectVersion"] = _projectVersion,
                    ["body"] = entry.Message,
                    ["logLevel"] = ToNeloLevel(entry.Level)
                };

                if (entry.Tag != null)
                    payload["tag"] = entry.Tag;

                // An entry-level DeviceId takes precedence, and the key is left out when neither
                // value is set; UserId below follows the same rule.
                var deviceId = entry.DeviceId ?? _deviceId;
                if (deviceId != null)
                    payload["DeviceID"] = deviceId;

                var userId = entry.UserId ?? _userId;
                if (userId != null)
                    payload["UserID"] = userId;

                foreach (var attr in _attributes)
                    payload[attr.Key] = attr.Value;

                if (entry.Data != null)
                {
                    foreach (var data in entry.Data)
                        payload[data.Key] = data.Value;
                }

                var json = JsonSerializer.Serialize(payload, s_jsonOptions);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // Only the 2xx status is checked; the response body is never read.
                var response = await _httpClient.PostAsync(_endpoint, content);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                // Serialization errors, timeouts and network failures all end here, so a failed
                // log call never interrupts the caller.
                return false;
            }
        }

        /// <summary>
        /// Warning maps to WARN, and any value outside the four named levels falls back to INFO.
        /// </summary>
        private static string ToNeloLevel(LogLevel level) => level switch
        {
            LogLevel.Debug => "DEBUG",
            LogLevel.Info => "INFO",
            LogLevel.Warning => "WARN",
            LogLevel.Error => "ERROR",
            _ => "INFO"
        };
    }
}
