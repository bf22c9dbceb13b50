/*
 * One queued failed batch: its JSON payload, retry count, next retry time and creation time.
 */
namespace CalriRen.NLogger.Loki;

public class PendingBatch
{
    public long Id { get; init; }
    public required string Payload { get; init; }
    public int RetryCount { get; set; }
    public DateTimeOffset NextRetryAt { get; set; }
    public DateTimeOffset CreatedAt { get; init; }
}
