namespace StorageService.UICore.Models;

/// <summary>
/// アカウント情報
/// </summary>
public class AccountDataModel
{
    /// <summary>
    /// メールアドレス
    /// </summary>
    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// プロフィール画像
    /// </summary>
    public string Picture { get; set; } = string.Empty;

    /// <summary>
    /// プロフィールパス
    /// </summary>
    public string Profile { get; set; } = string.Empty;

    /// <summary>
    /// クッキー
    /// </summary>
    public string Cookie { get; set; } = string.Empty;

    /// <summary>
    /// ドライブレター
    /// </summary>
    public string DriveLetter { get; set; } = string.Empty;
}
