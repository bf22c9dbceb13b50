/*
 * Registers the Loki sink on a Serilog configuration, either from a ready LokiSink or from
 * individual arguments whose defaults match LokiSinkOptions. Both overloads register through
 * AsPeriodicBatchingSink, so events reach the sink in batches rather than one at a time.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace CalriRen.NLogger.Loki;

public static class LokiSinkExtensions
{
    /// <summary>
    /// The caller keeps a reference to the sink it passes in. This allows it to call DisposeAsync
    /// later and wait for the retry worker to stop.
    /// </summary>
    public static LoggerConfiguration LokiSink(
        this LoggerSinkConfiguration sinkConfiguration,
        LokiSink sink) =>
        sinkConfiguration.Sink(sink.AsPeriodicBatchingSink());

    public static LoggerConfiguration LokiSink(
        this LoggerSinkConfiguration sinkConfiguration,
        string tenantId,
        string label = "",
        string? endpoint = null,
        string? deviceId = null,
        int batchSize = 100,
        int flushIntervalSeconds = 1,
        string dbPath = "./log_buffer.db",
        int maxRetentionHours = 24,
        int retryBatchLimit = 100,
        int retryPollingIntervalSeconds = 5,
        HttpClient? httpClient = null)
    {
        // A null endpoint falls back to the same default URL that LokiSinkOptions uses.
        var options = new LokiSinkOptions
        {
            TenantId = tenantId,
            Label = label,
            Endpoint = endpoint ?? "https://alpha-client-log-api.example/logs",
            DeviceId = deviceId,
            BatchSize = batchSize,
            FlushIntervalSeconds = flushIntervalSeconds,
            DbPath = dbPath,
            MaxRetentionHours = maxRetentionHours,
            RetryBatchLimit = retryBatchLimit,
            RetryPollingIntervalSeconds = retryPollingIntervalSeconds,
        };

        // Creating the sink starts its retry worker immediately. This overload keeps no reference
        // to the sink, so nothing here disposes it.
        var sink = new LokiSink(options, httpClient);
        return sinkConfiguration.Sink(sink.AsPeriodicBatchingSink());
    }
}
