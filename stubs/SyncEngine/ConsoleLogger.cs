// Part of the stand-in sync engine: writes its log lines, and those of the pipes, to the console.
using CalriRen.NLogger;

namespace SyncEngine;

public class ConsoleLogger : ILoggerService
{
    public void Critical(string message, bool nelo = false) => Write("CRT", message);

    public void Error(string message, bool nelo = false) => Write("ERR", message);

    public void Warning(string message, bool nelo = false) => Write("WRN", message);

    public void Information(string message, bool nelo = false) => Write("INF", message);

    public void Debug(string message, bool nelo = false) => Write("DBG", message);

    public void Trace(string message, bool nelo = false) => Write("TRC", message);

    public bool NLOGEvent(string screenName, string actCategory, string actName)
    {
        Write("EVT", $"{screenName} {actCategory} {actName}");
        return true;
    }

    public void Dispose()
    {
    }

    private static void Write(string level, string message) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
}
