/*
 * Declares how the UI opens, toggles and looks up its windows: settings (optionally at a given
 * page), Sync11 dialogs, notices, send-log, sync errors, onboarding and CAP. Blocking windows are
 * addressed by name: AddBlockingWindow pairs a name with a parent window, and RemoveBlockingWindow
 * and BringBlockDialogToFront take that same name.
 */
using System.Windows;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.ViewModels.Settings;
using StorageService.UICore.ViewModels.Settings.Sync11;

namespace StorageService.UICore.Services;
public interface IWindowService {
    void ShowGuiTestWindow();
    void ShowSettingsWindow(SettingsViewModel.SettingsPageIndex? page, bool isShow = true);
    void ShowSettingsWindow(bool isShow);

    void ShowWindow(string windowName, bool isShow);
    void ShowSync11SelectFolderDlg(Window parent, string path = "");
    void ShowSync11AddDlg();
    void ShowNoticeDetail(bool show = true);

    void CloseProgress()
        ;

    void ShowSendlogWindow();

    void ShowNoticeWindow(bool show = true);
    Window GetSettingWindow();
    void ShowSyncErrorWindow();
    /// <summary>
    /// The default brand is ZENDAVO when the caller passes none.
    /// </summary>
    void ShowOnboardWindow(Brand brand = Brand.ZENDAVO);

    void ShowCAPWindow(bool show = true);

    void AddBlockingWindow(string wndName, Window parent);
    void RemoveBlockingWindow(string wndName);
    void BringBlockDialogToFront(string wndName);
}
