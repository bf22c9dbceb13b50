namespace StorageService.UICore.Models;

/// <summary>
/// パイプ通信のプロトコル
/// </summary>
public class PipeMessageModel
{
    /// <summary>
    /// アクション
    /// </summary>
    public string Action { get; set; } = string.Empty;

    /// <summary>
    /// 詳細
    /// </summary>
    public object Detail { get; set; } = null!;
}
