/*
 * Keeps the failed-sync list of the error window, filling it from SyncFailModel messages and
 * refreshing it when a SyncStatusModel reports Fail or Done. A refresh clears the list and
 * requests items from the pipe service, but only while the window is visible. Items are
 * deduplicated by key and added on the UI dispatcher. Removals ask for confirmation, notify the
 * pipe service and broadcast a DeleteFailConflictItemModel with the number removed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Models;
using CalriRen.NLogger;
using RootModels = global::Models;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.ViewModels.Dialogs;
using CommunityToolkit.Mvvm.Input;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.ViewModels.SyncError
{
    public partial class SyncFailViewModel : BaseViewModel
    {
        private readonly ILoggerService _loggerService;

        /// <summary>
        /// If these are left null, visibility reads as not Visible, so no refresh happens, and
        /// dialogs get a null owner.
        /// </summary>
        public Func<Visibility?>? GetWindowVisibilityDelegate { get; set; }
        public Func<Window?>? GetWindowDelegate { get; set; }

        private ISyncErrorPipeService _pipeService => Ioc.Default.GetRequiredService<ISyncErrorPipeService>();

        [ObservableProperty]
        private ObservableCollection<SyncFailItemViewModel> syncFailItemList = new ObservableCollection<SyncFailItemViewModel>();

        [ObservableProperty]
        private int syncFailItemCount;

        public string UnitMsg1
        {
            // The resource text is split at the $A$ marker into the words around the count.
            // UnitMsg2 needs that marker to be present, or index 1 throws.
            get => Resources.list_fail_crash_failtab_count.Split("$A$")[0];
        }

        public string UnitMsg2
        {
            get => Resources.list_fail_crash_failtab_count.Split("$A$")[1];
        }

        /// <summary>
        /// Holds the keys already shown. It is read and changed only inside dispatcher callbacks,
        /// so each key is added once.
        /// </summary>
        private HashSet<string> _syncFailExisted = new HashSet<string>();
        private readonly int _limit = 4;

        public SyncFailViewModel(ILoggerService loggerService) {
            _loggerService = loggerService;
            WeakReferenceMessenger.Default.Register<SyncFailModel>(
                this, (_, message) => OnSyncFailModelReceived(_, message));
            WeakReferenceMessenger.Default.Register<SyncStatusModel>(
                this, (_, message) => OnSyncStatusReceived(_, message));
        }

        public void GetSyncFailList()
        {
            // Visibility is read synchronously through the dispatcher so this check can run from
            // any thread.
            if (Application.Current.Dispatcher.Invoke(() =>
            {
                return GetWindowVisibilityDelegate?.Invoke() == Visibility.Visible;
            }))
            {
                // The clear is queued at Normal priority before the request goes out, so it runs
                // ahead of item additions queued at the lower Loaded priority.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    ClearSyncFailList();
                });
                _pipeService.GetSyncFailList(_limit);
            }
        }

        private void OnSyncFailModelReceived(object recipient, SyncFailModel message)
        {
            Task.Run(() =>
            {
                // The key check runs inside each item's dispatcher post. For example, a message
                // with Total 10 and three new keys adds three rows and sets the count to 10.
                message.Items?.ToList().ForEach(item =>
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (_syncFailExisted.Contains(item.Key))
                        {
                            return;
                        }
                        _syncFailExisted.Add(item.Key);
                        SyncFailItemCount = message.Total;
                        SyncFailItemList?.Add(new SyncFailItemViewModel(
                            item.Key,
                            item.FileName,
                            item.Description,
                            item.Link,
                            item.IsDirectory
                        ));
                    }, System.Windows.Threading.DispatcherPriority.Loaded);
                });
            });
        }

        private void OnSyncStatusReceived(object recipient, SyncStatusModel message)
        {
            // 当状态变为Fail或IDLE时重新获取失败列表
            if (message.Status == SyncStatusTotal.Fail || message.Status == SyncStatusTotal.Done)
            {
                GetSyncFailList();
            }
        }

        [RelayCommand]
        void RemoveItem(SyncFailItemViewModel item)
        {
            if (item != null)
            {
                var dialogService = Ioc.Default.GetRequiredService<IDialogService>();
                var baseDialogViewModel = Ioc.Default.GetRequiredService<BaseDialogViewModel>();
                baseDialogViewModel.TitleStr = Resources.list_fail_crash_delete_alert;
                var owner = GetWindowDelegate?.Invoke();
                if (dialogService.ShowCommonDialogWithTitleBar(baseDialogViewModel, owner) == true)
                {
                    this._pipeService.RemoveSyncFailItem(item.Key);
                    WeakReferenceMessenger.Default.Send(new RootModels::DeleteFailConflictItemModel() { DeleteCount = 1 });
                    
                    SyncFailItemList?.Remove(item);
                    _syncFailExisted.Remove(item.Key);
                    // The count is decremented rather than recomputed, so a total of 10 with four
                    // rows shown becomes 9.
                    SyncFailItemCount--;
                
                }
            }
        }

        [RelayCommand]
        private void RemoveAllItems()
        {
            _loggerService.NLOGEvent("syncfailedlist", "failed", "deleteall");
            var dialogService = Ioc.Default.GetRequiredService<IDialogService>();
            var owner = GetWindowDelegate?.Invoke();
            if (dialogService.Confirm(Resources.list_fail_crash_delete_all_alert, "", owner))
            {
                // Only the keys of the rows currently displayed are sent, not every item counted
                // in the reported total.
                var itemKeyList = SyncFailItemList?.Select(item => item.Key)?.ToList();
                if (itemKeyList != null)
                {
                    this._pipeService.RemoveAllSyncFailList(itemKeyList);
                }

                // DeleteCount is read before ClearSyncFailList empties the list; swapping these
                // two lines would always report zero.
                WeakReferenceMessenger.Default.Send(new RootModels::DeleteFailConflictItemModel() { DeleteCount = SyncFailItemList.Count });
                ClearSyncFailList();
            }
        }

        [RelayCommand]
        private void RetryAllItems()
        {
            _loggerService.NLOGEvent("syncfailedlist", "failed", "resync");
            _pipeService.RetrySyncFailItems();
        }

        private void ClearSyncFailList()
        {
            // Resets the rows, the key set and the count together, so later messages can add the
            // same keys again.
            SyncFailItemList?.Clear();
            _syncFailExisted.Clear();
            SyncFailItemCount = 0;
        }
    }
}
