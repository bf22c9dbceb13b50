using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace StorageService.UICore.Models;

/// <summary>
/// 接続設定
/// </summary>
public partial class ConnectSettingModel : ObservableObject
{
    /// <summary>
    /// (Windowsから取得する)システムプロキシを使用する
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public bool useSystemProxy;

    /// <summary>
    /// 手動でプロキシを設定する
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public bool useManualProxy;

    /// <summary>
    /// プロキシサーバを使用しない
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public bool notUseProxy;

    /// <summary>
    /// プロキシ種別
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public string proxyType;

    /// <summary>
    /// サーバIP
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public string serverIp;

    /// <summary>
    /// ポート番号
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public string serverPort;

    /// <summary>
    /// ユーザID
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public string userId;

    /// <summary>
    /// パスワード
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public string password;

    /// <summary>
    /// システムプロキシ認証ユーザID
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public string systemProxyUserId;

    /// <summary>
    /// システムプロキシ認証パスワード
    /// </summary>
    [JsonInclude]
    [ObservableProperty]
    public string systemProxyPassword;
}
