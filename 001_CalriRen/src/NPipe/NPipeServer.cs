/*
 * A named-pipe server that accepts clients in an endless loop and serves each connection on its
 * own background task. Each message is a fixed-size NCommHeader followed by BodySize bytes. Normal
 * bodies are decoded as UTF-8 and passed to the registered handler, and any reply goes back under
 * a header that repeats the request Id; Hello bodies are decoded as UTF-16 and only logged. Stop
 * cancels the shared token, which ends Start and every client task. The logger and handler are
 * read from fields at message time, so replacing them affects connections that are already open.
 */
using System.IO.Pipes;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using CalriRen;
using CalriRen.NLogger;

namespace CalriRen.NPipe
{
    public class NPipeServer : INPipeServer
    {
        /// <summary>
        /// Start creates a new source each time. Cancelling it ends both the accept loop and every
        /// client loop that was given its token.
        /// </summary>
        private CancellationTokenSource _source;
        private INPipeMessageHandler _handler;
        private ILoggerService _logger;

        public NPipeServer()
        {
        }

        /// <summary>
        /// The finalizer only cancels the token and disposes nothing.
        /// </summary>
        ~NPipeServer()
        {
            Stop();
        }

        public void SetLogger(ILoggerService loggerService)
        {
            _logger = loggerService;
        }

        public async Task Start(string pipeName)
        {
            _logger?.Trace($"NPipeServer Start: {pipeName}");

            // source 초기화
            _source = new CancellationTokenSource();

            while (true)
            {
                NamedPipeServerStream? pipeServer = null;
                try
                {
                    // MaxAllowedServerInstances lets a new instance wait for the next client while
                    // earlier ones are still connected.
                    pipeServer = new NamedPipeServerStream(
                        pipeName,
                        PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous);

                    // Cancellation while waiting throws, which makes the handler below dispose the
                    // unconnected instance and leave Start.
                    await pipeServer.WaitForConnectionAsync(_source.Token);

                    // The task is not awaited, so the loop goes straight back to creating the next
                    // instance. The connected stream now belongs to HandleClientAsync, which
                    // disposes it in its finally.
                    _ = Task.Run(() => HandleClientAsync(pipeServer, _source.Token));
                }
                catch (OperationCanceledException)
                {
                    _logger?.Warning("NPipeServer operation canceled");
                    pipeServer?.Dispose();
                    break;
                }
                catch (Exception ex)
                {
                    // Any other error is logged, and the loop immediately tries to create a new
                    // instance.
                    _logger?.Error($"NPipeServer exception: {ex.ToString()}");
                    pipeServer?.Dispose();
                }
            }
        }

        public void Stop()
        {
            _logger?.Trace("NPipeServer stop");

            // Before the first Start, _source is null, so Stop only logs.
            if (_source != null && _source.Token.CanBeCanceled)
                _source.Cancel();
        }

        public void RegisterMessageHandler(INPipeMessageHandler handler)
        {
            _handler = handler;
        }

