/*
 * Keeps log payloads that could not be sent in a SQLite table so they can be retried later.
 * EnqueueAsync stores a row that is due at once. PeekDueAsync returns due rows, earliest first, up
 * to the batch limit. The caller then calls AckAsync to delete a row that was delivered, or
 * FailAsync to push its next attempt back by exponential backoff, or to drop it once it is older
 * than the retention window. One semaphore serializes every command on the single shared
 * connection.
 */
using Microsoft.Data.Sqlite;

namespace CalriRen.NLogger.Loki;

public class SqliteRetryQueue : IRetryQueue, IDisposable
{
    /// <summary>
    /// Ceiling for CalculateBackoff: 2^6 is 64, so retry_count 6 and above all wait 64 seconds.
    /// </summary>
    private static readonly TimeSpan s_maxBackoff = TimeSpan.FromSeconds(64);

    private readonly SqliteConnection _connection;
    /// <summary>
    /// Single-permit lock, because the one connection is shared by all async callers and commands
    /// must not overlap on it.
    /// </summary>
    private readonly SemaphoreSlim _dbLock = new(1, 1);
    /// <summary>
    /// Largest number of rows one PeekDueAsync call returns, bound to the SQL LIMIT.
    /// </summary>
    private readonly int _batchLimit;
    /// <summary>
    /// Makes a second Dispose call a no-op.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Opens a connection of its own to the database file at dbPath and creates the schema before
    /// the constructor returns.
    /// </summary>
    public SqliteRetryQueue(string dbPath, int batchLimit = 100)
    {
        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = dbPath
        }.ToString();

