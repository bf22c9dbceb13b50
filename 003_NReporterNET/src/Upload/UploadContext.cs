namespace NReporter.NET.Upload;

/// <summary>
/// Context for upload operations
/// </summary>
public class UploadContext
{
    public required string AppName { get; set; }
    public required string AppVersion { get; set; }
    /// <summary>
    /// Selects the file-name pattern used in the upload URL.
    /// </summary>
    public required ReportType ReportType { get; set; }
    /// <summary>
    /// Blank or whitespace falls back to the uploader's default, and a trailing slash is trimmed.
    /// </summary>
    public string? BaseUrl { get; set; }  // Base URL for wnelo upload

    // Report-specific metadata (for URL building)
    public string? FileName { get; set; }  // Dump: file name (e.g., "works.exe")
    public string? Offset { get; set; }    // Dump: crash offset (e.g., "0x12345678")
    public string? DumpType { get; set; }  // Dump: "dmp" or "jpg"
    /// <summary>
    /// Becomes part of the user-log file name.
    /// </summary>
    public string? UserId { get; set; }    // UserLog: email
}
