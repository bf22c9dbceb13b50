/*
 * Discards every entry and always reports success without sending anything.
 */
using System.Threading.Tasks;

namespace NReporter.NET.Logging;

public class NullLogger : ILogger
{
    public Task<bool> LogAsync(LogEntry entry)
        => Task.FromResult(true);
}
