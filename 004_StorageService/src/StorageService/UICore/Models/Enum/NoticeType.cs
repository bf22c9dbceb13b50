namespace StorageService.UICore.Models.Enum;

/// <summary>
/// Notice types as the service sends them; 0 is an ordinary notice.
/// </summary>
public enum NoticeType
{
    Important = 1,
    Forced = 2
}
