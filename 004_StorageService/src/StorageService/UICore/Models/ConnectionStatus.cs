/*
 * String codes for a connection's outcome: success, authentication failure or connection failure.
 */
namespace StorageService.UICore.Models;

public static class ConnectionStatus
{
    public const string SUCCESS = "success";
    public const string AUTHEN_FAIL = "auth_failed";
    public const string CONNECT_FAIL = "connect_failed";
}
