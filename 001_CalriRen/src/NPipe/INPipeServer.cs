/*
 * Named-pipe server that is started by name, with a pluggable logger and message handler.
 */
using CalriRen.NLogger;

namespace CalriRen.NPipe;

public interface INPipeServer
{
    Task Start(string pipeName);

    void Stop();

    void SetLogger(ILoggerService loggerService);

    void RegisterMessageHandler(INPipeMessageHandler handler);
}
