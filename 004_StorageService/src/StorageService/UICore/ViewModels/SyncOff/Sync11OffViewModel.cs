/*
 * Collects folders whose 1:1 sync has been disabled and shows them in a dialog. Items arrive as
 * Sync11ItemViewModel messages and are checked on the dispatcher: an item is skipped when a
 * required text is empty, when its local path is already listed, or when the conditional access
 * check returns false; otherwise a copy is added and the window is shown. The list is emptied on
 * any LoginStatus message, when the dialog is closed, and when the user moves on to sync settings.
 * The title comes from a resource split at $A$ into two parts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Common;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using StorageService.UICore.Models;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels.Settings;
using StorageService.UICore.ViewModels.Settings.Sync11;

namespace StorageService.UICore.ViewModels.SyncOff
{
    /// <summary>
    /// 自動解凍・1:1同期無効：ダイアログViewModel
    /// </summary>
    public partial class Sync11OffViewModel : BaseViewModel
    {
        /// <summary>
        /// Both services are resolved from the container on every access rather than stored.
        /// </summary>
        private IWindowService _windowService => Ioc.Default.GetRequiredService<IWindowService>();
        private ConditionalAccessPolicyViewModel _conditionalAccess => Ioc.Default.GetRequiredService<ConditionalAccessPolicyViewModel>();

        /// <summary>
        /// Set by the code that owns the window; OnClose hides it through this reference.
        /// </summary>
        public Window Wnd { get; set; }

        public string WindowTitle => LocalizedString.GetAppTitle();

        public string TitleBarText => Properties.Resources.popup_auto_release_commontitle;

        /// <summary>
        /// 1:1同期無効フォルダ一覧
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<Sync11ItemViewModel> _autoOffSync11ListItems;

        /// <summary>
        /// タイトル１
        /// </summary>
        [ObservableProperty]
        private string _title1 = string.Empty;

        /// <summary>
        /// タイトル２
        /// </summary>
        [ObservableProperty]
        private string _title2 = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Sync11OffViewModel()
        {
            WeakReferenceMessenger.Default.Register<Sync11ItemViewModel>(this, OnReceivedSync11Off);
            WeakReferenceMessenger.Default.Register<LoginStatus>(this, OnLoginStatusChanged);

            AutoOffSync11ListItems = new ObservableCollection<Sync11ItemViewModel>();

            // タイトル文言分割
            var titles = Properties.Resources.popup_auto_release_title.Split("$A$");
            // Exactly two parts are required. With no marker the split gives one part, and with
            // two markers it gives three; both cases fall back to the English text.
            if (titles.Length == 2)
            {
                Title1 = titles[0];
                Title2 = titles[1];
            }
            else
            {
                Title1 = "There are ";
                Title2 = " items with 1:1 folder sync disabled.";
            }
        }

        /// <summary>
        /// サブウインドウから同期無効受信
        /// </summary>
        /// <param name="recipient"></param>
        /// <param name="offItem"></param>
        private void OnReceivedSync11Off(object recipient, Sync11ItemViewModel offItem)
        {
            // The bound collection is changed only inside this dispatcher call, on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // 判定ガード
                if (offItem.FolderLocal == string.Empty || offItem.FolderRemote == string.Empty || offItem.BlockSyncCause == string.Empty)
                {
                    return;
                }

                // 動的リストに該当のフォルダがあれば無視
                if (AutoOffSync11ListItems.Any(e => e.PathLocal == offItem.PathLocal))
                {
                    return;
                }

                // Only an explicit false result stops the item; with the conditional operator, a
                // null service would let it through.
                if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
                {
                    return;
                }

                // リストに1:1同期無効を追加する
                AutoOffSync11ListItems.Add(new Sync11ItemViewModel(offItem.FolderLocal, offItem.PathLocal, offItem.FolderRemote, offItem.PathRemote, offItem.IsChecked, offItem.IsEnable, offItem.IsBlockSync, offItem.BlockSyncCause));

                // ウインドウ表示
                _windowService.ShowWindow("Sync11OffWindow", true);
            }), Array.Empty<object>());
        }

        /// <summary>
        /// サインアウトされる場合
        /// </summary>
        private void OnLoginStatusChanged(object recipient, LoginStatus loginStatus)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Clears on every LoginStatus message, whatever its value.
                AutoOffSync11ListItems.Clear();
            }), Array.Empty<object>());
        }

        /// <summary>
        /// 同期設定へ移行する
        /// </summary>
        [RelayCommand]
        private void GoToSyncSetting()
        {
            // Hides and empties the dialog before the settings window opens.
            OnClose();
            _windowService.ShowSettingsWindow(SettingsViewModel.SettingsPageIndex.SyncSetting, true);
        }

        /// <summary>
        /// ウインドウを閉じる
        /// </summary>
        public void OnClose()
        {
            // The window is hidden, not closed, so it stays available to be shown again on the
            // next message.
            Wnd?.Hide();
            AutoOffSync11ListItems.Clear();
        }
    }
}
