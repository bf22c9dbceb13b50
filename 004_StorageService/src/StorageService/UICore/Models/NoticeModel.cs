using CommunityToolkit.Mvvm.ComponentModel;

namespace StorageService.UICore.Models;

/// <summary>
/// 告知情報
/// </summary>
public partial class NoticeModel : ObservableObject
{
    /// <summary>
    /// 内容
    /// </summary>
    [ObservableProperty]
    private string data = string.Empty;

    /// <summary>
    /// 日時
    /// </summary>
    [ObservableProperty]
    private string datetime = string.Empty;

    /// <summary>
    /// 既読
    /// </summary>
    [ObservableProperty]
    private bool isRead = false;

    /// <summary>
    /// 告知情報ID
    /// </summary>
    [ObservableProperty]
    private string uuid = string.Empty;

}
