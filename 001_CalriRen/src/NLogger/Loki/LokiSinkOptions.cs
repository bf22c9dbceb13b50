/*
 * Settings shared by the sink, shipper, retry queue and retry worker. Only TenantId is required.
 * The defaults give a 100-event batch flushed each second, a local SQLite file for failed batches,
 * 24 hours' retention and a five-second retry poll.
 */
namespace CalriRen.NLogger.Loki;

public class LokiSinkOptions
{
    private const string DefaultEndpoint = "https://alpha-client-log-api.example/logs";

    public required string TenantId { get; init; }
    public string? DeviceId { get; init; }
    public string Endpoint { get; init; } = DefaultEndpoint;
    public string Label { get; init; } = string.Empty;
    public int BatchSize { get; init; } = 100;
    public int FlushIntervalSeconds { get; init; } = 1;
    public string DbPath { get; init; } = "./log_buffer.db";
    /// <summary>
    /// RetryWorker turns this into a TimeSpan and passes it to the queue's FailAsync on every
    /// failed resend.
    /// </summary>
    public int MaxRetentionHours { get; init; } = 24;
    public int RetryBatchLimit { get; init; } = 100;
    public int RetryPollingIntervalSeconds { get; init; } = 5;
}
