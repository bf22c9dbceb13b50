/*
 * Contract for a durable retry store of serialized payloads: enqueue, fetch the ones due, then
 * acknowledge or fail each.
 */
namespace CalriRen.NLogger.Loki;

public interface IRetryQueue
{
    Task EnqueueAsync(string payload, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PendingBatch>> PeekDueAsync(CancellationToken cancellationToken = default);

    Task AckAsync(long id, CancellationToken cancellationToken = default);

    Task FailAsync(long id, TimeSpan maxRetention, CancellationToken cancellationToken = default);
}
