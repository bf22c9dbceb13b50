namespace NReporter.NET.Upload
{
    /// <summary>
    /// 업로드에 필요한 정보
    /// </summary>
    public class UploadContext
    {
        // 앱 정보
        public string AppName { get; set; } = "";
        /// <summary>
        /// Each handler sets this from AppConfig.AppVersion.
        /// </summary>
        public string AppVersion { get; set; } = "";

        // Report 타입
        public ReportType ReportType { get; set; }

        // Report Endpoint
        public string? BaseUrl { get; set; }

        // Dump 관련
        public string? FileName { get; set; }
        /// <summary>
        /// DumpType and Offset are used only for Dump uploads and joined with the file name as
        /// "name@offset@type".
        /// </summary>
        public string? DumpType { get; set; }
        public string? Offset { get; set; }

        // UserLog 관련
        public string? UserId { get; set; }
    }
}
