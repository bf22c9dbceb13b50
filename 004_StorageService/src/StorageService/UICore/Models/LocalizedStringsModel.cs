using System.Text.Json.Serialization;

namespace StorageService.UICore.Models;

/// <summary>
/// Localize string dictionary
/// </summary>
public class LocalizedStringsModel
{
    /// <summary>
    /// 文言キー
    /// </summary>
    public string StringKey { get; set; } = string.Empty;

    /// <summary>
    /// 文言
    /// </summary>
    public string StringValue { get; set; } = string.Empty;
}
