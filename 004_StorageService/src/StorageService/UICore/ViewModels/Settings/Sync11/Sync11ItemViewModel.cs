/*
 * Backs one settings row that pairs a local folder with a remote folder and controls whether that
 * pair syncs. The IsEnable setter decides whether a new value is stored. The first assignment,
 * from the constructor, and an assignment made through ForceStop skip all checks. Any other
 * assignment must pass a conditional access check and a confirmation dialog, and then raises
 * StatusChange. When the item becomes blocked, it is broadcast through WeakReferenceMessenger. The
 * commands open the review dialog, open either folder (the remote path is validated off the UI
 * thread first), or confirm an automatic unsync that removes the row through the shared static
 * RemoveItemCB.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen.NLogger;
using StorageService.UICore.Common;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels.Settings.Sync11;

namespace StorageService.UICore.ViewModels.Settings.Sync11
{
    public partial class Sync11ItemViewModel : BaseViewModel
    {

        [ObservableProperty]
        private string folderLocal = string.Empty;

        [ObservableProperty]
        private string pathLocal = string.Empty;

        [ObservableProperty]
        private string folderRemote = string.Empty;

        [ObservableProperty]
        private string pathRemote = string.Empty;

        [ObservableProperty]
        private bool isBlockSync = false;

        [ObservableProperty]
        private string blockSyncCause = string.Empty;

        /// <summary>
        /// Static, so every item invokes the same callback when removed. If it is null, a confirmed
        /// automatic unsync removes nothing.
        /// </summary>
        public static removeItemCB RemoveItemCB { get; set; }

        /// <summary>
        /// The constructor's single IsEnable assignment consumes this flag, so that the stored
        /// status is applied without dialogs or a StatusChange.
        /// </summary>
        private bool isInitPhase { get; set; } = true;

        /// <summary>
        /// Set only by ForceStop. It makes the next IsEnable assignment store false silently, then
        /// clears itself.
        /// </summary>
        private bool forceStop { get; set; } = false;

        public bool IsEnable
        {
            get => isEnable;
            set
            {
                
                if (isInitPhase)
                {
                    isInitPhase = false; 
                    SetProperty(ref isEnable, value);
                    return;
                }

                // The incoming value is ignored here: false is stored whatever was assigned.
                if (forceStop)
                {

                    SetProperty(ref isEnable, false);
                    forceStop = false;
                    return;
                }

                // A failed policy check drops the assignment and keeps the old value. If no policy
                // view model is registered, null == false is false, so the check is skipped.
                if (Ioc.Default.GetService<ConditionalAccessPolicyViewModel>()?.CheckConditionalAccessPolicy() == false)
                {
                    return;
                }

                if (value == true)
                {
                    if (!dialogService.ShowSettingMainDlg(Properties.Resources.alert_sync_togleon_1, Properties.Resources.alert_sync_togleon_2, DialogStyle.UseBtnCancelOk))
                    {
                        return;
                    }
                    // Turning sync back on clears the block, and OnIsBlockSyncChanged sends
                    // nothing on a true-to-false change.
                    IsBlockSync = false;
                }
                else if (!dialogService.ShowSettingMainDlg(Properties.Resources.alert_unsync_togleoff, "", DialogStyle.UseBtnCancelOk))
                {
                    return;
                }

                // Only changes that pass the policy check and the dialog reach here, so
                // StatusChange never fires for the initial value or for ForceStop.
                SetProperty(ref isEnable, value);
                StatusChange?.Invoke(this);
            }

        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                SetProperty(ref isChecked, value);
                // Fires on every assignment, even an unchanged value. In the constructor the
                // handler is still null, so nothing is raised there.
                CheckedChange?.Invoke(this);
            }
        }

        public Action<object> CheckedChange { get; set; }

        public Action<object> StatusChange { get; set; }

        private bool isEnable = true;
        private bool isChecked;

        /// <summary>
        /// Resolved from Ioc.Default on each access rather than cached.
        /// </summary>
        private IDialogService dialogService => Ioc.Default.GetRequiredService<IDialogService>();

        private ILoggerService loggerService => Ioc.Default.GetRequiredService<ILoggerService>();

        private ISync11PipeService _pipeService => Ioc.Default.GetRequiredService<ISync11PipeService>();

        private INavigateService _navigateService => Ioc.Default.GetRequiredService<INavigateService>();

        public Sync11ItemViewModel(
            string folderLocal,
            string pathLocal,
            string folderRemote,
            string pathRemote,
            bool isItemCheck = false,
            bool status = true,
            bool isBlockSync = false,
            string cause = "")
        {
            FolderLocal = folderLocal;
            PathLocal = pathLocal;
            FolderRemote = folderRemote;
            PathRemote = pathRemote;
            IsChecked = isItemCheck;
            // Must remain the first IsEnable assignment, because it is the one that consumes
            // isInitPhase.
            IsEnable = status;
            IsBlockSync = isBlockSync;
            BlockSyncCause = cause;
        }

        partial void OnIsBlockSyncChanged(bool oldValue, bool newValue)
        {
            // Broadcasts only on a false-to-true change, including one made in the constructor
            // when isBlockSync is true.
            if (newValue && newValue != oldValue)
            {
                WeakReferenceMessenger.Default.Send(this);
            }
        }

        [RelayCommand]
        private void ReviewConfig()
        {
            loggerService.NLOGEvent("sync", "text.btn", "folderinfo");
            Ioc.Default.GetRequiredService<Sync11AddViewModel>()?.ReviewItem(this);
            Ioc.Default.GetRequiredService<IWindowService>()?.ShowSync11AddDlg();
        }

        [RelayCommand]
        private void NavigateLocal()
        {
            loggerService.NLOGEvent("sync", "text.btn", "openfolder");
            if (!_navigateService.NavigateToLocalLocation(PathLocal))
            {
                dialogService.ShowSettingMainDlg(Properties.Resources.alert_folder_not_found, "", DialogStyle.UseBtnOk);
            }
        }

        [RelayCommand]
        private void NavigateRemote()
        {
            _ = loggerService.NLOGEvent("sync", "text.btn", "openfolder");

            // Validation runs on the thread pool, and so does the continuation. That is why the
            // alert below is marshalled through the Dispatcher.
            _ = Task.Run(() => _pipeService.ValidateServerPath(PathRemote)).ContinueWith(t =>
            {
                // A check that threw is shown as the common folder error.
                var result = t.Exception == null ? t.Result : "alert_select_fld_commonerror";
                // A null result from validation means nothing is shown or opened.
                if (result == null)
                {
                    return;
                }
                // An inaccessible-deleted result is still treated like "ok", and the cloud folder
                // is located.
                if (result == "alert_server_err_delete_inaccessible"
                || result == "ok")
                {
                    _pipeService.LocateCloudFolder(PathRemote);
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        // The result is used as a resource key. An unknown key yields null and
                        // shows an empty message.
                        var message = Properties.Resources.ResourceManager.GetString(result, Properties.Resources.Culture);
                        dialogService.Alert(message ?? "", "", Ioc.Default.GetService<IWindowService>()?.GetSettingWindow(), true);
                    });
                }
            });
        }

        [RelayCommand]
        private void AlertAutoUnsync()
        {
            loggerService.NLOGEvent("sync", "icon", "confirm");
            var result = dialogService.ShowAutoUnsyncAlert(FolderLocal, FolderRemote, BlockSyncCause, Properties.Resources.alert_unsync_delete);
            if (result)
            {
                RemoveItemCB?.Invoke(this);
            }
        }

        public virtual void ForceStop()
        {
            forceStop = true;
            // For example, if IsEnable is true, ForceStop stores false with no dialog and no
            // StatusChange, and the flag is cleared.
            IsEnable = false;
        }
    }
}
