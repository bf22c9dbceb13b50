namespace StorageService.UICore.Models;

/// <summary>
/// ログイン情報クラス
/// </summary>
public class LoginData
{
    /// <summary>
    /// クライアント鍵
    /// </summary>
    public string ClientKey { get; set; } = string.Empty;

    /// <summary>
    /// IPアドレス
    /// </summary>
    public string IP { get; set; } = string.Empty;

    /// <summary>
    /// 接続日時
    /// </summary>
    public string DateTime { get; set; } = string.Empty;
}
