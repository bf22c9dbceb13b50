/*
 * Keeps the list of sync conflicts shown in the sync error view in step with the engine through
 * the pipe service. GetSyncConflictList empties the list and asks the pipe service for items; the
 * replies come back as SyncConflictModel messages, whose items are added on the dispatcher,
 * skipping keys already seen. The remove commands call the pipe service first, then announce how
 * many were deleted with a DeleteFailConflictItemModel message and update the list, the key set
 * and the count. ClearSyncConflictList resets all three of these together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Models;
using StorageService.UICore.Common;
using StorageService.UICore.Models;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using Brushes = System.Windows.Media.Brushes;

namespace StorageService.UICore.ViewModels.SyncError
{
    /// <summary>
    /// 同期競合ViewModel
    /// </summary>
    public partial class SyncConflictViewModel : BaseViewModel
    {
        private readonly global::CalriRen.NLogger.ILoggerService _loggerService;

        /// <summary>
        /// 親ウインドウハンドル
        /// </summary>
        public Func<Window> GetWindowDelegate { get; set; }

        /// <summary>
        /// Pipeサービス
        /// </summary>
        private ISyncErrorPipeService _pipeService => Ioc.Default.GetRequiredService<ISyncErrorPipeService>();

        public string UnitMsg1
        {
            // Text before the $A$ marker in the resource string, shown in front of the count.
            get {  return Properties.Resources.list_fail_crash_crashtab_count.Split("$A$")[0]; }
        }

        public string UnitMsg2
        {
            // Text after the $A$ marker; the resource must contain the marker, or index 1 is out
            // of range.
            get { return Properties.Resources.list_fail_crash_crashtab_count.Split("$A$")[1]; }
        }

        /// <summary>
        /// Number passed to the pipe request for conflict items.
        /// </summary>
        private readonly int _limit = 4;

        /// <summary>
        /// A&Bファイル一覧
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SyncConflictItemViewModel> syncConflictItemList = new();

        /// <summary>
        /// Keys of the rows already in the list, used to drop an item that arrives again in a later
        /// message.
        /// </summary>
        private HashSet<string> _syncConflictExisted = new();

        /// <summary>
        /// A&Bファイル一覧件数
        /// </summary>
        [ObservableProperty]
        private int syncConflictItemCount = 0;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SyncConflictViewModel(global::CalriRen.NLogger.ILoggerService loggerService)
        {
            _loggerService = loggerService;
            // Registration uses the weak messenger, so the messenger does not keep this view model
            // alive.
            WeakReferenceMessenger.Default.Register<SyncConflictModel>(this, OnSyncConflictModelReceived);
        }
        
        /// <summary>
        /// A&Bファイル一覧取得
        /// </summary>
        public void GetSyncConflictList()
        {
            // The clear is queued at the default Normal priority, and the items that arrive later
            // are queued at Loaded priority, which is lower, so a pending clear runs before any
            // new row is added.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ClearSyncConflictList();
            });
            
            _pipeService.GetSyncConflictList(_limit);
        }

        private void OnSyncConflictModelReceived(object recipient, SyncConflictModel message)
        {
            // Each item gets its own dispatcher call, so rows appear one by one as the UI thread
            // gets to them.
            Task.Run(() =>
            {
                if (message.Items == null)
                {
                    return;
                }
                message.Items.ToList().ForEach(item =>
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        // The duplicate check runs inside the dispatcher call, so the key set is
                        // read and written on the UI thread.
                        if (_syncConflictExisted.Contains(item.Key))
                        {
                            return;
                        }
                        _syncConflictExisted.Add(item.Key);
                        // The count is the total reported in the message, not the number of rows;
                        // with the page size of 4 and a total of 10, four rows show and the count
                        // reads 10.
                        SyncConflictItemCount = message.Total;
                        SyncConflictItemList?.Add(new SyncConflictItemViewModel(item.Key, item.FileName, item.Name1, item.Name2, item.Time1, item.Time2));
                    }, DispatcherPriority.Loaded);
                });
            });
        }

        /// <summary>
        /// 指定解除
        /// </summary>
        [RelayCommand]
        private void RemoveItem(SyncConflictItemViewModel item)
        {
            // Nothing happens when the command is invoked without an item.
            if (item != null)
            {
                _pipeService.RemoveSyncConflictItem(item.Key);
                WeakReferenceMessenger.Default.Send(new DeleteFailConflictItemModel() { DeleteCount = 1 });
                SyncConflictItemList?.Remove(item);
                _syncConflictExisted.Remove(item.Key);
                // Lowers the reported total by one, matching the DeleteCount of 1 sent above.
                SyncConflictItemCount--;
            }
        }

        /// <summary>
        /// 全解除
        /// </summary>
        [RelayCommand]
        private void RemoveAllItems()
        {
            // The event is logged before the confirmation, so it is written even when the user
            // cancels.
            _loggerService.NLOGEvent("syncfailedlist", "conflict", "deleteall");

            var dialogService = Ioc.Default.GetRequiredService<IDialogService>();
            var wnd = GetWindowDelegate?.Invoke();
            // Nothing is removed unless the dialog returns true.
            if (dialogService.Confirm(Properties.Resources.list_fail_crash_delete_all_alert, string.Empty, wnd) == true)
            {
                _pipeService.RemoveAllSyncConflictList();
                // Every conflict on the server is removed, so the count sent is the server total,
                // taken before the list is cleared, not the number of rows shown.
                WeakReferenceMessenger.Default.Send(new DeleteFailConflictItemModel() { DeleteCount = SyncConflictItemCount });
                ClearSyncConflictList();
            }
        }

        /// <summary>
        /// A&Bファイル一覧を更新する
        /// </summary>
        private void ClearSyncConflictList()
        {
            SyncConflictItemList?.Clear();
            _syncConflictExisted.Clear();
            SyncConflictItemCount = 0;
        }
    }
}
