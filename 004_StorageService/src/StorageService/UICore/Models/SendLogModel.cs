using CommunityToolkit.Mvvm.ComponentModel;

namespace StorageService.UICore.Models;

/// <summary>
/// 不具合報告情報
/// </summary>
public partial class SendlogModel : ObservableObject
{
    /// <summary>
    /// The trace choice is fixed when the report dialog is built. Explorer activity and send
    /// success start false until the user or send step sets them.
    /// </summary>
    public SendlogModel(bool isTrace) { this.isTrace = isTrace; }

    /// <summary>
    /// トレースログ送信の有無
    /// </summary>
    [ObservableProperty]
    public bool isTrace;

    /// <summary>
    /// エクスプローラーアクティブ情報送信の有無
    /// </summary>
    [ObservableProperty]
    public bool isExplorerActive;

    /// <summary>
    /// 報告送信成功の有無
    /// </summary>
    [ObservableProperty]
    public bool sendSuccess;
}
