using CommunityToolkit.Mvvm.ComponentModel;

namespace StorageService.UICore.Models;

/// <summary>
/// 告知情報アラート
/// </summary>
public partial class NoticeAlertModel : ObservableObject
{
    
    /// <summary>
    /// 告知情報アラート種別
    /// </summary>
    [ObservableProperty]
    private int type = 0;

    /// <summary>
    /// 告知情報アラートID
    /// </summary>
    [ObservableProperty]
    private string uuid = string.Empty;

    /// <summary>
    /// URL
    /// </summary>
    [ObservableProperty]
    private string url = string.Empty;
}
