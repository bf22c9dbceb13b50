using CommunityToolkit.Mvvm.ComponentModel;

namespace StorageService.UICore.Models;

/// <summary>
/// 条件付きアクセス
/// </summary>
public partial class ConditionalAccessPolicyModel : ObservableObject
{

    /// <summary>
    /// ポリシー表示説明
    /// </summary>
    [ObservableProperty]

    public string description = string.Empty;

    /// <summary>
    /// サービスアクセス可否
    /// </summary>
    [ObservableProperty]

    public bool canAccessService = true;
}
