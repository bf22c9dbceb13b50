namespace CalriRen.NLogger;

/// <summary>
/// Ordered from most to least severe, so Critical has the lowest numeric value.
/// </summary>
public enum LogLevel
{
    Critical,
    Error,
    Warning,
    Information,
    Debug,
    Trace
};

/// <summary>
/// Each level method takes a nelo flag that selects an extra logging path, with false as the
/// default.
/// </summary>
public interface ILoggerService : IDisposable
{
    /// <summary>
    /// Critical
    /// </summary>
    public void Critical(string message, bool nelo = false);

    /// <summary>
    /// Error
    /// </summary>
    public void Error(string message, bool nelo = false);

    /// <summary>
    /// Warning
    /// </summary>
    public void Warning(string message, bool nelo = false);

    /// <summary>
    /// Information
    /// </summary>
    public void Information(string message, bool nelo = false);

    /// <summary>
    /// Debug
    /// </summary>
    public void Debug(string message, bool nelo = false);

    /// <summary>
    /// Trace
    /// </summary>
    public void Trace(string message, bool nelo = false);

    /// <summary>
    /// Records a user action as a screen, category and name triple; the bool reports the outcome.
    /// </summary>
    public bool NLOGEvent(string screenName, string actCategory, string actName);
}
