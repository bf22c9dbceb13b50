namespace NReporter.NET.Models;

/// <summary>
/// Input payload for NReporter (sent as JSON Base64 in --payload argument)
/// </summary>
public class ReportPayload
{
    /// <summary>Command: dump, userlog, or qareport</summary>
    public string Command { get; set; } = string.Empty;

    /// <summary>App name: dalsanix_ncs, dalsanix_nw, dalsanix_lw, dalsanix_kor, mybox</summary>
    public string App { get; set; } = string.Empty;

    /// <summary>Device identifier (optional, defaults to machine name)</summary>
    public string? DeviceId { get; set; }

    /// <summary>User identifier (optional, defaults to username)</summary>
    public string? UserId { get; set; }

    /// <summary>WNelo base URL for file upload (optional, uses app default if not provided)</summary>
    public string? WNeloBaseUrl { get; set; }

    /// <summary>LokiLogger endpoint URL (optional, uses internal default if not provided)</summary>
    public string? LokiBaseUrl { get; set; }

    /// <summary>Crash dump file name (Dump command, e.g., "works.exe")</summary>
    public string? FileName { get; set; }

    /// <summary>Crash offset address (Dump command, e.g., "0x12345678")</summary>
    public string? Offset { get; set; }

    /// <summary>Dump file extension: "dmp" or "jpg" (Dump command)</summary>
    public string? DumpType { get; set; }
}
