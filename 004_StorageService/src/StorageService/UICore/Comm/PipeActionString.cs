/*
 * Action names carried in pipe messages, grouped by feature. The string values are what get
 * compared, not the constant names. PipeMessageHandler matches incoming messages against some of
 * these and against a few literal strings of its own.
 */
namespace StorageService.UICore.Comm;

public static class PipeActionString
{
    // Authentication
    public const string Login = "login";
    public const string ShowTrayDialog = "showTrayDialog";
    // Sync
    public const string UpdateSyncStatus = "updateSyncStatus";
    /// <summary>
    /// PipeMessageHandler forwards this action's SyncProgressModel to the messenger directly on the
    /// calling thread, as it does for UpdateSyncStatus.
    /// </summary>
    public const string UpdateSyncProgress = "updateSyncProgress";

    // Setting
    public const string GetVolume = "getVolume";
    public const string GetInfoSetting = "getInfoSetting";
    public const string GetDeviceId = "getDeviceId";
    /// <summary>
    /// On receipt the BasicSettngsModel detail is broadcast unchanged.
    /// </summary>
    public const string InitBaseConfig = "initBaseConfig";
    /// <summary>
    /// On receipt the detail is read with as, so the broadcast list may be null.
    /// </summary>
    public const string GetLogInList = "getLogInList";
    public const string KickOutOther = "kickOutOther";
    public const string SetAutoLogin = "setAutoLogin";
    public const string SetAutoStartUp = "setAutoStartUp";
    public const string SetAutoLogout = "setAutoLogout";
    public const string SetUseVirtualDrive = "setUseVirtualDrive";
    public const string GetUploadStatus = "getUploadStatus";
    public const string RestartExplorer = "restartExplorer";
    /// <summary>
    /// On receipt the SettingModels detail is broadcast unchanged.
    /// </summary>
    public const string SetSettings = "setSettings";
    public const string UpdateVirtualDrive = "updateVirtualDrive";
    /// <summary>
    /// The wire value "goToDriveExplorer" differs from the constant name, and matching uses the
    /// value.
    /// </summary>
    public const string GoToExplorer = "goToDriveExplorer";
    /// <summary>
    /// Both proxy notifications have wire values that differ from their constant names. On receipt
    /// each resolves SystemProxyServices and broadcasts a wrapped SystemProxyModel.
    /// </summary>
    public const string NotiProxyAuthenticateFail = "notifyProxyAuthenticateFail";
    public const string NotiProxyChanged = "notifySystemProxySettingChanged";
    public const string GetSystemProxyInfo = "getSystemProxyInfo";
    public const string DisconnectProxy = "disconnectProxy";
    public const string ConnectSystemProxy = "connectSystemProxy";
    public const string ApplyProxy = "applyProxy";
    public const string GetProxySetting = "getProxySetting";
    public const string ConnectManualProxy = "connectManualProxy";
    public const string GetProxyUsageInfo = "getProxyUsageInfo";
    public const string GetIsUseDrive = "getIsUseDrive";
    public const string OpenLoginDialog = "openLoginDialog";
    public const string OpenNoticeDialog = "openNoticeDialog";
    public const string OpenSettingsDialog = "openSettingsDialog";
    public const string OpenVersionInformationDialog = "openVersionInformationDialog";
    public const string QuitProgram = "quitProgram";
    public const string PauseSync = "pauseSync";
    public const string ResumeSync = "resumeSync";
    public const string GotoContact = "gotoContact";
    public const string GotoWeb = "gotoWeb";
    public const string GotoRecycle = "gotoRecycle";
    public const string RefreshTraySettingContextMenu = "refreshTraySettingContextMenu";
    public const string OpenPCExplorerDialog = "openPCExplorerDialog";
    public const string ReportError = "reportError";
    public const string LogPerformance = "logPerformance";
    public const string OpenGeneralTestDialog = "openGeneralTestDialog";

    /// <summary>
    /// On receipt the stored account is cleared and an empty AccountDataModel is broadcast, so no
    /// detail is needed.
    /// </summary>
    public const string Logout = "logout";

