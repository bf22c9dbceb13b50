namespace StorageService.UICore.Models;

/// <summary>
/// Proxy setting pages; callers pass the member name, so the names must match the pages' cases.
/// </summary>
public enum ProxySettingsType
{
    NoneSetting,
    WindowSetting,
    Manually
}
