/*
 * Runs a CalriRen named-pipe server on a new pipe name for each test, with a recording handler and
 * logger, and connects NPipeClient instances to it. The tests cover notifies, queries, the raw
 * frame layout, a failure that drops one client, and what clients see after Stop and after a
 * restart on the same name. StartServer hands back the Task of server.Start, so each test can call
 * Stop and then await that Task's end.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;
using CalriRen;
using CalriRen.NLogger;
using CalriRen.NPipe;

namespace StorageService.Tests.CalriRen;

public class NPipeTests
{
    private static readonly TimeSpan s_timeout = TimeSpan.FromSeconds(10);

    // Replies "re:<message>" to messages starting with "q", throws on "boom", and answers nothing else.
    private sealed class Handler : INPipeMessageHandler
    {
        /// <summary>
        /// Holds each message the server passes in, in order of arrival. Next waits up to s_timeout
        /// for one.
        /// </summary>
        public readonly BlockingCollection<string> Received = new();

        public byte[] ProcMessage(string message)
        {
            Received.Add(message);
            if (message == "boom") throw new InvalidOperationException("boom");
            // Returning null is how the handler sends no reply.
            return message.StartsWith('q') ? Encoding.UTF8.GetBytes("re:" + message) : null!;
        }

        public string Next() => Received.TryTake(out var m, s_timeout) ? m : throw new TimeoutException();
    }

    /// <summary>
    /// Keeps every line whatever its level, so tests can search for what the server logged.
    /// </summary>
    private sealed class Log : ILoggerService
    {
        public readonly ConcurrentQueue<string> Lines = new();
        public void Critical(string message, bool nelo = false) => Lines.Enqueue(message);
        public void Error(string message, bool nelo = false) => Lines.Enqueue(message);
        public void Warning(string message, bool nelo = false) => Lines.Enqueue(message);
        public void Information(string message, bool nelo = false) => Lines.Enqueue(message);
        public void Debug(string message, bool nelo = false) => Lines.Enqueue(message);
        public void Trace(string message, bool nelo = false) => Lines.Enqueue(message);
        public bool NLOGEvent(string screenName, string actCategory, string actName) => true;
        public void Dispose() { }
    }

    private static (NPipeServer server, Task run, Handler handler, Log log, string name) StartServer(string? name = null)
    {
        // A Guid-based name keeps tests that run at the same time from sharing a pipe. A name is
        // passed in only to restart on the same pipe.
        name ??= "npipe_test_" + Guid.NewGuid().ToString("N");
        var server = new NPipeServer();
        var handler = new Handler();
        var log = new Log();
        server.SetLogger(log);
        server.RegisterMessageHandler(handler);
        // Start runs until Stop, so it runs on the thread pool and its Task is returned.
        return (server, Task.Run(() => server.Start(name)), handler, log, name);
    }

    private static async Task<NPipeClient> Connect(string pipeName, string myName)
    {
        var client = new NPipeClient(pipeName, myName);
        // Bounds the connect, so a server that never listens fails the test instead of hanging it.
        await client.ConnectAsync().WaitAsync(s_timeout);
        return client;
    }

    [Fact]
    public async Task Notify_from_several_clients_reaches_the_handler_and_hello_names_are_logged()
    {
        var (server, run, handler, log, name) = StartServer();
        var a = await Connect(name, "client_a");
        var b = await Connect(name, "client_b");

        await a.NotifyAsync(Encoding.UTF8.GetBytes("from a")).WaitAsync(s_timeout);
        Assert.Equal("from a", handler.Next());
        await b.NotifyAsync(Encoding.UTF8.GetBytes("from b")).WaitAsync(s_timeout);
        Assert.Equal("from b", handler.Next());

        // Each client gives its name on connecting, and the server logs it.
        Assert.Contains(log.Lines, l => l.Contains("client_a"));
        Assert.Contains(log.Lines, l => l.Contains("client_b"));
        server.Stop();
        await run.WaitAsync(s_timeout);
    }

    [Fact]
    public async Task Query_gets_the_handler_reply_and_a_null_reply_sends_nothing()
    {
        var (server, run, handler, _, name) = StartServer();
        var client = await Connect(name, "client");

        // The notify gets no reply frame, so the query's read gets the query's own reply.
        await client.NotifyAsync(Encoding.UTF8.GetBytes("no reply")).WaitAsync(s_timeout);
        var reply = await client.QueryAndGetResultAsync(Encoding.UTF8.GetBytes("q1")).WaitAsync(s_timeout);

        Assert.Equal("re:q1", Encoding.UTF8.GetString(reply!));
        Assert.Equal(["no reply", "q1"], [handler.Next(), handler.Next()]);

        // A frame written by hand: 21-byte header, then the body; the reply echoes the request's Id.
        using var raw = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
        await raw.ConnectAsync((int)s_timeout.TotalMilliseconds);
        // The frame is 23 bytes: the 21-byte header, then "q2".
        var frame = new byte[21 + 2];
        ByteSerializer.Serialize(new NCommHeader { Id = 77, MessageType = MessageType.Normal, BodySize = 2 }, frame);
        "q2"u8.CopyTo(frame.AsSpan(21));
        await raw.WriteAsync(frame);
        var head = new byte[21];
        await raw.ReadExactlyAsync(head).AsTask().WaitAsync(s_timeout);
        var header = ByteSerializer.Deserialize<NCommHeader>(head);
        // BodySize 5 is the length of "re:q2". The matching Id 77 ties the reply to this request.
        Assert.Equal((77u, MessageType.Normal, 5u), (header.Id, header.MessageType, header.BodySize));
        server.Stop();
        await run.WaitAsync(s_timeout);
    }

    [Fact]
    public async Task A_throwing_handler_drops_only_that_client_and_a_stopped_server_serves_no_one()
    {
        var (server, run, _, _, name) = StartServer();
        var bad = await Connect(name, "bad");
        var good = await Connect(name, "good");

        // The handler throws on "boom" and the server drops that connection, so this query gets
        // null while the other connection keeps working.
        Assert.Null(await bad.QueryAndGetResultAsync(Encoding.UTF8.GetBytes("boom")).WaitAsync(s_timeout));
        var reply = await good.QueryAndGetResultAsync(Encoding.UTF8.GetBytes("q1")).WaitAsync(s_timeout);
        Assert.Equal("re:q1", Encoding.UTF8.GetString(reply!));

        server.Stop();
        await run.WaitAsync(s_timeout);
        // After Stop the server's connections are gone, so the query returns null.
        Assert.Null(await good.QueryAndGetResultAsync(Encoding.UTF8.GetBytes("q2")).WaitAsync(s_timeout));

        // Once the dropped connections are closed, a client started after the stop finds no
        // listener: it stays unconnected, so its query returns null, until a server starts on that
        // name again.
        await Task.Delay(200);
        var late = new NPipeClient(name, "late");
        var connect = late.ConnectAsync();
        // The query returns null while the connect is still pending.
        Assert.Null(await late.QueryAndGetResultAsync(Encoding.UTF8.GetBytes("q3")).WaitAsync(s_timeout));
        await Task.Delay(200);
        Assert.False(connect.IsCompleted);
        // A new server on the same name lets the pending connect finish, and queries are answered
        // again.
        var (again, runAgain, _, _, _) = StartServer(name);
        await connect.WaitAsync(s_timeout);
        reply = await late.QueryAndGetResultAsync(Encoding.UTF8.GetBytes("q4")).WaitAsync(s_timeout);
        Assert.Equal("re:q4", Encoding.UTF8.GetString(reply!));
        again.Stop();
        await runAgain.WaitAsync(s_timeout);
    }
}
