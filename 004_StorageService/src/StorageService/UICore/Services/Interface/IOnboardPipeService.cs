/*
 * Declares a single void call that closes the onboarding dialog.
 */
namespace StorageService.UICore.Services.Interface;

public interface IOnboardPipeService {
    void CloseOnboardDialog();
}
