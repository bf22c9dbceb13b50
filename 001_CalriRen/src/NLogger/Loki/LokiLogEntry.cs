/*
 * Describes one log record as it is posted and as it is stored in the retry queue. TenantId, Label
 * and Message must be set, and Level falls back to "info". The Extra entries are written as
 * top-level JSON properties beside the named ones, and on reading they collect any property that
 * has no matching member.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalriRen.NLogger.Loki;

public class LokiLogEntry
{
    public required string TenantId { get; init; }

    public required string Label { get; init; }

    public string Level { get; init; } = "info";

    public required string Message { get; init; }

    public string? Timestamp { get; init; }

    public string? Tag { get; init; }

    public string? DeviceId { get; init; }

    // 미명시 프로퍼티는 extra 객체 안으로 들어감
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Extra { get; init; }
}
