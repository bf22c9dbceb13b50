/*
 * Client side of a named-pipe message channel, in which each message is a marshalled NCommHeader
 * followed by BodySize bytes of body. ConnectAsync must run first: it opens the pipe and sends a
 * Hello message carrying the client's name as a null-terminated UTF-16 string. NotifyAsync and
 * QueryAndGetResultAsync do nothing until the stream is connected. A query writes a Normal message
 * and then reads one reply header and its body from the same stream. Failures are logged through
 * the optional logger and turned into null results, though NotifyAsync can return a faulted task.
 */
using CalriRen.NLogger;
using System.Runtime.InteropServices;
using System.IO.Pipes;
using System.Text;

namespace CalriRen.NPipe;

public class NPipeClient
{
    private readonly string _pipeName;

    private readonly string _myName;

    /// <summary>
    /// Optional; every log call is null-conditional, so the client logs nothing until SetLogger is
    /// called.
    /// </summary>
    private ILoggerService? _logger;

    /// <summary>
    /// Created by ConnectAsync and then reused for every later write and read; it stays null until
    /// then.
    /// </summary>
    private NamedPipeClientStream _pipeClient = null;

    public NPipeClient(string pipeName, string myName)
    {
        _pipeName = pipeName;
        _myName = myName;
    }

    /// <summary>
    /// Closes and disposes the stream when the client is collected, since the class offers no
    /// Dispose method.
    /// </summary>
    ~NPipeClient()
    {
        if (_pipeClient != null)
        {
            if (_pipeClient.IsConnected)
            {
                _pipeClient.Close();
            }

            _pipeClient.Dispose();
        }
    }

    public void SetLogger(ILoggerService loggerService)
    {
        _logger = loggerService;
    }

    public async Task ConnectAsync()
    {
        try
        {
            _logger?.Trace("NPipeClient connect async: " + _pipeName, nelo: false);
            // The single-argument constructor targets a pipe on the local machine.
            _pipeClient = new NamedPipeClientStream(_pipeName);
            // Waits with no timeout until a server instance of the pipe accepts the connection.
            await _pipeClient.ConnectAsync();
            _logger?.Trace("NPipeClient connect success: " + _pipeName, nelo: false);
            // The explicit null character lets the receiver find the end of the name within the
            // UTF-16 body.
            string message = _myName + "\0";
            byte[] nameBuffer = Encoding.Unicode.GetBytes(message);
            NCommHeader header = default(NCommHeader);
            header.Id = 1234u;
            header.Encrypted = false;
            header.TimeMillisec = (ulong)DateTime.Now.Ticks;
            header.MessageType = MessageType.Hello;
            header.BodySize = (uint)nameBuffer.Length;
            // The header and body share one buffer, so they are sent with a single write.
            byte[] sendBuffer = new byte[Marshal.SizeOf<NCommHeader>() + header.BodySize];
            // Serialize writes the header at offset 0, and the body is copied right after it, at
            // the header's marshalled size.
            ByteSerializer.Serialize(header, sendBuffer);
            Array.Copy(nameBuffer, 0, sendBuffer, Marshal.SizeOf<NCommHeader>(), header.BodySize);
            await _pipeClient.WriteAsync(sendBuffer, 0, sendBuffer.Length);
            _logger?.Trace("NPipeClient send my name success: " + _pipeName + " / " + _myName, nelo: false);
        }
        catch (Exception ex)
        {
            _logger?.Error("NPipeClient exception: " + ex.ToString(), nelo: false);
        }
    }