        private async Task HandleClientAsync(NamedPipeServerStream pipeServer, CancellationToken ct)
        {
            _logger?.Trace($"NPipeServer handle client async");

            try
            {
                while (pipeServer.IsConnected && !ct.IsCancellationRequested)
                {
                    #region message read

                    // 1) header 만큼 읽기
                    int headerSize = Marshal.SizeOf<NCommHeader>();
                    // The header size comes from the struct's marshalled layout, so the client
                    // must send exactly that many bytes. The loop is needed because ReadAsync can
                    // return fewer bytes than requested.
                    var headerBuffer = new byte[headerSize];
                    int headerRead = 0;
                    while (headerRead < headerSize)
                    {
                        int n = await pipeServer.ReadAsync(headerBuffer, headerRead, headerSize - headerRead, ct);
                        // Zero bytes means the client closed its end. At a message boundary this
                        // is the normal end of a conversation.
                        if (n == 0)
                        {
                            _logger?.Trace($"NPipeServer client finished conversation (clean close)");
                            return;
                        }
                        headerRead += n;
                    }
                    var header = ByteSerializer.Deserialize<NCommHeader>(headerBuffer);

                    _logger?.Trace("NPipeServer read header");

                    // **여기서부터**: 정확히 body 길이만큼 읽기
                    var dataBuffer = new byte[header.BodySize];
                    // A BodySize of 0 skips the read loop and leaves an empty body.
                    int bodyRead = 0;
                    while (bodyRead < header.BodySize)
                    {
                        int n = await pipeServer.ReadAsync(dataBuffer, bodyRead, (int)header.BodySize - bodyRead, ct);
                        if (n == 0)
                        {
                            _logger?.Trace($"NPipeServer client closed mid-body (clean)");
                            return;
                        }
                        bodyRead += n;
                    }

                    _logger?.Trace($"NPipeServer read message ({header.BodySize} bytes)");

                    #endregion

                    #region message process

                    // Messages of any other type are read in full and then ignored, which keeps
                    // the stream aligned on the next header.
                    if (header.MessageType == MessageType.Normal)
                    {
                        #region handle normal message
                        _logger?.Trace("NPipeServer get normal message");

                        // body 를 문자열로 해석
                        string receivedMessage = Encoding.UTF8.GetString(dataBuffer, 0, (int)header.BodySize);
                        // Trailing NUL padding is removed; for example, "ping\0\0" becomes "ping".
                        receivedMessage = receivedMessage.TrimEnd('\0');

                        // message 를 처리하고 결과 얻기
                        byte[]? resMessage = _handler?.ProcMessage(receivedMessage);

                        // When the handler returns null, or no handler is registered, nothing is
                        // written and the client gets no response for that message.
                        if (resMessage != null)
                        {
                            // 결과물 생성
                            var resHeader = new NCommHeader
                            {
                                Id = header.Id,
                                TimeMillisec = (ulong)DateTime.Now.Ticks,
                                Encrypted = false,
                                MessageType = MessageType.Normal,
                                BodySize = (uint)resMessage.Length,
                            };

                            // 전체 버퍼 크기 { header + body}
                            var resBuffer = new byte[Marshal.SizeOf<NCommHeader>() + (int)resHeader.BodySize];
                            // The header is written at the start of the buffer and the body right
                            // after it, so both go out in one write. For example, if the header
                            // marshals to 16 bytes, a 5-byte reply is sent as 21 bytes.
                            // TimeMillisec holds local DateTime ticks.
                            ByteSerializer.Serialize<NCommHeader>(resHeader, resBuffer);

                            Array.Copy(resMessage, 0, resBuffer, Marshal.SizeOf<NCommHeader>(), (int)resHeader.BodySize);

                            // 결과 전송
                            await pipeServer.WriteAsync(resBuffer, 0, resBuffer.Length, ct);
                            await pipeServer.FlushAsync(ct);
                        }
                        #endregion
                    }
                    else if (header.MessageType == MessageType.Hello)
                    {
                        #region handle hello message
                        _logger?.Trace("NPipeServer get hello message");


                        // This logs a byte count, not a character count; with UTF-16, a
                        // 10-character name logs 20.
                        _logger?.Trace($"NPipeServer hello received name_length={dataBuffer.Length}");

                        // body 를 문자열로 해석
                        string receivedMessage = Encoding.Unicode.GetString(dataBuffer, 0, (int)header.BodySize);
                        receivedMessage = receivedMessage.TrimEnd('\0');
                        _logger?.Trace($"NPipeServer hello from {receivedMessage}");

                        #endregion
                    }

                    #endregion
                }
            }
            catch (EndOfStreamException)
            {
                _logger?.Trace($"NPipeServer client disconnected (EOF)");
            }
            catch (IOException ex) when (ex.HResult == unchecked((int)0x8007006D))
            {
                // Only IOExceptions with this HResult are logged at trace level. Every other I/O
                // error reaches the general handler below and is logged as an error.
                _logger?.Trace($"NPipeServer client pipe broken hresult=0x{ex.HResult:X8}");
            }
            catch (OperationCanceledException)
            {
                _logger?.Trace($"NPipeServer handler cancelled");
            }
            catch (Exception ex)
            {
                _logger?.Error($"NPipeServer HandleClientAsync exception: {ex.ToString()}");
            }
            finally
            {
                // Runs on every exit path, including clean closes and cancellation, so each
                // connection's pipe instance is released.
                pipeServer.Disconnect();
                pipeServer.Dispose();
            }
        }
    }
}
