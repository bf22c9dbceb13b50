/*
 * Declares the dialog contract the UI layer calls: dialogs driven by view models, string-based
 * confirm and alert prompts, a folder picker, a credential prompt, a progress window toggle and a
 * virtual drive dialog. Most methods take an optional owner Window that defaults to null, while
 * ShowMessageDlg takes a raw window handle that defaults to zero instead.
 */
using System.Windows;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.ViewModels.Dialogs;

namespace StorageService.UICore.Services;

public interface IDialogService {
    bool ShowModalDialog(BaseDialogViewModel viewModel, Window? parent = null);
    bool ShowCommonDialogWithTitleBar(BaseDialogViewModel viewModel, Window? parent = null);
    bool ShowRedIconDialog(ErrorRedIconConfirmDialogViewModel viewModel, Window? parent = null);
    bool ShowSyncSettingErrorDialog(SyncSettingsErrorDialogViewModel viewModel, Window? parent = null);

    bool ShowSettingMainDlg(string title, string content = "", DialogStyle style = DialogStyle.UseBtnOk);

    bool ShowDlg(string title, string content = "", DialogStyle style = DialogStyle.UseBtnOk, Window? parrent = null);

    bool ShowAutoUnsyncAlert(string pcName, string remoteName, string cause, string deleteMsg);

    /// <summary>
    /// Takes the progress window and an isShow flag, and returns a Window that may be null.
    /// </summary>
    Window? ShowProgressDialog(bool isShow, Window progressWindow, Window? parent = null);

    bool Confirm(string title, string content = "", Window? parent = null);
    /// <summary>
    /// Takes a wndName besides the prompt text, the same kind of name key that the window service's
    /// blocking-window calls use.
    /// </summary>
    bool ConfirmAndBlockWnd(string wndName, string title, string content = "", Window? parent = null);
    void Alert(string title, string content = "", Window? parent = null, bool hasCloseButton = true);
    /// <summary>
    /// Returns a non-nullable string, and startPath defaults to empty.
    /// </summary>
    string ShowFolderPickerDlg(Window? parent, string startPath = "");

    void ShowUpdateAlert(ErrorRedIconConfirmDialogViewModel viewModel, Window? parent = null);
    void NavigateProxySettingType(string type);
    (bool OK, string Id, string Password) ShowAuthenticationDlg(string username = "", string password = "", Window? parent = null);
    bool ShowMessageDlg(BaseDialogViewModel viewModel, bool doModal = false, IntPtr ownerHwnd = 0);
    bool ShowSendlogMessageDlg(BaseDialogViewModel viewModel);

    void ShowVirtualDriveDlg(Window? parent = null);
}
