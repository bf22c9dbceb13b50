using CommunityToolkit.Mvvm.ComponentModel;

namespace StorageService.UICore.Models;

/// <summary>
/// ドメインアクセス制限
/// </summary>
public partial class DomainAclModel : ObservableObject
{
    /// <summary>
    /// エラー発生時の詳細情報
    /// </summary>
    [ObservableProperty]
    public string description = string.Empty;
}
