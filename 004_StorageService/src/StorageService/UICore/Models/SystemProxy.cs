using System.Text.Json.Serialization;

namespace StorageService.UICore.Models;

/// <summary>
/// システムプロキシ情報
/// </summary>
public class SystemProxyModel
{
    /// <summary>
    /// システムプロキシ認証ユーザID
    /// </summary>
    [JsonInclude]
    public string SystemProxyUserId { get; set; } = string.Empty;

    /// <summary>
    /// システムプロキシ認証パスワード
    /// </summary>
    [JsonInclude]
    public string SystemProxyPassword { get; set; } = string.Empty;

    /// <summary>
    /// プロキシ情報が空じゃないか
    /// </summary>
    [JsonInclude]
    public bool IsProxyBlank { get; set; } = true;
}

/// <summary>
/// プロキシ接続チェック結果
/// </summary>
public class ConnectProxyResultModel
{
    /// <summary>
    /// ステータス　ok=プロキシの認証確立　error=プロキシの認証失敗　AuthError=Windowsからの認証エラー
    /// </summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// 接続情報欄に入力された認証情報を使うか。
    /// </summary>
    public bool UseInputAuthInfo { get; set; }
}
