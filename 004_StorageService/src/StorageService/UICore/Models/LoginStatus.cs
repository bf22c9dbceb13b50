namespace StorageService.UICore.Models;

/// <summary>
///  サインイン状況
/// </summary>
public class LoginStatus
{
    /// <summary>
    ///  サインイン状況
    /// </summary>
    public bool IsLogin { get; set; } = false;
}