        _connection = new SqliteConnection(connectionString);
        _connection.Open();
        _batchLimit = batchLimit;
        Initialize();
    }

    /// <summary>
    /// Uses a connection supplied by the caller. Initialize runs commands on it at once, so it must
    /// already be open. Dispose later disposes it along with the queue.
    /// </summary>
    internal SqliteRetryQueue(SqliteConnection connection, int batchLimit = 100)
    {
        _connection = connection;
        _batchLimit = batchLimit;
        Initialize();
    }

    /// <summary>
    /// Creates the table and an index on next_retry_at, which serves the filter and sort in
    /// PeekDueAsync. It runs without _dbLock because only the constructors call it.
    /// </summary>
    private void Initialize()
    {
        using var cmd = _connection.CreateCommand();
        cmd.CommandText = """
            CREATE TABLE IF NOT EXISTS pending_batches (
                id            INTEGER PRIMARY KEY AUTOINCREMENT,
                payload       TEXT    NOT NULL,
                retry_count   INTEGER NOT NULL DEFAULT 0,
                next_retry_at TEXT    NOT NULL,
                created_at    TEXT    NOT NULL DEFAULT (strftime('%Y-%m-%dT%H:%M:%fZ', 'now'))
            );
            CREATE INDEX IF NOT EXISTS idx_next_retry_at
                ON pending_batches (next_retry_at);
            """;
        cmd.ExecuteNonQuery();

        // Migration: add created_at to existing databases that lack it. ADD COLUMN takes only a
        // constant default, so the rows already queued get the time of the migration.
        try
        {
            using var alterCmd = _connection.CreateCommand();
            // If the column already exists, ALTER throws before the UPDATE runs, so created_at
            // values that are already stored are left unchanged.
            alterCmd.CommandText = "ALTER TABLE pending_batches ADD COLUMN created_at TEXT NOT NULL DEFAULT ''; UPDATE pending_batches SET created_at = strftime('%Y-%m-%dT%H:%M:%fZ', 'now')";
            alterCmd.ExecuteNonQuery();
        }
        catch (SqliteException)
        {
            // Column already exists — safe to ignore
        }
    }

    public async Task EnqueueAsync(string payload, CancellationToken cancellationToken = default)
    {
        await _dbLock.WaitAsync(cancellationToken);
        try
        {
            await using var cmd = _connection.CreateCommand();
            cmd.CommandText = """
                INSERT INTO pending_batches (payload, retry_count, next_retry_at, created_at)
                VALUES ($payload, 0, $nextRetryAt, $createdAt)
                """;
            // The same UTC "O" string is used for both columns, so the new row is due at the next
            // PeekDueAsync. All these strings share one width and one offset, so SQL text
            // comparison follows time order.
            var now = DateTimeOffset.UtcNow.ToString("O");
            cmd.Parameters.AddWithValue("$payload", payload);
            cmd.Parameters.AddWithValue("$nextRetryAt", now);
            cmd.Parameters.AddWithValue("$createdAt", now);
            await cmd.ExecuteNonQueryAsync(cancellationToken);
        }
        finally
        {
            _dbLock.Release();
        }
    }

    public async Task<IReadOnlyList<PendingBatch>> PeekDueAsync(CancellationToken cancellationToken = default)
    {
        await _dbLock.WaitAsync(cancellationToken);
        try
        {
            await using var cmd = _connection.CreateCommand();
            cmd.CommandText = """
                SELECT id, payload, retry_count, next_retry_at, created_at
                FROM pending_batches
                WHERE next_retry_at <= $now
                ORDER BY next_retry_at
                LIMIT $limit
                """;
            cmd.Parameters.AddWithValue("$now", DateTimeOffset.UtcNow.ToString("O"));
            // Caps the result at _batchLimit rows, 100 by default.
            cmd.Parameters.AddWithValue("$limit", _batchLimit);

            var result = new List<PendingBatch>();
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(new PendingBatch
                {
                    Id = reader.GetInt64(0),
                    Payload = reader.GetString(1),
                    RetryCount = reader.GetInt32(2),
                    NextRetryAt = DateTimeOffset.Parse(reader.GetString(3)),
                    CreatedAt = DateTimeOffset.Parse(reader.GetString(4))
                });
            }
            // Rows are only read and stay in the table. Each one must be acked or failed, or the
            // next peek returns it again.
            return result;
        }
        finally
        {
            _dbLock.Release();
        }
    }

    public async Task AckAsync(long id, CancellationToken cancellationToken = default)
    {
        await _dbLock.WaitAsync(cancellationToken);
        try
        {
            await DeleteCoreAsync(id, cancellationToken);
        }
        finally
        {
            _dbLock.Release();
        }
    }

    /// <summary>
    /// Reads the row, then either deletes it or reschedules it, all under one hold of the lock so
    /// that no other call runs between the read and the write.
    /// </summary>
    public async Task FailAsync(long id, TimeSpan maxRetention, CancellationToken cancellationToken = default)
    {
        await _dbLock.WaitAsync(cancellationToken);
        try
        {
            int retryCount;
            DateTimeOffset createdAt;

            // Read current retry_count and created_at
            await using (var selectCmd = _connection.CreateCommand())
            {
                selectCmd.CommandText = "SELECT retry_count, created_at FROM pending_batches WHERE id = $id";
                selectCmd.Parameters.AddWithValue("$id", id);

                await using (var reader = await selectCmd.ExecuteReaderAsync(cancellationToken))
                {
                    // A row that is missing, for example one already acked, makes this a no-op.
                    // The return still passes through finally, so the lock is released.
                    if (!await reader.ReadAsync(cancellationToken))
                        return;
                    retryCount = reader.GetInt32(0);
                    createdAt = DateTimeOffset.Parse(reader.GetString(1));
                }
            }

            // Age is measured from created_at, not from the last attempt. With maxRetention of 1
            // hour, a row created 2 hours ago is deleted instead of retried.
            if (DateTimeOffset.UtcNow - createdAt > maxRetention)
            {
                await DeleteCoreAsync(id, cancellationToken);
            }
            else
            {
                // The backoff uses the count before it is incremented: the first failure
                // (retry_count 0) waits 1 s, then 2 s and 4 s, and from retry_count 6 onward it
                // waits 64 s.
                var backoff = CalculateBackoff(retryCount);
                var nextRetryAt = DateTimeOffset.UtcNow.Add(backoff);

                await using var updateCmd = _connection.CreateCommand();
                updateCmd.CommandText = """
                    UPDATE pending_batches
                    SET retry_count = $retryCount, next_retry_at = $nextRetryAt
                    WHERE id = $id
                    """;
                updateCmd.Parameters.AddWithValue("$retryCount", retryCount + 1);
                updateCmd.Parameters.AddWithValue("$nextRetryAt", nextRetryAt.ToString("O"));
                updateCmd.Parameters.AddWithValue("$id", id);
                await updateCmd.ExecuteNonQueryAsync(cancellationToken);
            }
        }
        finally
        {
            _dbLock.Release();
        }
    }

    /// <summary>
    /// Takes no lock of its own, so callers must already hold _dbLock.
    /// </summary>
    private async Task DeleteCoreAsync(long id, CancellationToken cancellationToken)
    {
        await using var cmd = _connection.CreateCommand();
        cmd.CommandText = "DELETE FROM pending_batches WHERE id = $id";
        cmd.Parameters.AddWithValue("$id", id);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    public void Dispose()
    {
        // The connection is disposed before the semaphore, and the flag is set only after both.
        if (_disposed) return;
        _connection.Dispose();
        _dbLock.Dispose();
        _disposed = true;
    }

    /// <summary>Exponential backoff: 2^retryCount seconds, capped at 64 seconds.</summary>
    public static TimeSpan CalculateBackoff(int retryCount)
        => TimeSpan.FromSeconds(Math.Min(Math.Pow(2, retryCount), s_maxBackoff.TotalSeconds));
}
