/*
 * Lets callers close a window through one method with no WPF types.
 */
namespace StorageService.UICore.Services;
public interface IWindow {
    void Close();
}
