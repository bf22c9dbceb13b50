/*
 * Declares the tray's asynchronous actions: opening dialogs, pausing or resuming sync, logout,
 * quitting, going to web destinations and diagnostics. Only GetIsUseDrive and SetUseVirtualDrive
 * return a PipeMessageModel, and the others return a bare Task.
 */
using StorageService.UICore.Models;

namespace StorageService.UICore.Services.Interface;

public interface ITrayHomePipeService {
    Task OpenLoginDialog();
    Task OpenSettingsDialog();
    Task OpenNoticeDialog();
    Task OpenVersionInformationDialog();
    Task QuitProgram();
    Task PauseSync();
    Task ResumeSync();
    Task Logout();
    Task GotoContact();
    Task GotoWeb();
    Task GotoRecycle();
    Task RefreshTraySettingContextMenu();
    Task<PipeMessageModel> GetIsUseDrive();
    Task<PipeMessageModel> SetUseVirtualDrive();
    Task OpenGeneralTestDialog();
    Task ReportError();
    Task LogPerformance();
    Task OpenPCExplorerDialog();
}
