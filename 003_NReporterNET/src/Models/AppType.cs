namespace NReporter.NET.Models
{
    /// <summary>
    /// 애플리케이션 타입 (ApplicationName으로 자동 감지)
    /// </summary>
    public enum AppType
    {
        /// <summary>
        /// Default value when ApplicationName matches no known app.
        /// </summary>
        Unknown,
        DalsaNix_NCS,
        DalsaNix_NW,
        DalsaNix_LW,
        DalsaNix_KOR,
        MYBOX
    }
}
