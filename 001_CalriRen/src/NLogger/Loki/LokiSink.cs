/*
 * A Serilog batched sink that converts each batch of events into entries and ships them over HTTP.
 * When a send fails, it serializes the whole batch to JSON and puts it on a retry queue. The
 * constructor creates and starts a RetryWorker that drains that queue with the same shipper, so
 * the live path and the retry path share one shipper and one queue. AsPeriodicBatchingSink wraps
 * the sink so Serilog delivers events in batches of up to BatchSize, flushed every
 * FlushIntervalSeconds. DisposeAsync waits for the worker to stop before releasing the queue and
 * shipper; Dispose releases them without waiting.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Sinks.PeriodicBatching;

namespace CalriRen.NLogger.Loki;

public class LokiSink : IBatchedLogEventSink, IDisposable, IAsyncDisposable
{
    private readonly ILogShipper _shipper;
    private readonly IRetryQueue _queue;
    private readonly RetryWorker _retryWorker;
    private readonly LokiSinkOptions _options;
    private bool _disposed;

    /// <summary>
    /// Uses the same settings as the shipper, so a queued payload has the same JSON shape as a live
    /// POST body. RetryWorker deserializes that payload back into entries.
    /// </summary>
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Builds the HTTP shipper and the SQLite-backed queue from the options. RetryBatchLimit goes
    /// to the queue.
    /// </summary>
    public LokiSink(LokiSinkOptions options, HttpClient? httpClient = null)
        : this(options, new HttpLogShipper(options.Endpoint, httpClient), new SqliteRetryQueue(options.DbPath, options.RetryBatchLimit))
    {
    }

    /// <summary>
    /// Accepts any shipper and queue. The worker starts here, so polling begins before the sink has
    /// emitted anything.
    /// </summary>
    internal LokiSink(LokiSinkOptions options, ILogShipper shipper, IRetryQueue queue)
    {
        _options = options;
        _shipper = shipper;
        _queue = queue;
        _retryWorker = new RetryWorker(shipper, queue, options);
        _retryWorker.Start();
    }

    // Serilog 에 넘기기 위한 PeriodicBatchingSink
    public PeriodicBatchingSink AsPeriodicBatchingSink() =>
        new(this,
            new PeriodicBatchingSinkOptions
            {
                BatchSizeLimit = _options.BatchSize,
                Period = TimeSpan.FromSeconds(_options.FlushIntervalSeconds),
            });

    // LokiSink 에서 Serilog LogEvent 를 LokiLogEntry 로 변환 후 Batch 전송 (실패 시 SQLite 로 큐잉)
    public async Task EmitBatchAsync(IEnumerable<LogEvent> batch)
    {
        // ToList evaluates the batch once, so the same list is both sent and, on failure,
        // serialized.
        var entries = batch.Select(ToLogEntry).ToList();

        bool success = await _shipper.SendAsync(entries);
        if (!success)
        {
            // A failed batch becomes a single queue item. For example, a failed 100-event batch is
            // stored as one JSON array string and retried as a unit.
            var payload = JsonSerializer.Serialize(entries, s_jsonOptions);
            await _queue.EnqueueAsync(payload);
        }
    }

    public Task OnEmptyBatchAsync() => Task.CompletedTask;

    // LogEvent 를 LokiLogEntry 로 변환
    private LokiLogEntry ToLogEntry(LogEvent logEvent)
    {
        // SourceContext is the Serilog property that holds the logger's source type name. It
        // becomes Tag and is kept out of Extra.
        logEvent.Properties.TryGetValue("SourceContext", out var tagValue);

        // extra 객체에 모든 프로퍼티를 SerializeToElement 로 직렬화 (LogError 의 Detail 인자까지 포함됨)
        var extra = new Dictionary<string, JsonElement>();
        foreach (var (key, value) in logEvent.Properties)
        {
            if (key == "SourceContext") continue;
            extra[key] = ToJsonElement(value); // 객체별 타입에 따라 적절한 직렬화 수행
        }

        // 예외 정보 항상 포함 (Detail 비어도 타입/메시지만이라도 보장)
        if (logEvent.Exception is { } ex)
        {
            // These keys are set after the property loop, so they overwrite any event property
            // with the same name.
            extra["exceptionType"] = JsonSerializer.SerializeToElement(ex.GetType().FullName ?? ex.GetType().Name);
            extra["exceptionMessage"] = JsonSerializer.SerializeToElement(ex.Message);
            extra["exceptionDetail"] = JsonSerializer.SerializeToElement(ex.ToString());
        }

        // The timestamp keeps milliseconds and the event's offset (such as +09:00). Tag is null
        // when SourceContext is missing or is not a string. An empty Extra becomes null, so
        // WhenWritingNull leaves it out.
        return new LokiLogEntry
        {
            TenantId = _options.TenantId,
            Label = _options.Label,
            Message = logEvent.RenderMessage(),
            Level = ToLokiLevel(logEvent.Level),
            Timestamp = logEvent.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fffK"),
            Tag = tagValue is ScalarValue sc && sc.Value is string s ? s : null,
            DeviceId = _options.DeviceId,
            Extra = extra.Count > 0 ? extra : null,
        };
    }

    /// <summary>
    /// Booleans and numbers keep their JSON types, for example int 42 becomes 42, and a null scalar
    /// becomes JSON null. Every other scalar, such as a Guid, becomes its ToString text.
    /// Structured, sequence and dictionary values become their Serilog rendering as one string.
    /// </summary>
    private static JsonElement ToJsonElement(LogEventPropertyValue value)
    {
        return value switch
        {
            ScalarValue sc => sc.Value switch
            {
                null => JsonSerializer.SerializeToElement<object?>(null),
                bool b => JsonSerializer.SerializeToElement(b),
                int i => JsonSerializer.SerializeToElement(i),
                long l => JsonSerializer.SerializeToElement(l),
                double d => JsonSerializer.SerializeToElement(d),
                float f => JsonSerializer.SerializeToElement(f),
                decimal m => JsonSerializer.SerializeToElement(m),
                _ => JsonSerializer.SerializeToElement(sc.Value.ToString()),
            },
            _ => JsonSerializer.SerializeToElement(value.ToString()),
        };
    }

    /// <summary>
    /// Maps Serilog's six levels onto four names. The fallback arm covers values outside the enum.
    /// </summary>
    private static string ToLokiLevel(LogEventLevel level) => level switch
    {
        LogEventLevel.Verbose or LogEventLevel.Debug => "debug",
        LogEventLevel.Information => "info",
        LogEventLevel.Warning => "warn",
        LogEventLevel.Error or LogEventLevel.Fatal => "error",
        _ => "info",
    };
    
    // RetryWorker 종료 대기
    public async ValueTask DisposeAsync()
    {
        // The flag is set before the await, so a second DisposeAsync or a Dispose during the await
        // returns at once instead of releasing things twice.
        if (_disposed) return;
        _disposed = true;

        try
        {
            // The worker is stopped first so it is not in the middle of a send when the queue and
            // shipper are disposed. The finally block still disposes them if stopping throws.
            await _retryWorker.StopAsync();
        }
        finally
        {
            _retryWorker.Dispose();
            (_queue as IDisposable)?.Dispose();
            (_shipper as IDisposable)?.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    // 혹시 모를 상황 대비 (Dispose 일 땐 백그라운드 작업 종료 대기 X)
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        // Cancels the worker's token without waiting for its loop to finish.
        _retryWorker.Dispose();
        (_queue as IDisposable)?.Dispose();
        (_shipper as IDisposable)?.Dispose();
        GC.SuppressFinalize(this);
    }
}