    public Task NotifyAsync(byte[] message)
    {
        _logger?.Trace($"NPipeClient notify start ({message.Length} bytes)", nelo: false);
        // Without a connection, the message is dropped and a completed task is returned, so
        // awaiting callers see no error.
        if (_pipeClient == null || !_pipeClient.IsConnected)
        {
            _logger?.Error("NPipeClient notify fail: not connected", nelo: false);
            return Task.CompletedTask;
        }

        NCommHeader header = default(NCommHeader);
        header.Id = 0u;
        header.Encrypted = false;
        header.TimeMillisec = (ulong)DateTime.Now.Ticks;
        header.MessageType = MessageType.Normal;
        header.BodySize = (uint)message.Length;
        byte[] sendBuffer = new byte[Marshal.SizeOf<NCommHeader>() + header.BodySize];
        ByteSerializer.Serialize(header, sendBuffer);
        Array.Copy(message, 0, sendBuffer, Marshal.SizeOf<NCommHeader>(), header.BodySize);
        try
        {
            // The write task is returned unawaited; only exceptions thrown before it starts are
            // caught here, and later failures reach whoever awaits it.
            return _pipeClient.WriteAsync(sendBuffer, 0, sendBuffer.Length);
        }
        catch (Exception ex)
        {
            _logger?.Error("NPipeClient notify fail: " + ex.ToString(), nelo: false);
            return Task.FromException(ex);
        }
    }

    public async Task<byte[]?> QueryAndGetResultAsync(byte[] message)
    {
        _logger?.Trace($"NPipeClient query and get result async start ({message.Length} bytes)", nelo: false);
        if (_pipeClient == null || !_pipeClient.IsConnected)
        {
            _logger?.Error("NPipeClient query and get result async fail: not connected", nelo: false);
            return null;
        }

        try
        {
            // The request is fully written before the reply is read, and a failed write throws
            // into the catch blocks below.
            await NotifyAsync(message);
            byte[] headerBuffer = new byte[Marshal.SizeOf<NCommHeader>()];
            int headerRead = 0;
            // A pipe read can return fewer bytes than requested, so reading repeats until the
            // fixed-size header is full.
            while (headerRead < headerBuffer.Length)
            {
                int n = await _pipeClient.ReadAsync(headerBuffer, headerRead, headerBuffer.Length - headerRead);
                // A read of zero bytes means the server closed the pipe, so no reply is produced.
                if (n == 0)
                {
                    _logger?.Trace("NPipeClient query ended (server closed cleanly)", nelo: false);
                    return null;
                }
                headerRead += n;
            }
            _logger?.Trace("NPipeClient query and get result read header", nelo: false);
            NCommHeader header = ByteSerializer.Deserialize<NCommHeader>(headerBuffer);
            int bodySize = (int)header.BodySize;
            // The body is read in chunks of at most 81920 bytes: for example, a 200000-byte body
            // takes reads of 81920, 81920 and 36160 bytes. An empty body gives an empty array
            // without any read.
            byte[] chunkBuffer = new byte[Math.Min(bodySize, 81920)];
            using MemoryStream bodyStream = new MemoryStream();
            while (bodyStream.Length < bodySize)
            {
                int toRead = (int)Math.Min(chunkBuffer.Length, bodySize - bodyStream.Length);
                int n = await _pipeClient.ReadAsync(chunkBuffer, 0, toRead);
                if (n == 0)
                {
                    _logger?.Trace("NPipeClient query ended mid-body (server closed)", nelo: false);
                    return null;
                }
                bodyStream.Write(chunkBuffer, 0, n);
            }
            _logger?.Trace($"NPipeClient query and get result read message ({header.BodySize} bytes)", nelo: false);
            return bodyStream.ToArray();
        }
        catch (EndOfStreamException)
        {
            _logger?.Trace("NPipeClient query aborted (server disconnected mid-query)", nelo: false);
            return null;
        }
        catch (IOException ex) when (ex.HResult == -2147024787)
        {
            _logger?.Trace($"NPipeClient query aborted (pipe broken) hresult=0x{ex.HResult:X8}", nelo: false);
            return null;
        }
        catch (OperationCanceledException)
        {
            _logger?.Trace("NPipeClient query cancelled", nelo: false);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.Error($"NPipeClient QueryAndGetResultAsync exception: {ex}", nelo: false);
            return null;
        }
    }
}
