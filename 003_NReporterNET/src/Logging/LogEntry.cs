namespace NReporter.NET.Logging;

/// <summary>
/// Represents a log entry with message, level, and metadata
/// </summary>
public class LogEntry
{
    /// <summary>
    /// Log message text
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Log level (Debug, Info, Warning, Error)
    /// </summary>
    public LogLevel Level { get; set; } = LogLevel.Info;

    /// <summary>
    /// Custom identifier for log grouping/filtering
    /// </summary>
    public string? Tag { get; set; }

    /// <summary>
    /// Device identifier for this log entry
    /// </summary>
    public string? DeviceId { get; set; }

    /// <summary>
    /// User identifier for this log entry
    /// </summary>
    public string? UserId { get; set; }

    /// <summary>
    /// Additional structured data
    /// </summary>
    public Dictionary<string, object?>? Data { get; set; }
}
