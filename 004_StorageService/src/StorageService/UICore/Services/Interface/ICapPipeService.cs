/*
 * Declares CAP refresh, logout, and a synchronous access check returning bool.
 */
namespace StorageService.UICore.Services.Interface;

public interface ICAPPipeService {
    void Refresh();
    void Logout();
    public bool CheckAccess();
}
