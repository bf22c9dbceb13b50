/*
 * A background loop that, on every polling interval, asks the retry queue for due batches,
 * deserializes each payload back into entries and resends them. A successful send, or a payload
 * that cannot be parsed, acknowledges the batch. A failed send is reported through FailAsync
 * together with the maximum retention. Start begins the loop, StopAsync cancels it and waits for
 * it, and Dispose cancels without waiting.
 */
using System.Text.Json;

namespace CalriRen.NLogger.Loki;

public sealed class RetryWorker : IDisposable
{
    /// <summary>
    /// Reads the payloads written by LokiSink. The camelCase policy makes the stored camelCase
    /// names bind to the PascalCase properties.
    /// </summary>
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private readonly ILogShipper _shipper;
    private readonly IRetryQueue _queue;
    private readonly TimeSpan _maxRetention;
    private readonly TimeSpan _pollingInterval;
    private readonly CancellationTokenSource _cts = new();
    private Task? _loopTask;

    public RetryWorker(ILogShipper shipper, IRetryQueue queue, LokiSinkOptions options)
    {
        _shipper = shipper;
        _queue = queue;
        _maxRetention = TimeSpan.FromHours(options.MaxRetentionHours);
        _pollingInterval = TimeSpan.FromSeconds(options.RetryPollingIntervalSeconds);
    }

    public void Start()
    {
        // Later calls are ignored, so at most one loop runs per worker.
        if (_loopTask is not null) return;
        _loopTask = Task.Run(() => RunAsync(_cts.Token));
    }

    // 재시도 대상 조회 (PeriodicTimer 로 주기적으로 PollingIntervalSeconds 체크)
    private async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The first pass runs one interval after Start, not immediately. With the default 5
            // seconds, a batch is retried no earlier than 5 seconds after the worker starts, and
            // passes never overlap.
            using var timer = new PeriodicTimer(_pollingInterval);

            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                try
                {
                    await ProcessDueBatchesAsync(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so the outer handler ends the loop. Any other
                    // failure is swallowed, and the next tick tries again.
                    throw;
                }
                catch (Exception)
                {
                    // 인제션 오류는 폴링을 중단하지 않음
                }
            }
        }
        catch (OperationCanceledException)
        {
            // 정상 종료
        }
    }

    // WorkerLoop 종료 대기
    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        // Cancelling also wakes WaitForNextTickAsync, so a loop waiting between ticks exits at
        // once.
        await _cts.CancelAsync();

        if (_loopTask is not null)
        {
            // The token only limits how long the caller waits. If it fires first, the exception is
            // swallowed and StopAsync returns while the loop may still be finishing.
            try { await _loopTask.WaitAsync(cancellationToken); }
            catch (OperationCanceledException) { }
        }
    }
    
    // 재시도 대상 조회 로직
    internal async Task ProcessDueBatchesAsync(CancellationToken cancellationToken = default)
    {
        var due = await _queue.PeekDueAsync(cancellationToken);

        foreach (var batch in due)
        {
            List<LokiLogEntry> entries;
            try
            {
                // A JSON literal null deserializes to null and becomes an empty list, which is
                // then sent as an empty array.
                entries = JsonSerializer.Deserialize<List<LokiLogEntry>>(batch.Payload, s_jsonOptions) ?? [];
            }
            catch (JsonException)
            {
                // 페이로드 자체가 손상되면 재시도를 무의미하므로 폐기
                await _queue.AckAsync(batch.Id, cancellationToken);
                continue;
            }

            // Batches are sent one at a time in the order the queue returned them, so a slow
            // request delays the rest of this pass.
            bool success = await _shipper.SendAsync(entries, cancellationToken);
            if (success)
            {
                await _queue.AckAsync(batch.Id, cancellationToken);
            }
            else
            {
                await _queue.FailAsync(batch.Id, _maxRetention, cancellationToken);
            }
        }
    }

    public void Dispose()
    {
        // Cancel comes before Dispose so a running loop sees the request. The loop task is not
        // awaited.
        _cts.Cancel();
        _cts.Dispose();
    }
}
