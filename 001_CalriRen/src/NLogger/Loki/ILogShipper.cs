/*
 * Contract for sending a batch of Loki log entries, reporting success.
 */
namespace CalriRen.NLogger.Loki;

public interface ILogShipper
{
    Task<bool> SendAsync(IReadOnlyList<LokiLogEntry> entries, CancellationToken cancellationToken = default);
}
