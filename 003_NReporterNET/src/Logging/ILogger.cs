namespace NReporter.NET.Logging;

/// <summary>
/// Logger interface for NReporter logging operations
/// </summary>
public interface ILogger
{
    /// <summary>
    /// Sends a log message asynchronously
    /// </summary>
    Task<bool> LogAsync(LogEntry entry);

    /// <summary>
    /// Sends a debug-level log message
    /// </summary>
    Task<bool> DebugAsync(string tag, string message)
    {
        // Default body; LokiLogger provides its own methods with the same result, and NullLogger
        // relies on these.
        return LogAsync(new LogEntry
        {
            Tag = tag,
            Level = LogLevel.Debug,
            Message = message
        });
    }

    /// <summary>
    /// Sends an info-level log message
    /// </summary>
    Task<bool> InfoAsync(string tag, string message)
    {
        return LogAsync(new LogEntry
        {
            Tag = tag,
            Level = LogLevel.Info,
            Message = message
        });
    }

    /// <summary>
    /// Sends a warning-level log message
    /// </summary>
    Task<bool> WarningAsync(string tag, string message)
    {
        return LogAsync(new LogEntry
        {
            Tag = tag,
            Level = LogLevel.Warning,
            Message = message
        });
    }

    /// <summary>
    /// Sends an error-level log message
    /// </summary>
    Task<bool> ErrorAsync(string tag, string message)
    {
        return LogAsync(new LogEntry
        {
            Tag = tag,
            Level = LogLevel.Error,
            Message = message
        });
    }
}
