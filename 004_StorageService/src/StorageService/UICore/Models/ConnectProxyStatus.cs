namespace StorageService.UICore.Models;

/// <summary>
/// Proxy connection results; callers compare the member name with the service's reply text.
/// </summary>
public enum ConnectProxyStatus
{
    success,
    auth_failed,
    connect_failed
}
