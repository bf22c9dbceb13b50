/*
 * Fills an information settings page with the user id, machine name, OS, app version, C: drive and
 * cloud drive capacity, and upgrade availability, and offers commands that act on it. Refresh is
 * the entry point: it sets the quick values directly and starts background tasks for cloud
 * capacity, local disk and upgrade status. Each task posts its results to the UI dispatcher and
 * then clears its own Loading flag, and that flag also blocks overlapping runs. The login state
 * arrives by message and decides what the copy command puts on the clipboard. The other commands
 * open the send-log window, start an upgrade, show the bundled license in Notepad and open the
 * drive settings page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen;
using StorageService.UICore.Models;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using StorageService.UICore.Properties;
using System.Windows.Threading;

namespace StorageService.UICore.ViewModels.Settings
{
    public partial class InfoSettingViewModel : BaseViewModel
    {
        #region Services
        /// <summary>
        /// Each of these properties resolves its service from the default Ioc container on every
        /// access instead of caching it, and GetRequiredService throws if the service is not
        /// registered.
        /// </summary>
        private IWindowService _windowService => CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<IWindowService>();
        private CalriRen.NLogger.ILoggerService _loggerService => CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<CalriRen.NLogger.ILoggerService>();
        private IDialogService _dialogService => CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<IDialogService>();
        private ISettingPipeService _pipeService => CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<ISettingPipeService>();
        #endregion
        /// <summary>
        /// The starting login state comes from the app state passed in, and later changes arrive
        /// through the LoginStatus message. Weak registration means the messenger does not keep
        /// this view model alive.
        /// </summary>
        public InfoSettingViewModel(AppStateModel appState)
        {
            IsDriveLogin = appState.IsLogin;
            WeakReferenceMessenger.Default.Register<LoginStatus>(this, HandleLoginStatusReceived);
            // The engine's getUpgradeStatus push is applied as the answer to GetUpgradeInfo's query.
            WeakReferenceMessenger.Default.Register<global::Models.InfoSettingModel>(this, (_, message) => ApplyUpgradeStatus(message.UpgradeStatus));
        }

        /// <summary>
        /// The message can arrive on any thread, so the bound IsDriveLogin is changed on the UI
        /// dispatcher.
        /// </summary>
        private void HandleLoginStatusReceived(object recipient, LoginStatus message)
        {
            Application.Current.Dispatcher.BeginInvoke(() => { IsDriveLogin = message.IsLogin; });
        }

        #region 1.Copy
        /// <summary>
        /// The labels are read once from resources and are used only as prefixes in the copied
        /// text. Each [ObservableProperty] field gets a generated PascalCase property that raises
        /// change notifications for binding.
        /// </summary>
        private string userIdLabel = Resources.hybrid_info_info;
        [ObservableProperty]
        private string userIdTextbox = "-";
        
        private string pcNameLabel = Resources.hybrid_info_pcname;
        [ObservableProperty]
        private string pcNameTextbox = System.Environment.MachineName;
        
        private string osInfoLabel = Resources.hybrid_info_osinfo;
        [ObservableProperty]
        private string osInfoTextbox = string.Empty;

        private string deviceIdLabel = Resources.hybrid_info_deviceid;
        [ObservableProperty]
        private string deviceIdTextbox = string.Empty;

        private string versionLabel = Resources.hybrid_info_version;
        [ObservableProperty]
        private string versionTextbox = string.Empty;

        /// <summary>
        /// Starts with the no-update text, and ApplyUpgradeStatus switches between this and the
        /// has-update text.
        /// </summary>
        [ObservableProperty]
        private string updateStatusTextbox = Resources.IDS_NOTICE_VERSION;

        // 디스크 정보
        private string diskTitle = Resources.hybrid_info_diskinfo;

        // 원격 디스크 정보
        private string driveLabel = Resources.hybrid_info_mydriveinfo;
        [ObservableProperty]
        private string totalDriveTextbox = string.Empty;
        [ObservableProperty]
        private string availableDriveTextbox = string.Empty;
        [ObservableProperty]
        private string usedDriveTextbox = string.Empty;
        [ObservableProperty]
        private string driveTextbox = string.Empty;
        /// <summary>
        /// Set from the cloud reply. When it is false, the copied text leaves out the drive
        /// capacity line.
        /// </summary>
        [ObservableProperty]
        private bool usePrivateDrive = true;

        // 내 PC 디스크
        private string pcInfoLabel = Resources.hybrid_info_mypcinfo;
        [ObservableProperty]
        private string totalPcInfoTextbox = string.Empty;
        [ObservableProperty]
        private string availablePcInfoTextbox = string.Empty;
        [ObservableProperty]
        private string pcInfoTextbox = string.Empty;

        [ObservableProperty]
        private bool upgradeButtonStatus;

        /// <summary>
        /// Each Loading flag guards one background refresh. It is set before the task starts and
        /// cleared on the UI thread after the results are applied, and a call that finds it set
        /// returns at once.
        /// </summary>
        [ObservableProperty]
        private bool loadingUpgradeStatus;

        [ObservableProperty]
        private bool loadingCloudStorageInfo;
        [ObservableProperty]
        private bool loadingLocalStorageInfo;

        [ObservableProperty]
        private bool isDriveLogin;

        /// <summary>
        /// Reset to false on each cloud refresh. GetDalsaNixCapacityInfo reads it to choose which
        /// drive fields to join.
        /// </summary>
        private bool _isUnlimitedCapacityUser;

        /// <summary>
        /// The clipboard is written synchronously, then the confirmation alert is queued on the
        /// dispatcher with the settings window as its owner.
        /// </summary>
        [RelayCommand]
        private void CopyInformation()
        {
            _loggerService.NLOGEvent("info", "copy.btn", "copyinfo");
            Clipboard.SetText(InformationToString());
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                _dialogService.Alert(Resources.hybrid_information_copy, "", _windowService.GetSettingWindow(), true);
            });
        }

        /// <summary>
        /// Writes one "label: value" line per item. When logged in, the output adds the user id, a
        /// disk header, the PC capacity and, if UsePrivateDrive is set, the drive capacity. When
        /// logged out, it has only the PC name, OS and version. The capacity pieces are joined as
        /// they are, so any spacing between them must come from the resource templates.
        /// </summary>
        private string InformationToString()
        {
            StringBuilder strBuilder = new StringBuilder();

            if (IsDriveLogin)
            {
                strBuilder.AppendLine($"{userIdLabel}: {UserIdTextbox}");
                strBuilder.AppendLine($"{pcNameLabel}: {PcNameTextbox}");
                strBuilder.AppendLine($"{osInfoLabel}: {OsInfoTextbox}");
                strBuilder.AppendLine($"{versionLabel}: {VersionTextbox}");
                strBuilder.AppendLine($"{diskTitle}:");
                strBuilder.AppendLine($"{pcInfoLabel}: {TotalPcInfoTextbox}{AvailablePcInfoTextbox}{PcInfoTextbox}");
                if (UsePrivateDrive)
                {
                    strBuilder.AppendLine($"{driveLabel}: {GetDalsaNixCapacityInfo()}");
                }
            }
            else
            {
                strBuilder.AppendLine($"{pcNameLabel}: {PcNameTextbox}");
                strBuilder.AppendLine($"{osInfoLabel}: {OsInfoTextbox}");
                strBuilder.AppendLine($"{versionLabel}: {VersionTextbox}");
            }

            return strBuilder.ToString();
        }
        #endregion

        #region 2.Send log

        /// <summary>
        /// Login is checked on the AppStateModel in the container, not on IsDriveLogin. A
        /// logged-out user gets an alert instead of the send-log window.
        /// </summary>
        [RelayCommand]
        private void Sendlog()
        {
            _loggerService.NLOGEvent("info", "send.btn", "sendloginfo");
            if (CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<AppStateModel>().IsLogin)
                _windowService.ShowSendlogWindow();
            else
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    _dialogService.Alert(Resources.IDS_SEND_LOG_FAIL_LOGOUT, "", _windowService.GetSettingWindow(), true);
                });
        }

        #endregion

        #region Refresh

        /// <summary>
        /// Computed once when the type is initialized, so a version written to the registry later
        /// is not seen until the process restarts.
        /// </summary>
        private static string _inAppVersion = GetInAppVersion();

        private static string GetInAppVersion()
        {
            string inAppVersion = "0.0.0 (build 0)";
            string? version = Microsoft.Win32.Registry.GetValue($@"HKEY_LOCAL_MACHINE\{AppConfig.AppRegistryPath}", "version", string.Empty) as string;
            CalriRen.NLogger.ILoggerService? logger = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<CalriRen.NLogger.ILoggerService>();

            if (version == null)
            {
                logger?.Error($@"Failed to read version from registry: HKEY_LOCAL_MACHINE\{AppConfig.AppRegistryPath}", true);
                return inAppVersion;
            }

            string[] versionNumbers = version.Split('.');

            if (versionNumbers.Length < 4)
            {
                logger?.Error($"Version format is invalid: {version}", true);
                return inAppVersion;
            }

            inAppVersion = $"{versionNumbers[0]}.{versionNumbers[1]}.{versionNumbers[2]} (build {versionNumbers[3]})";

            return inAppVersion;
        }

        // 최신 상태로 갱신해서 보여줌
        public void Refresh()
        {
            #region 1.Copy
            // GetService is used here, so a missing AppStateModel and missing account data both
            // fall back to "-".
            AccountDataModel? accountData = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<AppStateModel>()?.AccountData;
            if (accountData != null)
            {
                UserIdTextbox = accountData.Email;
            }
            else
            {
                UserIdTextbox = "-";
            }

            OsInfoTextbox = GetOSName() + " " + GetOSDisplayVersion();
            VersionTextbox = _inAppVersion;

            // Both storage updates and the upgrade check return as soon as their background task
            // starts, so Refresh ends before their results appear.
            UpdateCloudStorageInfo();

            UpdateLocalStorageInfo();

            // Upgrade status is only asked for when logged in. Otherwise the upgrade UI is reset
            // straight to the no-update state.
            if (CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetRequiredService<AppStateModel>().IsLogin)
                GetUpgradeInfo();
            else
            {
                LoadingUpgradeStatus = false;
                UpgradeButtonStatus = false;
                UpdateStatusTextbox = Resources.IDS_NOTICE_VERSION;
            }
            UpdateFullComputerName();

            #endregion 1.Copy
        }
        #endregion Refresh

        #region Update

        /// <summary>
        /// Skips the call if a query is still pending. The pipe call blocks, so it runs on the
        /// thread pool. Its result goes through ApplyUpgradeStatus, which also handles pushed
        /// InfoSettingModel messages, so either path clears the loading flag.
        /// </summary>
        private void GetUpgradeInfo()
        {
            if (LoadingUpgradeStatus)
                return;

            LoadingUpgradeStatus = true;

            Task.Run(() =>
            {
                bool upgradeStatus = _pipeService.GetUpgradeStatus();

                ApplyUpgradeStatus(upgradeStatus);
            });
        }

        /// <summary>
        /// The work is always dispatched, so this can be called from the pool worker or from a
        /// messenger callback.
        /// </summary>
        private void ApplyUpgradeStatus(bool upgradeStatus)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                UpgradeButtonStatus = upgradeStatus;
                if (UpgradeButtonStatus)
                {
                    UpdateStatusTextbox = Resources.hybrid_info_has_update;
                }
                else
                {
                    UpdateStatusTextbox = Resources.IDS_NOTICE_VERSION;
                }
                LoadingUpgradeStatus = false;
            });
        }

        [RelayCommand]
        private void UpgradeButtonAction()
        {
            _pipeService.UpgradeLastestVersion();
        }

        /// <summary>
        /// Builds of 22000 and above are reported as Windows 11 and lower builds as Windows 10. For
        /// example, CurrentBuild "19045" gives "Windows 10" and "22631" gives "Windows 11".
        /// </summary>
        private string GetOSName()
        {
            int currentBuild = int.Parse(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild", string.Empty) as string);

            if (currentBuild < 22000)
            {
                return "Windows 10";
            }
            return "Windows 11";
        }

        /// <summary>
        /// Returns ReleaseId, except that when ReleaseId reads "2009" the DisplayVersion value is
        /// returned instead. If neither read gives a string, it returns an empty string.
        /// </summary>
        private string GetOSDisplayVersion()
        {
            string? displayVersion = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", string.Empty) as string;
            if (displayVersion == "2009")
            {
                displayVersion = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion", string.Empty) as string;
            }

            return displayVersion ?? string.Empty;
        }

        #endregion

        #region Local Disk Management

        /// <summary>
        /// Only C:\ is checked. The resource template is split at $B$. In the first part, $A$
        /// becomes the total size. In the second part, $C$ becomes the used percentage and $A$ the
        /// total again.
        /// </summary>
        private void UpdateLocalStorageInfo()
        {
            if (LoadingLocalStorageInfo)
                return;

            LoadingLocalStorageInfo = true;

            Task.Run(() =>
            {
                // NKMS-465
                // Check the capacity of 'C:\' drive, drive which must have
                string driveLetter = @"C:\";

                // The size properties are read inside the dispatcher lambda below, so the disk is
                // queried on the UI thread.
                DriveInfo drive = new DriveInfo(driveLetter);
                string pcCapaString = Resources.hybrid_info_mypccapa;
                // The template must contain $B$ so that index 1 exists.
                string[] pcCapaStringSplited = pcCapaString.Split("$B$");

                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    TotalPcInfoTextbox = pcCapaStringSplited[0].Replace("$A$", NCommon.MakeByUnitString(drive.TotalSize, false));
                    AvailablePcInfoTextbox = NCommon.MakeByUnitString(drive.AvailableFreeSpace, false) ?? "";
                    // Used percent = (total - free) / total * 100, formatted "0.#". For example,
                    // 500 GB total with 125 GB free gives 75, shown as "75". A value of 62.55
                    // shows as "62.6".
                    PcInfoTextbox = pcCapaStringSplited[1].Replace("$C$", ((double)(drive.TotalSize - drive.AvailableFreeSpace) / drive.TotalSize * 100).ToString("0.#")
                        ).Replace("$A$", NCommon.MakeByUnitString(drive.TotalSize, false));
                    LoadingLocalStorageInfo = false;
                });
            });
        }

        #endregion

        #region Cloud Storage Management

        [ObservableProperty]
        private System.Windows.Visibility deviceIdVisibility = Visibility.Collapsed;

        /// <summary>
        /// The four drive texts are blanked first so that old figures are not shown while the reply
        /// is pending.
        /// </summary>
        private void UpdateCloudStorageInfo()
        {
            if (LoadingCloudStorageInfo)
                return;

            UsedDriveTextbox = "";
            AvailableDriveTextbox = "";
            TotalDriveTextbox = "";
            DriveTextbox = "";
            // This flag is set before the worker starts and is cleared only on the UI thread once
            // the reply is handled. Overlapping refreshes are skipped until then.
            LoadingCloudStorageInfo = true;
            _isUnlimitedCapacityUser = false;
            _ = Task.Run(() =>
            {
                var infoSetting = _pipeService.GetInfoSetting();
                // When GetInfoSetting returns null, the figures stay blank and only the loading
                // flag is cleared, so a later Refresh asks again.
                if (infoSetting != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        DeviceIdTextbox = infoSetting.DeviceId;

                        string text = Resources.hybrid_info_mydrivecapa;
                        string[] textSplited = text.Split("$B$");

                        TotalDriveTextbox = textSplited[0].Replace("$A$", NCommon.MakeByUnitString(infoSetting.TotalBytes, false));
                        // Zero free bytes is shown as the fixed text "0.00 KB" instead of being
                        // passed to MakeByUnitString.
                        if (infoSetting.FreeBytes == 0)
                        {
                            AvailableDriveTextbox = $"0.00 KB";
                        }
                        else
                        {
                            AvailableDriveTextbox = NCommon.MakeByUnitString(infoSetting.FreeBytes, false) ?? "";
                        }
                        // With zero total bytes the percentage cannot be computed, so both
                        // placeholders become "???".
                        if (infoSetting.TotalBytes == 0)
                        {
                            DriveTextbox = textSplited[1].Replace("$C$", "???").Replace("$A$", "???");
                        }
                        else
                        {
                            // Used percentage is UsedBytes / TotalBytes * 100. For example, 30 GB
                            // used of 120 GB gives "25".
                            DriveTextbox = textSplited[1]
                            .Replace("$C$", ((double)infoSetting!.UsedBytes / infoSetting.TotalBytes * 100).ToString("0.#"!)!)
                            .Replace("$A$", NCommon.MakeByUnitString(infoSetting.TotalBytes, false));
                        }

                        UsePrivateDrive = infoSetting.UsePrivateDrive;

                        LoadingCloudStorageInfo = false;
                    });
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(() => { LoadingCloudStorageInfo = false; });
                }
            });
        }

        /// <summary>
        /// Joins the displayed drive fields without separators for the copied text. The unlimited
        /// case uses the used field in place of the total and available fields.
        /// </summary>
        private string GetDalsaNixCapacityInfo()
        {
            if (_isUnlimitedCapacityUser)
            {
                return UsedDriveTextbox + DriveTextbox;
            }
            else
            {
                return TotalDriveTextbox + AvailableDriveTextbox + DriveTextbox;
            }
        }

        [ObservableProperty]
        private System.Windows.Visibility sendLogVisibility;
        #endregion

        /// <summary>
        /// Copies the embedded LICENSE.txt to a fixed name in the temp folder, replacing any
        /// earlier copy, then opens it with Notepad through the shell. It returns quietly if no
        /// resource stream is obtained, and file or process errors are logged as warnings, not
        /// thrown.
        /// </summary>
        [RelayCommand]
        private void OpenLicense()
        {
            var resourceStream = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Assets/LICENSE.txt"));
            if (resourceStream == null)
            {
                return;
            }

            using Stream licenseStream = resourceStream.Stream;

            // The fixed file name means repeated clicks rewrite the same temp file.
            string tempPath = Path.Combine(Path.GetTempPath(), "LICENSE.txt");

            try
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }

                using (FileStream fileStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                {
                    licenseStream.CopyTo(fileStream);
                }

                var processStartInfo = new ProcessStartInfo
                {
                    FileName = "notepad.exe",
                    Arguments = tempPath,
                    UseShellExecute = true
                };

                Process.Start(processStartInfo);
            }
            catch (Exception ex)
            {
                _loggerService.Warning($"Failed to handle the file: {ex.Message}", false);
            }
        }

        [RelayCommand]
        private void OpenDriveInfoDetail()
        {
            try
            {
                // Pipe errors are logged and not rethrown, so the command never fails into the UI.
                _pipeService.OpenDriveSettingsPage();
            }
            catch (Exception ex)
            {
                _loggerService.Warning($"Failed to open drive info detail URL: {ex.Message}", false);
            }
        }

        private void UpdateFullComputerName()
        {
            // Read again on every Refresh so that a changed machine name is shown.
            PcNameTextbox = System.Environment.MachineName;
        }

        /// <summary>
        /// Counts clicks for SetHiddenOption. It is changed only through Interlocked, so concurrent
        /// increments are not lost.
        /// </summary>
        private int _clickCount = 0;
        private const int _clickThreshold = 4;

        private void ResetClickCount()
        {
            Interlocked.Exchange(ref _clickCount, 0);
        }

        /// <summary>
        /// Only the click whose increment reaches exactly 4 opens the send-log window and resets
        /// the count to zero, so every fourth click opens it. Unlike Sendlog, it does not check the
        /// login state.
        /// </summary>
        [RelayCommand]
        private void SetHiddenOption()
        {
            if (Interlocked.Increment(ref _clickCount) == _clickThreshold)
            {
                ResetClickCount();
                _windowService.ShowSendlogWindow();
            }
        }
    }
}
