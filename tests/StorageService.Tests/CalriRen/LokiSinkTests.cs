/*
 * Runs the Serilog Loki sink against a local HttpListener and its SQLite queue file, with its own
 * port and database path for each test. Listen starts the fake endpoint, CreateLogger wires the
 * sink to it, NextBatch takes the next posted body, and PendingRows reads pending_batches directly
 * to watch batches being queued, retried and removed. All waits are bounded by s_timeout, so a
 * lost batch fails the test instead of hanging it.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using CalriRen.NLogger;
using CalriRen.NLogger.Loki;
using Microsoft.Data.Sqlite;
using Serilog;

namespace StorageService.Tests.CalriRen;

public sealed class LokiSinkTests : IDisposable
{
    private static readonly TimeSpan s_timeout = TimeSpan.FromSeconds(15);
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"loki_test_{Guid.NewGuid():N}.db");
    private readonly int _port = FreePort();
    private readonly BlockingCollection<string> _bodies = new();
    private HttpListener? _listener;

    private string Endpoint => $"http://127.0.0.1:{_port}/logs";

    /// <summary>
    /// Binding port 0 lets the operating system pick a free loopback port. The probe is stopped at
    /// once so HttpListener can take that port.
    /// </summary>
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // Answers each POST with the given status and keeps its body.
    private void Listen(HttpStatusCode status)
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add($"http://127.0.0.1:{_port}/");
        _listener.Start();
        _ = Task.Run(async () =>
        {
            // Requests are served one at a time: the next GetContextAsync waits until this one has
            // been answered.
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    _bodies.Add(await reader.ReadToEndAsync());
                context.Response.StatusCode = (int)status;
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// A one-second retry poll keeps queued batches from waiting long. maxRetentionHours lets a
    /// test make every queued batch already expired.
    /// </summary>
    private Serilog.Core.Logger CreateLogger(int maxRetentionHours = 24, AppLogContext? context = null) =>
        new LoggerConfiguration()
            .Enrich.With(context ?? new AppLogContext())
            .WriteTo.LokiSink("tenant-1", "label-1", Endpoint, "device-1", dbPath: _dbPath,
                maxRetentionHours: maxRetentionHours, retryPollingIntervalSeconds: 1)
            .CreateLogger();

    /// <summary>
    /// Blocks up to s_timeout for the next posted body and parses it as the JSON array of entries.
    /// It throws TimeoutException if nothing arrives.
    /// </summary>
    private JsonElement NextBatch() =>
        _bodies.TryTake(out var body, s_timeout) ? JsonDocument.Parse(body).RootElement : throw new TimeoutException();

    private List<(long RetryCount, DateTimeOffset NextRetryAt)> PendingRows()
    {
        // With pooling off, disposing the connection releases the database file, so Dispose can
        // delete it afterwards.
        using var connection = new SqliteConnection($"Data Source={_dbPath};Pooling=False");
        connection.Open();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT retry_count, next_retry_at FROM pending_batches";
        using var reader = cmd.ExecuteReader();
        var rows = new List<(long, DateTimeOffset)>();
        while (reader.Read())
            rows.Add((reader.GetInt64(0), DateTimeOffset.Parse(reader.GetString(1))));
        return rows;
    }

    /// <summary>
    /// Polls every 50 ms. After s_timeout the delay is cancelled, and the exception that follows
    /// fails the test.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        using var cts = new CancellationTokenSource(s_timeout);
        while (!condition())
            await Task.Delay(50, cts.Token);
    }

    [Fact]
    public void A_batch_is_posted_as_a_json_array_with_entry_fields_context_and_event_properties()
    {
        Listen(HttpStatusCode.OK);
        var context = new AppLogContext();
        context.Set("userId", "user-7");
        using (var logger = CreateLogger(context: context))
        {
            // The first event is sent at once; the two after it wait for the next period together.
            logger.Information("first");
            Assert.Equal(1, NextBatch().GetArrayLength());
            logger.ForContext<LokiSinkTests>().Warning(new InvalidOperationException("bad"), "Sent {Name} {Count}", "x", 3);
            logger.Information("second");

            // The warning and "second" arrive in one batch in logging order, so index 0 is the
            // warning.
            var batch = NextBatch();
            Assert.Equal(2, batch.GetArrayLength());
            var first = batch[0];
            Assert.Equal("tenant-1", first.GetProperty("tenantId").GetString());
            Assert.Equal("label-1", first.GetProperty("label").GetString());
            Assert.Equal("device-1", first.GetProperty("deviceId").GetString());
            Assert.Equal("warn", first.GetProperty("level").GetString());
            // The string property is rendered inside quotes and the number is not.
            Assert.Equal("Sent \"x\" 3", first.GetProperty("message").GetString());
            // tag is the source context set by ForContext<LokiSinkTests>.
            Assert.Equal(typeof(LokiSinkTests).FullName, first.GetProperty("tag").GetString());
            Assert.True(DateTimeOffset.TryParse(first.GetProperty("timestamp").GetString(), out _));
            // Event properties and the enricher's userId sit as top-level fields beside the fixed
            // ones.
            Assert.Equal("x", first.GetProperty("Name").GetString());
            Assert.Equal(3, first.GetProperty("Count").GetInt32());
            Assert.Equal("user-7", first.GetProperty("userId").GetString());
            Assert.Equal("bad", first.GetProperty("exceptionMessage").GetString());
            Assert.Equal("info", batch[1].GetProperty("level").GetString());
        }
        // Disposing the logger ends the sink. Every batch was accepted, so nothing is left queued.
        Assert.Empty(PendingRows());
    }

    [Fact]
    public async Task A_batch_that_cannot_be_sent_is_queued_retried_with_backoff_and_sent_once_the_endpoint_answers()
    {
        using var logger = CreateLogger();
        logger.Information("queued {Id}", 1);

        // Nothing listens yet: the batch is queued and its first retry fails, which pushes the next
        // try into the future.
        await WaitUntil(() => PendingRows() is [{ RetryCount: >= 1 }]);
        Assert.True(PendingRows()[0].NextRetryAt > DateTimeOffset.UtcNow);

        // The retry after the backoff posts to this listener. Its success then deletes the row.
        Listen(HttpStatusCode.OK);
        var batch = NextBatch();
        Assert.Equal("queued 1", batch[0].GetProperty("message").GetString());
        await WaitUntil(() => PendingRows().Count == 0);
    }

    [Fact]
    public async Task A_refused_batch_older_than_the_retention_is_dropped_on_its_next_failure()
    {
        // Every post gets 500. With a retention of 0 hours, any queued batch is already past it.
        Listen(HttpStatusCode.InternalServerError);
        using var logger = CreateLogger(maxRetentionHours: 0);
        logger.Information("expires");

        // The first body is the immediate send, which is refused and queued. The second is the
        // retry. After that retry fails, the batch is dropped instead of rescheduled.
        NextBatch();
        Assert.Equal("expires", NextBatch()[0].GetProperty("message").GetString());
        await WaitUntil(() => PendingRows().Count == 0);
    }

    [Fact]
    public async Task A_database_from_before_created_at_gets_the_column_and_its_queued_batch_is_sent()
    {
        // Builds the queue table without a created_at column and adds one row whose next_retry_at
        // is long past, so the row is due as soon as the sink starts.
        using (var connection = new SqliteConnection($"Data Source={_dbPath};Pooling=False"))
        {
            connection.Open();
            using var cmd = connection.CreateCommand();
            cmd.CommandText = """
                CREATE TABLE pending_batches (id INTEGER PRIMARY KEY AUTOINCREMENT, payload TEXT NOT NULL,
                    retry_count INTEGER NOT NULL DEFAULT 0, next_retry_at TEXT NOT NULL);
                INSERT INTO pending_batches (payload, next_retry_at) VALUES ('[{"tenantId":"t","label":"l","message":"old"}]', '2000-01-01T00:00:00.0000000+00:00');
                """;
            cmd.ExecuteNonQuery();
        }
        Listen(HttpStatusCode.OK);
        // Creating the sink opens this database, adds the missing column and sends the queued row,
        // without any event being logged here.
        using var logger = CreateLogger();

        Assert.Equal("old", NextBatch()[0].GetProperty("message").GetString());
        await WaitUntil(() => PendingRows().Count == 0);
    }

    /// <summary>
    /// Closing the listener ends Listen's loop. Deleting the file leaves no queue behind for other
    /// tests.
    /// </summary>
    public void Dispose()
    {
        _listener?.Close();
        File.Delete(_dbPath);
    }
}
