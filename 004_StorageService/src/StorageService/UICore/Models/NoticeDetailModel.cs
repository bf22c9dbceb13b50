using CommunityToolkit.Mvvm.ComponentModel;

namespace StorageService.UICore.Models;

/// <summary>
/// 告知情報詳細
/// </summary>
public partial class NoticeDetailModel : ObservableObject
{
    /// <summary>
    /// 種別
    /// </summary>
    [ObservableProperty]
    private int type = 0;

    /// <summary>
    /// お知らせID
    /// </summary>
    [ObservableProperty]
    private string uuid = string.Empty;

    /// <summary>
    /// URL
    /// </summary>
    [ObservableProperty]
    private string url = string.Empty;

}
