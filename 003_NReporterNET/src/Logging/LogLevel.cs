namespace NReporter.NET.Logging
{
    /// <summary>
    /// 로그 레벨
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Ordered by severity; NeloLogger maps Warning to "WARN".
        /// </summary>
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
