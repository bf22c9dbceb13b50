namespace StorageService.UICore.Models;

/// <summary>
/// 設定タブ
/// </summary>
internal class SettingTabModel
{
    /// <summary>
    /// タブID
    /// </summary>
    public string TabID { get; set; } = string.Empty;

    /// <summary>
    /// 表示状態
    /// </summary>
    public bool IsShow { get; set; } = true;
}