    //sync item
    public const string GetSyncItems = "getSyncItems";
    /// <summary>
    /// On receipt the SyncItemModel is broadcast from the UI thread through the dispatcher.
    /// </summary>
    public const string UpdateSyncItem = "updateSyncItem";
    public const string DeleteSyncItems = "deleteSyncItems";
    public const string DeleteInvalidSyncItems = "deleteInvalidSyncItems";
    public const string ValidateSyncItemPath = "validateSyncItemPath";
    public const string GetRootNode = "getRootNode";
    public const string GetChildFolderNames = "getChildFolderNames";
    public const string LocateCloudFolder = "locateCloudFolder";
    public const string CreateFolder = "createFolder";
    public const string RenameFolder = "renameFolder";
    public const string AddSyncItem = "addSyncItem";
    public const string ValidateLocalPath = "validateLocalPath";
    /// <summary>
    /// On receipt a Sync11UpdateItemError is sent only when the detail actually has that type.
    /// </summary>
    public const string NotifySync11Error = "notifySync11Error";
    /// <summary>
    /// On receipt this refreshes an existing Sync11ViewModel or, if none exists yet, just creates
    /// one.
    /// </summary>
    public const string RefreshSync11Setting = "refreshSync11Setting";
    public const string ValidateServerPath = "validateServerPath";
    public const string ValidateAllItems = "validateAllItems";

    // Sync fail and Conflict item
    public const string GetSyncFailList = "getSyncFailList";
    public const string RemoveAllSyncFailList = "removeAllSyncFailList";
    public const string RemoveSyncFailItem = "removeSyncFailItem";
    public const string RetrySyncFailItems = "retrySyncFailItems";
    public const string LocaleLocalFile = "localeLocalFile";
    public const string GetSyncConflictList = "getSyncConflictList";
    public const string RemoveSyncConflictItem = "removeSyncConflictItem";
    public const string RemoveAllSyncConflictList = "removeAllSyncConflictList";
    /// <summary>
    /// Needs no detail: on receipt SyncFailViewModel fetches its fail list again.
    /// </summary>
    public const string RefreshSyncFail = "refreshSyncFail";

    //UISvc
    public const string GetSyncFailListResponse = "getSyncFailListResponse";
    /// <summary>
    /// Response actions are handled by broadcasting their detail models, and the FAQ response is
    /// wrapped in FaqLinksModel first.
    /// </summary>
    public const string GetSyncConflictListResponse = "getSyncConflictListResponse";

    //Help Center
    public const string GetFaqLinks = "getFaqLinks";
    public const string GetFaqLinksResponse = "getFaqLinksResponse";

    //Onboard
    public const string CloseOnboardDialog = "closeOnboardDialog";

    /// <summary>
    /// The wire value "doUpgrade" does not match the constant name.
    /// </summary>
    public const string UpgradeNewVersion = "doUpgrade";

    //notice
    public const string SelectNoticeList = "selectNoticeList";
    public const string RenewNoticePopupTime = "renewNoticePopupTime";

    public const string CanAccessService = "canAccessService";

    // CAP
    public const string CapLogout = "capLogout";
    public const string CapRefresh = "capRefresh";
    public const string AdjustLogLevel = "adjustLogLevel";
    public const string IsExplorerActive = "isExplorerActive";



    //sendlog
    public const string DoSendlog = "doSendlog";
    public const string SendlogSupportMsg = "sendlogSupportMsg";


    /// <summary>
    /// On receipt InfoSettingViewModel is resolved before the InfoSettingModel detail is broadcast.
    /// </summary>
    public const string GetUpgradeStatus = "getUpgradeStatus";
    public const string UpgradeLatestVersion = "upgradeLatestVersion";


    //SettinsWindow
    public const string OpenDriveSettingsPage = "openDriveSettingsPage";
    //BlockAllWindows
    public const string BlockAllWindows = "blockAllWindows";
    //MessageDlg
    public const string ExecuteMessageDlgCallback = "executeMessageDlgCallback";
}
