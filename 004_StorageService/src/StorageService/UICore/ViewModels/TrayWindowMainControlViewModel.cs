using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Models;
using CalriRen.NLogger;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Messages;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace StorageService.UICore.ViewModels
{
    public partial class TrayWindowMainControlViewModel : ObservableObject
    {
        /// <summary>
        /// Maximum number of items to be listed in the SyncItemList.
        /// </summary>
        private const int MAX_SYNC_ITEM_LIST_COUNT = 100;

        private IWindowService? _windowService => Ioc.Default.GetRequiredService<IWindowService>();
        private ILoggerService? _loggerService => Ioc.Default.GetService<ILoggerService>();
        private IDialogService? _dialogService => Ioc.Default.GetService<IDialogService>();
        private INavigateService? _navigateService => Ioc.Default.GetRequiredService<INavigateService>();

        /// <summary>
        /// Property for the account data model.
        /// </summary>
        [ObservableProperty]
        private AccountDataModel accountData;

        /// <summary>
        /// Property for the profile image source.
        /// </summary>
        [ObservableProperty]
        private BitmapImage? profileImage;

        /// <summary>
        /// Property to indicate whether the account is syncing.
        /// </summary>
        [ObservableProperty]
        private bool isSyncing;

        /// <summary>
        /// Collection of sync items.
        /// </summary>
        public ObservableCollection<SyncItemModel> SyncItemList { get; set; } = new ObservableCollection<SyncItemModel>();

        #region Bottom status texts (updated via SyncStatusModel / SyncProgressModel / network).

        /// <summary>
        /// Main status text displayed at the bottom (e.g., "Syncing", "Paused").
        /// </summary>
        [ObservableProperty]
        private string mainStatusText = Properties.Resources.SYSTRAY_STATUS_UPTODATE;

        /// <summary>
        /// Whether the bottom sync status bar (main text + progress count) is visible.
        /// Hidden while the network is disconnected.
        /// </summary>
        [ObservableProperty]
        private Visibility syncStatusBarVisibility = Visibility.Collapsed;

        /// <summary>
        /// Text displayed in the center guide area when there is nothing to show in the list (or during network disconnect).
        /// </summary>
        [ObservableProperty]
        private string centerGuideText = Properties.Resources.SYSTRAY_WINDOW_GUIDE_LATEST;

        /// <summary>
        /// Visibility of the center guide area.
        /// </summary>
        [ObservableProperty]
        private Visibility centerGuideVisibility;

        /// <summary>
        /// Prefix portion of the progress text (the part BEFORE the <c>{0}</c> number placeholder).
        /// </summary>
        [ObservableProperty]
        private string syncProgressPrefixText = string.Empty;

        /// <summary>
        /// Numeric part of the progress text (the <c>{0}</c> replacement).
        /// </summary>
        [ObservableProperty]
        private string syncProgressNumberText = string.Empty;

        /// <summary>
        /// Suffix portion of the progress text (the part AFTER the <c>{0}</c> number placeholder).
        /// </summary>
        [ObservableProperty]
        private string syncProgressSuffixText = string.Empty;

        /// <summary>
        /// Visibility of the progress count container.
        /// </summary>
        [ObservableProperty]
        private Visibility syncProgressVisibility = Visibility.Collapsed;

        /// <summary>
        /// Pending count from SyncProgressModel (TotalCount - CompletedCount).
        /// Reset to 0 on Done / Paused transitions.
        /// </summary>
        private int _currentRemaining;
        #endregion

        /// <summary>
        /// True when the network is disconnected. RecomputeStatusTexts() checks this
        /// first and overrides all other status logic so the network disconnect guide is shown.
        /// </summary>
        private bool _networkDisconnected;

        /// <summary>
        /// Command to open the old settings window.
        /// </summary>
        [RelayCommand]
        private void OpenSettingsOld()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _pipeService.OpenSettingsDialog();
        }

        /// <summary>
        /// Command to open the settings window.
        /// </summary>
        [RelayCommand]
        private void OpenSettings()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _loggerService?.NLOGEvent("menu", "menulist", "settings");
            _windowService.ShowSettingsWindow(SettingsViewModel.SettingsPageIndex.BasicSetting);
        }

        /// <summary>
        /// Command to open sync settings.
        /// </summary>
        [RelayCommand]
        private void OpenSyncSettings()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _loggerService?.NLOGEvent("menu", "menulist", "syncsettings");
            _windowService.ShowSettingsWindow(SettingsViewModel.SettingsPageIndex.SyncSetting);
        }

        /// <summary>
        /// Command to pause synchronization.
        /// </summary>
        [RelayCommand]
        private void PauseSynchronization()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _loggerService?.NLOGEvent("menu", "menulist", "pausesync");
            // Once the pause request is sent, the state and menu change right away, without
            // waiting for a status message from the engine. Resume then becomes the only enabled
            // sync item in the menu.
            _pipeService.PauseSync();

            //Clean Sync UI if pause sync
            UpdateTotalSyncStatus(SyncStatusTotal.Paused, _syncFailConflictCount);
            UpdateMenuItemByName(Properties.Resources.IDS_PAUSE_SYNC, false, Visibility.Collapsed);
            UpdateMenuItemByName(Properties.Resources.IDS_SYNC_NEWUI_CELL_STICKER_RESUME, true);
        }

        /// <summary>
        /// Command to resume synchronization.
        /// </summary>
        [RelayCommand]
        private void ResumeSynchronization()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _loggerService?.NLOGEvent("menu", "menulist", "restartsync");
            _pipeService.ResumeSync();

            //Clean Sync UI if pause sync
            UpdateTotalSyncStatus(SyncStatusTotal.Syncing, _syncFailConflictCount);
            UpdateMenuItemByName(Properties.Resources.IDS_PAUSE_SYNC, true);
            UpdateMenuItemByName(Properties.Resources.IDS_SYNC_NEWUI_CELL_STICKER_RESUME, false, Visibility.Collapsed);
        }

        /// <summary>
        /// Command to open the notice.
        /// </summary>
        [RelayCommand]
        private void OpenNotice()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _loggerService?.NLOGEvent("menu", "menulist", "noti");
            _pipeService.OpenNoticeDialog();
        }

        /// <summary>
        /// Command to open the help center.
        /// </summary>
        [RelayCommand]
        private void OpenHelpCenter()
        {
            _loggerService?.NLOGEvent("menu", "menulist", "help");
            var helpUrl = GetHelpUrl();
            var processStartInfo = new ProcessStartInfo()
            {
                FileName = helpUrl,
                UseShellExecute = true
            };
            Process.Start(processStartInfo);
        }

        /// <summary>
        /// Gets the URL of the help article.
        /// </summary>
        /// <returns>The URL of the help article.</returns>
        private string GetHelpUrl()
        {
            string language = AppConfig.AppLanguageCode;
            var baseUrl = language switch
            {
                "ko-KR" => "https://help.example/ko/",
                "ja-JP" => "https://help.example/ja/",
                "zh-CN" => "https://help.example/en/",
                "zh-TW" => "https://help.example/en/",
                "en-US" => "https://help.example/en/",
                _ => "https://help.example/en/"
            };

            return baseUrl;
        }

        /// <summary>
        /// Command to open the version information.
        /// </summary>
        [RelayCommand]
        private void OpenVersionInformation()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _loggerService?.NLOGEvent("menu", "menulist", "version");
            _windowService.ShowSettingsWindow(SettingsViewModel.SettingsPageIndex.Information);
        }

        /// <summary>
        /// Command to logout.
        /// </summary>
        [RelayCommand]
        private void Logout()
        {
            _loggerService?.NLOGEvent("menu", "menulist", "logout");
            _pipeService.Logout();
            // Logout clears the local state after the request is sent, so the tray shows an empty
            // Done view until the next account is loaded.
            Reset();
        }

        /// <summary>
        /// Command to quit the program.
        /// </summary>
        [RelayCommand]
        private void QuitProgram()
        {
            _loggerService?.NLOGEvent("menu", "menulist", "quit");
            _pipeService.QuitProgram();
        }

        /// <summary>
        /// Command to open the test GUI window.
        /// </summary>
        [RelayCommand]
        private void OpenTestGUIWindow()
        {
            _windowService.ShowGuiTestWindow();
        }

        /// <summary>
        /// Command to process the total sync button.
        /// </summary>
        [RelayCommand]
        private void ProcTotalSyncButton()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            switch (TotalSyncStatus)
            {
                case SyncStatusTotal.Syncing:
                    // The button follows the current state. Syncing pauses and Paused resumes.
                    // Done with failures or conflicts opens the error window. In every other case
                    // it does nothing.
                    PauseSynchronization();
                    break;
                case SyncStatusTotal.Paused:
                    ResumeSynchronization();
                    break;
                case SyncStatusTotal.Done:
                    // Pause and Resume check the access policy again on their own. The check here
                    // still stops the error window from opening when access is refused.
                    if (_syncFailConflictCount > 0)
                    {
                        _loggerService?.NLOGEvent("tray", "sync", "syncfailed");
                        _windowService.ShowSyncErrorWindow();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Command to open the sync item folder.
        /// </summary>
        /// <param name="item">The sync item.</param>
        [RelayCommand]
        private void OpenSyncItemFolder(SyncItemModel item)
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            var path = item.FullPath;
            // For a file, its containing folder is opened. A directory row opens the directory
            // itself.
            if (!item.IsDirectory)
            {
                path = Path.GetDirectoryName(item.FullPath);
            }

            // The rename handling can leave a row pointing at a path that no longer exists. In
            // that case the user gets an alert instead of a failed process start.
            if (Directory.Exists(path))
            {
                var processStartInfo = new ProcessStartInfo()
                {
                    FileName = path,
                    UseShellExecute = true,
                    Verb = "open"
                };

                Process.Start(processStartInfo);
            }
            else
            {
                _loggerService?.Warning("Directory does not exist: " + path);
                _dialogService?.Alert(Properties.Resources.alert_wrong_path);
            }
        }

        /// <summary>
        /// Command to goto PersonalInfo Settings(2.4.15).
        /// </summary>
        [RelayCommand]
        private void GotoPersonalInfoSettingsFromProfile()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _loggerService?.NLOGEvent("tray", "profile", "loginprofile");
            _pipeService.GotoContact();
        }

        /// <summary>
        /// Command to goto PersonalInfo Settings(2.4.15).
        /// </summary>
        [RelayCommand]
        private void GotoPersonalInfoSettings()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _loggerService?.NLOGEvent("tray", "profile", "loginprofileid");

            _pipeService.GotoContact();
        }

        /// <summary>
        /// Command to go to the explorer.
        /// </summary>
        [RelayCommand]
        private async Task GotoExplorer()
        {
            if (_conditionalAccess?.CheckConditionalAccessPolicy() == false)
            {
                return;
            }

            _loggerService?.NLOGEvent("tray", "tabmenu", "openexp");

            // Another recipient may handle the request. A true response means it was handled, so
            // the drive is not also opened here. With no response, or a false one, navigation goes
            // on.
            var msg = WeakReferenceMessenger.Default.Send(new GotoExplorerMessage(this));
            if (msg.HasReceivedResponse)
            {
                if (msg.Response)
                {
                    return;
                }
            }

            await _navigateService.NavigateDriveToExplorer(AccountData.DriveLetter, _windowService?.GetSettingWindow());
        }

        /// <summary>
        /// Command to go to the web.
        /// </summary>
        [RelayCommand]
        private void GotoWeb()
        {
            _loggerService?.NLOGEvent("tray", "tabmenu", "openweb");
            _pipeService.GotoWeb();
        }

        /// <summary>
        /// Command to go to the trash.
        /// </summary>
        [RelayCommand]
        private void GotoTrash()
        {
            _loggerService?.NLOGEvent("tray", "tabmenu", "opentrash");
            _pipeService.GotoRecycle();
        }

        /// <summary>
        /// Collection of context menu items.
        /// </summary>
        public ObservableCollection<MenuItem> ContextMenuList { get; set; }

        /// <summary>
        /// Private field to store the number of sync fail and conflict items.
        /// </summary>
        private int _syncFailConflictCount;

        /// <summary>
        /// Dictionary to store menu items by their headers.
        /// </summary>
        private Dictionary<string, MenuItem> _menuItems;

        /// <summary>
        /// Gets a value indicating whether there are any sync fail or conflict items.
        /// </summary>
        public bool HasSyncFailConflict
        {
            get
            {
                return TotalSyncStatus == SyncStatusTotal.Done && _syncFailConflictCount > 0;
            }
        }

        /// <summary>
        /// Property to store the total sync status.
        /// </summary>
        [ObservableProperty]
        private SyncStatusTotal totalSyncStatus;

        /// <summary>
        /// Property to store the new total button string taken from UpdateStatusTotal.
        /// </summary>
        [ObservableProperty]
        private string procTotalSyncButtonString = string.Empty;

        /// <summary>
        /// Property to store the new total button visibility taken from UpdateStatusTotal.
        /// </summary>
        [ObservableProperty]
        private Visibility procTotalSyncButtonVis = Visibility.Hidden;

        /// <summary>
        /// Private field to store the previous value of IsSyncing.
        /// </summary>
        private bool _prevIsSyncing;

        /// <summary>
        /// Gets the pipe service for tray home operations.
        /// </summary>
        private ITrayHomePipeService _pipeService => Ioc.Default.GetRequiredService<ITrayHomePipeService>();

        /// <summary>
        /// Gets the conditional access policy view model.
        /// </summary>
        private ConditionalAccessPolicyViewModel _conditionalAccess => Ioc.Default.GetRequiredService<ConditionalAccessPolicyViewModel>();

        /// <summary>
        /// Constructor for the TrayWindowMainControlViewModel class.
        /// </summary>
        public TrayWindowMainControlViewModel()
        {
            WeakReferenceMessenger.Default.Register<SyncItemModel>(this, OnSyncItemReceived);
            WeakReferenceMessenger.Default.Register<SyncStatusModel>(this, OnSyncStatusReceived);
            WeakReferenceMessenger.Default.Register<SyncProgressModel>(this, OnSyncProgressReceived);
            WeakReferenceMessenger.Default.Register<DeleteFailConflictItemModel>(this, OnSyncFailAndConflictItemDeleted);
            WeakReferenceMessenger.Default.Register<TraySettingContextMenuModel>(this, OnTraySettingContextMenuUpdated);
            WeakReferenceMessenger.Default.Register<NetworkModel>(this, OnNetworkChanged);

            // Every add, remove, move or clear on the list refreshes the status texts. This
            // includes each Move made while sorting.
            SyncItemList.CollectionChanged += (s, e) => RecomputeStatusTexts();

            _menuItems = new Dictionary<string, MenuItem>();

            ContextMenuList = new ObservableCollection<MenuItem>()
            {
                new()
                {
                    Header = Properties.Resources.ID_TRAY_CONFIGURATION_NDRIVE,
                    Command = new RelayCommand(OpenSettings),
                },
                new()
                {
                    Header = Properties.Resources.IDS_SYNC_TAB_MENU_SYNCSETTING,
                    Command = new RelayCommand(OpenSyncSettings),
                },
                new()
                {
                    Header = Properties.Resources.IDS_PAUSE_SYNC,
                    Command = new RelayCommand(PauseSynchronization),
                },
                new()
                {
                    Header = Properties.Resources.IDS_SYNC_NEWUI_CELL_STICKER_RESUME,
                    Command = new RelayCommand(ResumeSynchronization),
                },
                new()
                {
                    Header = Properties.Resources.IDS_TITLE_NOTICE,
                    Command = new RelayCommand(OpenNotice),
                },
                new()
                {
                    Header = Properties.Resources.hybrid_helpcenter,
                    Command = new RelayCommand(OpenHelpCenter),
                },
                new()
                {
                    Header = Properties.Resources.ID_TRAY_VERSIONINFO_NDRIVE,
                    Command = new RelayCommand(OpenVersionInformation),
                },
                new()
                {
                    Header = Properties.Resources.ID_TRAY_LOGOUT_NDRIVE,
                    Command = new RelayCommand(Logout),
                },
                new()
                {
                    Header = Properties.Resources.LW_systray_menu_quitexp,
                    Command = new RelayCommand(QuitProgram),
                }
            };

            if (AppConfig.IsTestMenuOn)
            {
                // Each Insert(0) pushes the earlier ones down, so the test items end up in the
                // menu in reverse order of these calls.
                ContextMenuList.Insert(0, new()
                {
                    Header = "[Old] Setting",
                    Command = new RelayCommand(OpenSettingsOld)
                });
                ContextMenuList.Insert(0, new()
                {
                    Header = "[테스트] 일반 테스트",
                    Command = new RelayCommand(() => _pipeService.OpenGeneralTestDialog()),
                });
                ContextMenuList.Insert(0, new()
                {
                    Header = "[테스트] 오류 보고",
                    Command = new RelayCommand(() => _pipeService.ReportError()),
                });
                ContextMenuList.Insert(0, new()
                {
                    Header = "[테스트] 성능측정",
                    Command = new RelayCommand(() => _pipeService.LogPerformance()),
                });
                ContextMenuList.Insert(0, new()
                {
                    Header = "[테스트] GUI",
                    Command = new RelayCommand(OpenTestGUIWindow),
                });
                ContextMenuList.Insert(0, new()
                {
                    Header = "[테스트] Explorer",
                    Command = new RelayCommand(() => _pipeService.OpenPCExplorerDialog()),
                });
            }

            // The menu items are looked up by their header text. If two headers are the same, the
            // later item replaces the earlier one in the lookup.
            foreach (var item in ContextMenuList)
            {
                if (item is MenuItem menuItem && menuItem.Header is string header)
                {
                    _menuItems[header] = menuItem;
                }
            }

            // At startup Pause is shown but disabled and Resume is hidden, until a context-menu
            // update turns Pause on.
            UpdateMenuItemByName(Properties.Resources.IDS_PAUSE_SYNC, false, Visibility.Visible);
            UpdateMenuItemByName(Properties.Resources.IDS_SYNC_NEWUI_CELL_STICKER_RESUME, false, Visibility.Collapsed);
        }

        /// <summary>
        /// Updates the profile image and other account-related properties.
        /// </summary>
        /// <param name="account">The account data model.</param>
        internal void UpdateAccountData(AccountDataModel account)
        {
            // Assign AccountData ViewModel
            AccountData = account;
            // A new account starts with no failures and an empty list, so no rows from an earlier
            // account stay on screen.
            _syncFailConflictCount = 0;
            SyncItemList.Clear();

            // An empty profile URL goes straight to the default image with no request.
            if (AccountData.Profile != string.Empty)
            {
                // Profile Image
                using var request = new HttpRequestMessage(HttpMethod.Get, AccountData.Profile);
                // The account cookie is sent with the request, so the image request carries the
                // account's cookie.
                request.Headers.Add("Cookie", AccountData.Cookie);

                using (var client = new HttpClient())
                {
                    try
                    {
                        // This is a synchronous send, so the caller's thread waits until the image
                        // has downloaded.
                        using var response = client.Send(request);
                        response.EnsureSuccessStatusCode();

                        var tempImage = new BitmapImage();
                        tempImage.BeginInit();
                        // OnLoad reads the whole stream during EndInit, so the image does not
                        // depend on the response stream afterwards.
                        tempImage.CacheOption = BitmapCacheOption.OnLoad;
                        tempImage.StreamSource = response.Content.ReadAsStream();
                        tempImage.EndInit();

                        ProfileImage = tempImage;
                    }
                    catch (Exception e)
                    {
                        _loggerService?.Error(e.Message);

                        // Set default Image
                        ProfileImage = new BitmapImage(new Uri("pack://application:,,,/../Images/common_default_profile.png"));
                    }
                }
            }
            else
            {
                // Set default Image
                ProfileImage = new BitmapImage(new Uri("pack://application:,,,/../Images/common_default_profile.png"));
            }

            // Views bound to "Email" are told to read it again.
            OnPropertyChanged("Email");
        }

        /// <summary>
        /// 로그인시 models 갱신.
        /// </summary>
        /// <param name="tray"></param>
        public void Refresh(TrayWindowModel tray)
        {
            _loggerService?.Trace("TrayWindowMainControlViewModel.Refresh()");
        }

        /// <summary>
        /// Handles the received SyncItemModel message.
        /// </summary>
        /// <param name="recipient">The recipient object.</param>
        /// <param name="sync">The sync item model.</param>
        internal void OnSyncItemReceived(object recipient, SyncItemModel sync)
        {
            // Messages may come from any thread. The list and the bound properties are changed
            // only on the UI dispatcher. BeginInvoke queues the work and returns without waiting.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Paths are matched case-insensitively, so a path that differs only in letter case
                // replaces the existing row instead of adding a second one.
                var existingItem = SyncItemList.FirstOrDefault(s => s.FullPath.Equals(sync.FullPath, StringComparison.OrdinalIgnoreCase));

                if (existingItem is not null)
                {
                    // An update-only Pending message never replaces an existing row. A late
                    // Pending message would otherwise move a row that has gone further back to
                    // Pending.
                    if (sync.UpdateOnly == true && sync.SyncStatus == SyncStatus.Pending)
                    {
                        _loggerService?.Trace("Skip sync item update which status is pending");
                        return;
                    }
                    else if (sync.UpdateOnly == true && existingItem.SyncStatus < SyncStatus.PendingUpload)
                    {
                        _loggerService?.Trace($"Skip sync item update, pre sync status: {existingItem.SyncStatus}");
                        return;
                    }
                    else if (!existingItem.CanTransitionTo(sync.SyncStatus))
                    {
                        _loggerService?.Trace($"Skip invalid state transition: {existingItem.SyncStatus} ({existingItem.Phase}) -> {sync.SyncStatus} ({sync.SyncStatus.ToPhase()})");
                        return;
                    }

                    // An accepted update swaps in the new instance at the top instead of changing
                    // the old one, so the row's data and its PropertyChanged handler come from the
                    // new model.
                    SyncItemList.Remove(existingItem);
                    SyncItemList.Insert(0, sync);
                    RegisterPropertyChangeHandler(sync);
                }
                else if (sync.UpdateOnly)
                {
                    _loggerService?.Trace("Skip sync item update, update only but can not find in list");
                }
                else
                {
                    // Only a brand-new row turns IsSyncing on. _prevIsSyncing is also set so that
                    // a later network restore brings back true.
                    IsSyncing = true;
                    _prevIsSyncing = IsSyncing;
                    SyncItemList.Insert(0, sync);
                    RegisterPropertyChangeHandler(sync);
                }

                //리스트 뷰에 너무 많은 항목이 나타나면 프로그램 뻑나는 현상 방지
                if (SyncItemList.Count > MAX_SYNC_ITEM_LIST_COUNT)
                {
                    SyncItemList.RemoveAt(SyncItemList.Count - 1);
                }

                if (sync.IsDirectory)
                {
                    // A directory whose OldPath differs from its FullPath has been renamed or
                    // moved. The listed rows under the old folder are pointed at the new location.
                    if (sync.OldPath != string.Empty && sync.OldPath != sync.FullPath)
                    {
                        var parentDir = sync.OldPath;

                        // A trailing separator keeps siblings out of the match. With OldPath
                        // "C:\A" the prefix becomes "C:\A\", so "C:\AB\x" is not changed.
                        if (!parentDir.EndsWith(Path.DirectorySeparatorChar))
                        {
                            parentDir += Path.DirectorySeparatorChar;
                        }

                        var oldChilds = SyncItemList.Where(s => s.FullPath.StartsWith(parentDir, StringComparison.OrdinalIgnoreCase));

                        foreach (var oldChild in oldChilds)
                        {
                            // Replace rewrites every occurrence of OldPath in the child path,
                            // ignoring case. For example, "C:\A\f.txt" with a rename from "C:\A"
                            // to "C:\B" becomes "C:\B\f.txt".
                            oldChild.FullPath = oldChild.FullPath.Replace(sync.OldPath, sync.FullPath, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }

                // The sort runs last, so rows inserted at index 0 end up in Priority order.
                SortSyncItemList();
            }));
        }

        /// <summary>
        /// Handles the received SyncStatusModel message.
        /// </summary>
        /// <param name="recipient">The recipient object.</param>
        /// <param name="sync">The sync status model.</param>
        internal void OnSyncStatusReceived(object recipient, SyncStatusModel sync)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The engine's count replaces any local count, including one lowered earlier by
                // delete messages.
                _syncFailConflictCount = sync.FailAndConflictCount;
                UpdateTotalSyncStatus(sync.Status, _syncFailConflictCount);

                // Done and Paused clear the remaining-item count so that a stale number cannot
                // keep the progress counter showing. A later progress message sets it again.
                if (sync.Status == SyncStatusTotal.Done || sync.Status == SyncStatusTotal.Paused)
                {
                    _currentRemaining = 0;
                }

                RecomputeStatusTexts();
            }));
        }

        /// <summary>
        /// Handles the received SyncProgressModel message - recomputes the bottom progress counter.
        /// </summary>
        /// <param name="recipient">The recipient object.</param>
        /// <param name="progress">The progress snapshot from the engine.</param>
        internal void OnSyncProgressReceived(object recipient, SyncProgressModel progress)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The result is clamped at 0 in case CompletedCount is larger than TotalCount. For
                // example, Total 10 and Completed 12 gives 0, not -2.
                _currentRemaining = Math.Max(0, progress.TotalCount - progress.CompletedCount);
                RecomputeStatusTexts();
            }));
        }

        /// <summary>
        /// Recomputes the bottom status texts (status text, progress count, center guide) based on
        /// current TotalSyncStatus, SyncItemList, _syncFailConflictCount. Called whenever any of
        /// those inputs change.
        /// </summary>
        private void RecomputeStatusTexts()
        {
            // Network-fail first
            if (_networkDisconnected)
            {
                SyncStatusBarVisibility = Visibility.Collapsed;
                ClearSyncProgressCount();
                CenterGuideText = Properties.Resources.SYSTRAY_PAGE_NETWORKS_DISCONNECT;
                CenterGuideVisibility = Visibility.Visible;
                return;
            }

            // "Ready" means Syncing with nothing remaining. "Sync" means Syncing with at least one
            // item remaining. Outside Syncing, both are false.
            var engineIsSyncing = TotalSyncStatus == SyncStatusTotal.Syncing;
            var engineSaysReady = engineIsSyncing && _currentRemaining == 0;
            var engineSaysSync = engineIsSyncing && _currentRemaining > 0;
            var hasItems = SyncItemList.Count > 0;

            SyncStatusBarVisibility = Visibility.Visible;

            // Status text (SYSTRAY_STATUS_READY / _SYNC / _STOP / _DONE / _UPTODATE)
            var statusText = TotalSyncStatus switch
            {
                SyncStatusTotal.Syncing => engineSaysReady ? Properties.Resources.SYSTRAY_STATUS_READY : Properties.Resources.SYSTRAY_STATUS_SYNC,
                SyncStatusTotal.Paused => Properties.Resources.SYSTRAY_STATUS_STOP,
                SyncStatusTotal.Done => hasItems && _syncFailConflictCount == 0 ? Properties.Resources.SYSTRAY_STATUS_DONE : Properties.Resources.SYSTRAY_STATUS_UPTODATE,
                _ => Properties.Resources.SYSTRAY_STATUS_UPTODATE,
            };
            MainStatusText = statusText;

            // Progress count: split the localized "Syncing {0} items" template into
            // prefix / number / suffix parts.
            if (engineSaysSync)
            {
                // Locate the numeric placeholder; without one the whole template becomes the suffix.
                var template = Properties.Resources.SYSTRAY_STATUS_SYNC_COUNT;
                // The template is split so the view can style the number apart from the words. For
                // example, "Syncing {0} items" with 1234 remaining gives "Syncing ", "1,234" and "
                // items".
                var placeholderIndex = template.IndexOf("{0}");
                if (placeholderIndex >= 0)
                {
                    SyncProgressPrefixText = template.Substring(0, placeholderIndex);
                    SyncProgressSuffixText = template.Substring(placeholderIndex + "{0}".Length);
                }
                else
                {
                    SyncProgressPrefixText = string.Empty;
                    SyncProgressSuffixText = template;
                }

                // "N0" adds group separators for the current culture and no decimals.
                SyncProgressNumberText = _currentRemaining.ToString("N0");
                SyncProgressVisibility = Visibility.Visible;
            }
            else
            {
                ClearSyncProgressCount();
            }

            // Center guide: only displayed when the list is empty. Distinguish between
            // SYNCREADY/SYNCWAITING (engine syncing but no remaining work) and the plain
            // latest-up-to-date guide.
            if (!hasItems)
            {
                string guideText;
                switch (TotalSyncStatus)
                {
                    case SyncStatusTotal.Syncing:
                        guideText = engineSaysReady
                            ? Properties.Resources.SYSTRAY_WINDOW_GUIDE_SYNCREADY
                            : Properties.Resources.SYSTRAY_WINDOW_GUIDE_SYNCWAITING;
                        break;
                    case SyncStatusTotal.Paused:
                        guideText = Properties.Resources.SYSTRAY_WINDOW_GUIDE_SYNC_STOP;
                        break;
                    default:
                        guideText = Properties.Resources.SYSTRAY_WINDOW_GUIDE_LATEST;
                        break;
                }

                CenterGuideText = guideText;
                CenterGuideVisibility = Visibility.Visible;
            }
            else
            {
                CenterGuideVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears the bottom-right 'Syncing N files' count so the left status text reads cleanly.
        /// </summary>
        private void ClearSyncProgressCount()
        {
            SyncProgressPrefixText = string.Empty;
            SyncProgressNumberText = string.Empty;
            SyncProgressSuffixText = string.Empty;
            SyncProgressVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the event when a DeleteFailConflictItemModel message is received.
        /// </summary>
        /// <param name="recipient">The recipient object.</param>
        /// <param name="message">The DeleteFailConflictItemModel message containing information about the deleted item.</param>
        internal void OnSyncFailAndConflictItemDeleted(object recipient, DeleteFailConflictItemModel message)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _loggerService?.Trace($"OnSyncFailAndConflictItemDeleted: {_syncFailConflictCount} - {message.DeleteCount}");

                // The count goes down by the number of deleted items. The result is not clamped,
                // so a DeleteCount larger than the current count gives a negative value. That
                // value then counts as "no failures" in the checks below, because they test > 0.
                _syncFailConflictCount -= message.DeleteCount;
                UpdateTotalSyncStatus(TotalSyncStatus, _syncFailConflictCount);
            }));
        }

        /// <summary>
        /// Updates the total sync status and related UI properties.
        /// </summary>
        /// <param name="status">The new sync status.</param>
        /// <param name="syncFailAndConflictCount">The number of sync fail and conflict items.</param>
        internal void UpdateTotalSyncStatus(SyncStatusTotal status, int syncFailAndConflictCount)
        {
            _loggerService?.Trace($"UpdateTotalSyncStatus: {status} / {syncFailAndConflictCount}");

            _syncFailConflictCount = syncFailAndConflictCount;

            // Fail is shown as Done. The failure is reported through the fail/conflict count on
            // the button instead of as a separate state.
            if (status == SyncStatusTotal.Fail)
            {
                status = SyncStatusTotal.Done;
            }

            TotalSyncStatus = status;

            // The first Syncing state after Done or Paused starts a new session, and every listed
            // row resets its per-session state once. _isSyncSessionEnded makes sure repeated
            // Syncing messages do not reset the rows again.
            if (TotalSyncStatus == SyncStatusTotal.Syncing && _isSyncSessionEnded)
            {
                _isSyncSessionEnded = false;
                foreach (var item in SyncItemList)
                {
                    item.ResetForNewSession();
                }
            }

            if (TotalSyncStatus == SyncStatusTotal.Done || TotalSyncStatus == SyncStatusTotal.Paused)
            {
                _isSyncSessionEnded = true;
            }

            if (TotalSyncStatus == SyncStatusTotal.Done)
            {
                if (syncFailAndConflictCount > 0)
                {
                    // The displayed count is capped. Values above 99999 show "99,999+" in place of
                    // the %s token. Smaller values use "N0", so 1500 shows as "1,500".
                    if (syncFailAndConflictCount > 99999)
                    {
                        ProcTotalSyncButtonString = Properties.Resources.SYSTRAY_STATUS_FAIL_CRASH_COUNT.Replace("%s", "99,999+");
                    }
                    else
                    {
                        ProcTotalSyncButtonString = Properties.Resources.SYSTRAY_STATUS_FAIL_CRASH_COUNT.Replace("%s", syncFailAndConflictCount.ToString("N0"));
                    }

                    ProcTotalSyncButtonVis = Visibility.Visible;
                }
                else
                {
                    ProcTotalSyncButtonString = string.Empty;
                    ProcTotalSyncButtonVis = Visibility.Hidden;
                }
            }
            else if (TotalSyncStatus == SyncStatusTotal.Syncing)
            {
                ProcTotalSyncButtonString = Properties.Resources.SYSTRAY_STATUS_STOP_BT;
                ProcTotalSyncButtonVis = Visibility.Visible;
            }
            else if (TotalSyncStatus == SyncStatusTotal.Paused)
            {
                ProcTotalSyncButtonString = Properties.Resources.SYSTRAY_STATUS_PROGRESS_BT;
                ProcTotalSyncButtonVis = Visibility.Visible;
            }

            // HasSyncFailConflict is computed from other members, so its change is raised by hand
            // after they are updated.
            OnPropertyChanged("HasSyncFailConflict");

            RecomputeStatusTexts();
        }

        /// <summary>
        /// Updates the menu item by name.
        /// </summary>
        /// <param name="key">The key of the menu item.</param>
        /// <param name="isEnabled">Indicates whether the menu item is enabled or not.</param>
        /// <param name="visibility">The visibility of the menu item.</param>
        private void UpdateMenuItemByName(string key, bool isEnabled, Visibility visibility = Visibility.Visible)
        {
            // Headers that are not registered are ignored. This happens when a resource string is
            // not one of the menu headers.
            if (!_menuItems.ContainsKey(key))
            {
                return;
            }

            _menuItems[key].IsEnabled = isEnabled;
            _menuItems[key].Visibility = visibility;

            // Disabled items are also drawn at half opacity.
            _menuItems[key].Opacity = isEnabled ? 1 : 0.5;
        }

        /// <summary>
        /// Refreshes the context menu for the tray setting.
        /// </summary>
        public void RefreshContextMenu()
        {
            _pipeService.RefreshTraySettingContextMenu();
        }

        /// <summary>
        /// Handles the updated TraySettingContextMenuModel.
        /// </summary>
        /// <param name="recipient">The recipient object.</param>
        /// <param name="model">The updated TraySettingContextMenuModel.</param>
        internal void OnTraySettingContextMenuUpdated(object recipient, TraySettingContextMenuModel model)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A stopped sync shows only Resume. While running, Pause is visible but disabled
                // when there is no active sync folder. In both running cases Resume is hidden.
                if (model.IsSyncStop)
                {
                    UpdateMenuItemByName(Properties.Resources.IDS_PAUSE_SYNC, false, Visibility.Collapsed);
                    UpdateMenuItemByName(Properties.Resources.IDS_SYNC_NEWUI_CELL_STICKER_RESUME, true);
                }
                else
                {
                    if (!model.HaveActiveSyncFolder)
                    {
                        UpdateMenuItemByName(Properties.Resources.IDS_PAUSE_SYNC, false);
                        UpdateMenuItemByName(Properties.Resources.IDS_SYNC_NEWUI_CELL_STICKER_RESUME, false, Visibility.Collapsed);
                    }
                    else
                    {
                        UpdateMenuItemByName(Properties.Resources.IDS_PAUSE_SYNC, true);
                        UpdateMenuItemByName(Properties.Resources.IDS_SYNC_NEWUI_CELL_STICKER_RESUME, false, Visibility.Collapsed);
                    }
                }
            }));
        }

        /// <summary>
        /// Handles the event when the network connectivity changes.
        /// </summary>
        /// <param name="recipient">The recipient object.</param>
        /// <param name="model">The network model containing the network status.</param>
        internal void OnNetworkChanged(object recipient, NetworkModel model)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // On disconnect the current IsSyncing value is saved and then cleared; a repeated
                // disconnect keeps the value saved by the first. On reconnect the saved value is
                // restored.
                if (model.NetworkStatus == false)
                {
                    if (!_networkDisconnected)
                    {
                        _prevIsSyncing = IsSyncing;
                    }
                    _networkDisconnected = true;
                    IsSyncing = false;
                }
                else
                {
                    _networkDisconnected = false;
                    IsSyncing = _prevIsSyncing;
                }

                RecomputeStatusTexts();
            }));
        }

        /// <summary>
        /// Resets the view model to its initial state.
        /// </summary>
        private void Reset()
        {
            _syncFailConflictCount = 0;
            _prevIsSyncing = false;
            _currentRemaining = 0;
            _networkDisconnected = false;

            SyncItemList.Clear();
            ProfileImage = null;
            IsSyncing = false;

            ProcTotalSyncButtonString = string.Empty;
            ProcTotalSyncButtonVis = Visibility.Hidden;

            // After a reset the state is Done with an ended session, so the next Syncing state
            // resets the rows as a new session.
            TotalSyncStatus = SyncStatusTotal.Done;

            _isSyncSessionEnded = true;
            RecomputeStatusTexts();
        }

        private bool _isSyncSessionEnded = true;


        /// <summary>
        /// Sorts the SyncItemList based on the Priority property of each item.
        /// </summary>
        private void SortSyncItemList()
        {
            // OrderBy is a stable sort, so rows with the same Priority keep their current order,
            // with newer rows first.
            var sorted = SyncItemList.OrderBy(item => item.Priority).ToList();

            for (int i = 0; i < sorted.Count; i++)
            {
                // Only rows that are out of place are moved, so each move raises one collection
                // change instead of the whole list being rebuilt.
                if (!SyncItemList[i].Equals(sorted[i]))
                {
                    SyncItemList.Move(SyncItemList.IndexOf(sorted[i]), i);
                }
            }
        }

        private void RegisterPropertyChangeHandler(SyncItemModel item)
        {
            // The handler is never removed. It stays attached to the item after the item leaves
            // the list. The sort it starts is queued on the dispatcher, because the item may
            // change on another thread.
            item.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(item.SyncStatus))
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SortSyncItemList();
                    }));
                }
            };
        }
    }
}
