/*
 * Declares blocking all windows on or off, and running callbacks by ID and key.
 */
namespace StorageService.UICore.Services.Interface;

public interface IDialogPipeService {
    void BlockAllWindows(bool enabled);
    void ExecuteCallback(string callbackIds, string key);
}
