/*
 * Backs the basic settings page: language, login options, the list of other logged-in sessions and
 * the virtual drive. Setting changes go out to the settings pipe service, and values coming back
 * arrive as messenger messages. Those message handlers assign through the same property setters,
 * so a value that differs from the current one is also logged and sent back to the pipe service.
 * Most UI-affecting updates are posted to the WPF dispatcher. Drive name, drive letter and the
 * use-drive flag decide how OpenDriveFolder reaches the drive, and ActiveDriveLetter remembers the
 * last path that worked.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Common;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Messages;
using StorageService.UICore.Models.Settings;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using CalriRen.NLogger;
using StorageService.UICore.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Threading.Tasks;
using System.IO;
using System.Linq;

namespace StorageService.UICore.ViewModels.Settings
{
    public partial class BasicSettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Services are looked up from Ioc.Default on every access rather than cached. The
        /// null-forgiving operator only silences the compiler, which is why most calls below use
        /// ?.; the navigate service uses GetRequiredService instead.
        /// </summary>
        private IDialogService _dialogService => Ioc.Default.GetService<IDialogService>()!;
        private ILoggerService _loggerService => Ioc.Default.GetService<ILoggerService>()!;
        /// <summary>
        /// The settings window, passed as owner to every dialog shown from this view model.
        /// </summary>
        private Window _parent => Ioc.Default.GetService<IWindowService>()?.GetSettingWindow()!;
        private IBasicSettingPipeService _pipeService => Ioc.Default.GetService<IBasicSettingPipeService>()!;
        private INavigateService _navigateService => Ioc.Default.GetRequiredService<INavigateService>();

        [ObservableProperty]
        private Visibility displayAutoLogin = Visibility.Collapsed;
        [ObservableProperty]
        private string driveName = AppConfig.AppName;
        [ObservableProperty]
        private string driveLetter = "W:";
        public string StayLoginStr => LocalizedString.GetString("IDS_CFG_AUTO_LOGIN");
        /// <summary>
        /// Holds the last location that opened or mounted successfully, which may be a drive root
        /// such as "W:\" from ResolveDrivePath rather than a bare letter. It raises no change
        /// notification.
        /// </summary>
        public string ActiveDriveLetter { get; set; } = string.Empty;
        public string DriveDescription => LocalizedString.GetString("SETTINGS_MENU_GUIDE_MOUNT");
        /// <summary>
        /// Not generated, so OnDriveNameChanged and OnDriveLetterChanged raise it by hand; a name
        /// "Box" with letter "W:" gives "Box (W:)".
        /// </summary>
        public string DriveFullName => DriveName + " (" + DriveLetter + ")";

        /// <summary>
        /// Set only by SetLoginList when the list is non-empty, so old text stays until replaced;
        /// the view relies on OneLoginState and TwoLoginState to hide it.
        /// </summary>
        [ObservableProperty]
        private string fisrtLoginStr;
        [ObservableProperty]
        private string secondLoginStr;
        private Brush backgroundLoginSatus = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f9fafc"));
        /// <summary>
        /// The tinted brush is used only while at least one other login is listed.
        /// </summary>
        public Brush BackgroundLoginSatus => LoginList is not null && LoginList.Count > 0 ? backgroundLoginSatus : Brushes.Transparent;
        /// <summary>
        /// Runs at construction to turn the configured culture name into its display string.
        /// </summary>
        private string languageStr = LanguageIDToString(AppConfig.AppLanguageCode);
        public string LanguageStr
        {
            get => languageStr;
            set
            {
                // Only a real change writes lang_id under the current-user app key and asks for an
                // Explorer restart. If the key cannot be opened, nothing is written but the
                // restart is still requested.
                if (SetProperty(ref languageStr, value))
                {
                    using RegistryKey? key = Registry.CurrentUser.OpenSubKey(AppConfig.AppRegistryPath, true);
                    key?.SetValue("lang_id", LanguageToLanguageCode(value));
                    _pipeService?.RestartExplorer();
                }
            }
        }
        private ObservableCollection<string> languageItems;
        public ObservableCollection<string> LanguageItems
        {
            get => languageItems;
            set => SetProperty(ref languageItems, value);
        }

        [ObservableProperty]
        private bool? isUseDrive = true;

        private bool? isStayLogin = false;
        private bool? isAutoStartup = true;
        private bool? isAutoLogout = false;

        private List<LoginData> loginList = null!;
        public List<LoginData> LoginList
        {
            get => loginList;
            set
            {
                // SetLoginList formats the row texts from the new list before it is stored. The
                // four notifications fire even when SetProperty finds the same reference.
                SetLoginList(value);
                SetProperty(ref loginList, value);

                OnPropertyChanged(nameof(NoLoginState));
                OnPropertyChanged(nameof(OneLoginState));
                OnPropertyChanged(nameof(TwoLoginState));
                OnPropertyChanged(nameof(BackgroundLoginSatus));
            }
        }
        public bool? IsStayLogin
        {
            get => isStayLogin;
            set
            {
                // Only a changed value is logged and forwarded, which keeps updates coming from
                // the service from echoing back as duplicates.
                if (SetProperty(ref isStayLogin, value))
                {
                    _loggerService?.NLOGEvent("basic", "loginset", "keeplogin");
                    _pipeService?.SetAutoLogin(value);
                }
            }
        }

        public bool? IsAutoStartup
        {
            get => isAutoStartup;
            set
            {
                if (SetProperty(ref isAutoStartup, value))
                {
                    _loggerService?.NLOGEvent("basic", "loginset", "autostart");
                    _pipeService?.SetAutoStartUp(value);
                }
            }
        }

        public bool? IsAutoLogout
        {
            get => isAutoLogout;
            set
            {
                if (SetProperty(ref isAutoLogout, value))
                {
                    _loggerService?.NLOGEvent("basic", "loginset", "autologout");
                    _pipeService?.SetAutoLogout(value);
                }
            }
        }

        /// <summary>
        /// With 0 logins only NoLoginState is visible, with 1 only OneLoginState, and with 2 or
        /// more both OneLoginState and TwoLoginState.
        /// </summary>
        public Visibility NoLoginState => LoginList is null || LoginList.Count <= 0 ? Visibility.Visible : Visibility.Collapsed;
        public Visibility OneLoginState => LoginList is not null && LoginList.Count >= 1 ? Visibility.Visible : Visibility.Collapsed;
        public Visibility TwoLoginState => LoginList is not null && LoginList.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

        public ICommand StayLoginCheckCommand { get; }
        public ICommand AutoStartupCheckCommand { get; }
        public ICommand AutoLogoutCheckCommand { get; }
        public ICommand UserDriveCheckCommand { get; }
        public ICommand LogOutCommand { get; }
        public BasicSettingsViewModel()
        {
            // Handlers are registered before InitBaseConfig runs, so any message sent while it
            // runs already reaches this instance.
            WeakReferenceMessenger.Default.Register<GetVirtualDriveInfoMessages>(this, HandleRequestDriveInfo);
            WeakReferenceMessenger.Default.Register<VirtualDriveUpdateMessages>(this, HandleUpdateDriveInfo);
            WeakReferenceMessenger.Default.Register<BasicSettngsModel>(this, HandleUpdateBasicSettingValues);
            WeakReferenceMessenger.Default.Register<UpdateLoginListMessages>(this, HandleRequestLoginInfoList);
            WeakReferenceMessenger.Default.Register<SettingModels>(this, HandeSetSettings);
            WeakReferenceMessenger.Default.Register<LoginStatus>(this, HandleLoginStatusReceived);
            WeakReferenceMessenger.Default.Register<GotoExplorerMessage>(this, HandleGotoExplorer);

            StayLoginCheckCommand = new RelayCommand<bool>(StayLoginCheck);
            AutoStartupCheckCommand = new RelayCommand<bool>(AutoStartupCheck);
            AutoLogoutCheckCommand = new RelayCommand<bool>(AutoLogoutCheck);
            // Async because toggling the drive awaits the pipe service's answer.
            UserDriveCheckCommand = new AsyncRelayCommand<bool>(UseDriveCheck);
            LogOutCommand = new RelayCommand<object>(LogoutClickAction);

            _pipeService?.InitBaseConfig();

            LoadLanguageOptions();            
        }
        private void HandleLoginStatusReceived(object recipient, LoginStatus message)
        {
            // The clear is queued on the dispatcher, while the config and login-list requests
            // below run at once on the calling thread.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                LoginList?.Clear();
                // Assigning null raises the visibility notifications, so the empty-state row
                // shows.
                LoginList = null!;
            });

            if (message.IsLogin)
            {
                _pipeService?.InitBaseConfig();
                _pipeService?.GetLogInList();
            }
        }
        private void HandleRequestDriveInfo(object sender, GetVirtualDriveInfoMessages e)
        {
            // Answers drive-info requests with the current name and letter.
            e.Reply(new VirtualDriveInfo(DriveName, DriveLetter));
        }
        private void HandleUpdateDriveInfo(object sender, VirtualDriveUpdateMessages e)
        {
            if (e.Value is not null)
            {
                // An empty name falls back to the app name, but the letter is taken as given. Each
                // assignment runs the change hooks, which push the drive back to the pipe service.
                DriveName = e.Value.DriveName == string.Empty ? AppConfig.AppName : e.Value.DriveName;
                DriveLetter = e.Value.DriveLetter;
            }
        }

        private void HandleUpdateBasicSettingValues(object sender, BasicSettngsModel e)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (e is not null)
                {
                    IsStayLogin = e.IsAutoLogin;
                    IsAutoLogout = e.IsAutoLogout;
                    IsAutoStartup = e.IsAutoStartUp;
                    IsUseDrive = e.IsUserVirtualDrive;
                    DriveName = e.DriveName;
                    DriveLetter = e.DriveLetter;
                    DisplayAutoLogin = e.ShowAutoLogin ? Visibility.Visible : Visibility.Collapsed;
                    // After a settings refresh the active location is reset to the bare letter.
                    ActiveDriveLetter = DriveLetter;
                }
            });
        }
        private void HandleRequestLoginInfoList(object sender, UpdateLoginListMessages e)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                LoginList?.Clear();
                LoginList = e.Value;
            });
        }

        private void HandeSetSettings(object sender, SettingModels e)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (e is not null)
                {
                    // Setting types are matched as exact strings. Unknown types are ignored.
                    switch (e.SettingType)
                    {
                        case "autoLogin":
                            IsStayLogin = e.Value;
                            break;
                        case "autoStartUp":
                            IsAutoStartup = e.Value;
                            break;
                        case "autoLogout":
                            IsAutoLogout = e.Value;
                            break;
                        case "useDrive":
                            IsUseDrive = e.Value;
                            break;
                        default:
                            break;
                    }
                }
            });
        }
        /// <summary>
        /// async void because messenger handlers return void. The reply is set before awaiting, so
        /// the sender gets its answer synchronously. Only messages sent from the tray window's main
        /// control view model are answered.
        /// </summary>
        private async void HandleGotoExplorer(object recipient, GotoExplorerMessage e)
        {
            if (e is not null && e.Sender is TrayWindowMainControlViewModel)
            {
                e.Reply(true);
                await OpenDriveFolder();
            }
        }
        private void LoadLanguageOptions()
        {
            // These display strings are the values LanguageStr takes and that
            // LanguageToLanguageCode compares against.
            LanguageItems = new ObservableCollection<string>
            {
                StorageService.UICore.Properties.Resources.language_eng,
                StorageService.UICore.Properties.Resources.language_kr,
                StorageService.UICore.Properties.Resources.language_jp,
                StorageService.UICore.Properties.Resources.language_ch_sp,
                StorageService.UICore.Properties.Resources.language_ch_td
            };
        }
        /// <summary>
        /// Any unrecognized culture name falls back to English, as en-US does.
        /// </summary>
        private static string LanguageIDToString(string id) => id switch
        {
            "ko-KR" => StorageService.UICore.Properties.Resources.language_kr,
            "ja-JP" => StorageService.UICore.Properties.Resources.language_jp,
            "zh-CN" => StorageService.UICore.Properties.Resources.language_ch_sp,
            "zh-TW" => StorageService.UICore.Properties.Resources.language_ch_td,
            "en-US" => StorageService.UICore.Properties.Resources.language_eng,
            _ => StorageService.UICore.Properties.Resources.language_eng,
        };
        /// <summary>
        /// Reverse of LanguageIDToString, comparing against the current resource strings, so a name
        /// that matches none of them gives 1033. For example, language_jp gives 1041.
        /// </summary>
        private static int LanguageToLanguageCode(string lang) =>
            lang == StorageService.UICore.Properties.Resources.language_kr ? 1042 :
            lang == StorageService.UICore.Properties.Resources.language_jp ? 1041 :
            lang == StorageService.UICore.Properties.Resources.language_ch_sp ? 2052 :
            lang == StorageService.UICore.Properties.Resources.language_ch_td ? 1028 :
            lang == StorageService.UICore.Properties.Resources.language_eng ? 1033 : 1033;
        /// <summary>
        /// An empty or null list leaves both row texts unchanged.
        /// </summary>
        private void SetLoginList(List<LoginData>? list = null)
        {
            if (list is null || list.Count <= 0) return;

            string loginTemplate = StorageService.UICore.Properties.Resources.hybrid_setting_general_IP;
            string[] replacements = ["{0}", "{1}"];
            // Turns "%s" markers into format slots so string.Format can be used. A template "A %s
            // at %s" splits into "A ", " at " and "", which rejoin as "A {0} at {1}"; a third "%s"
            // would be dropped without a slot.
            loginTemplate = loginTemplate.Split(["%s"], StringSplitOptions.None)
                                 .Select((part, index) => index < replacements.Length ? part + replacements[index] : part)
                                 .Aggregate((current, next) => current + next);

            FisrtLoginStr = string.Format(loginTemplate, list?[0].IP, list?[0].DateTime);
            // The second row is formatted only when at least two logins exist.
            if (list?.Count >= 2)
            {
                SecondLoginStr = string.Format(loginTemplate, list?[1].IP, list?[1].DateTime);
            }
        }
        /// <summary>
        /// The property is set before the alert, so the new value has already gone to the pipe
        /// service whatever the user does with the message.
        /// </summary>
        private void StayLoginCheck(bool isChecked)
        {
            IsStayLogin = isChecked;
            if (isChecked)
            {
                _dialogService?.Alert(Resources.login_warning_auto_login, "", _parent);
            }
            else
            {
                _dialogService?.Alert(Resources.hybrid_autologin_checkoff, "", _parent);
            }
        }
        private void AutoStartupCheck(bool isChecked)
        {
            IsAutoStartup = isChecked;
        }
        /// <summary>
        /// Ticking asks for confirmation, and declining stores false. The explicit notification
        /// makes the checkbox re-read the value even when SetProperty saw no change, which turns a
        /// declined tick back off.
        /// </summary>
        private void AutoLogoutCheck(bool isChecked)
        {
            if (isChecked)
            {
                IsAutoLogout = _dialogService?.Confirm(Resources.Hybrid_setting_multilogout, "", _parent);
            }
            else
            {
                IsAutoLogout = false;
            }
            OnPropertyChanged(nameof(IsAutoLogout));
        }
        /// <summary>
        /// Unchecking asks to unmount: confirming stores false and cancelling keeps true; without a
        /// dialog service the negated null stays null. The forced notification resyncs the checkbox
        /// in either case.
        /// </summary>
        private async Task UseDriveCheck(bool isChecked)
        {
            if (isChecked)
            {
                IsUseDrive = _dialogService?.Confirm(Resources.ALERT_CONFIRM_MOUNT_ON, "", _parent);
            }
            else
            {
                IsUseDrive = !_dialogService?.Confirm(LocalizedString.GetString("ALERT_MOUNT_OFF"), "", _parent);
            }

            OnPropertyChanged(nameof(IsUseDrive));

            await SetUseVirtualDriveAsync(IsUseDrive);
        }
        private void LogoutClickAction(object? parameter = null)
        {
            // The parameter is the row index as a string from the view; only rows 0 and 1 exist.
            if (LoginList?.Count <= 0 || parameter is null) return;

            int rowIndex = int.Parse((string)parameter);

            if (rowIndex < 2 && rowIndex >= 0)
            {
                _loggerService?.NLOGEvent("basic", "loginset", "logoutpc");
                string clientkey = LoginList?[rowIndex].ClientKey!;
                // The kick-out request runs on the thread pool, and the client key is captured
                // before the list can change.
                Task.Run(() =>
                {
                    _pipeService?.KickOutOther(clientkey!);
                });
            }
        }
        /// <summary>
        /// When the drive is off, the navigate service handles opening the drive and the letter is
        /// remembered only on success. When it is on, the remembered location is tried first, then
        /// the letter resolved against mounted drives.
        /// </summary>
        private async Task OpenDriveFolder()
        {
            if (IsUseDrive == false)
            {
                if (await _navigateService.NavigateDriveToExplorer(DriveLetter, _parent) == global::Models.Enum.NavigateStatus.Succeeded)
                {
                    ActiveDriveLetter = DriveLetter;
                }

                return;
            }

            if (_navigateService.NavigateToLocalLocation(ActiveDriveLetter))
                return;

            string resolvedPath = await ResolveDrivePath(DriveLetter);
            if (_navigateService.NavigateToLocalLocation(resolvedPath))
            {
                ActiveDriveLetter = resolvedPath;
            }
            else
            {
                _loggerService?.Error($"Failed to open mount folder {resolvedPath}", false);
            }
        }
        /// <summary>
        /// Matches drive roots by prefix, ignoring case, so "W:" finds "W:\". With the default of 3
        /// tries, each miss waits 500 ms, including the last, so up to 1.5 s passes before the
        /// letter is returned unchanged.
        /// </summary>
        private async Task<string> ResolveDrivePath(string preferredLetter, int maxRetries = 3)
        {
            for (int i = 0; i < maxRetries; i++)
            {
                var drive = DriveInfo.GetDrives()
                    .FirstOrDefault(d => d.Name.StartsWith(preferredLetter, StringComparison.OrdinalIgnoreCase));

                if (drive != null)
                    return drive.Name;

                await Task.Delay(500);
            }

            return preferredLetter;
        }

        /// <summary>
        /// The toolkit generates a GotoExplorerCommand for this method.
        /// </summary>
        [RelayCommand]
        public async Task GotoExplorer()
        {
            _loggerService?.NLOGEvent("basic", "mount", "openmount");
            await OpenDriveFolder();
        }
        [RelayCommand]
        public async Task OpenVirtuaDriveSettingDlg()
        {
            // With the drive off, the user must first agree to mount it. A declined prompt stops
            // before the drive dialog opens, but a null result from a missing dialog service does
            // not.
            if (IsUseDrive == false)
            {
                if (_dialogService?.Confirm(Resources.ALERT_CONFIRM_MOUNT_ON, "", _parent) == false)
                {
                    return;
                }

                // Set mount option checkbox status
                IsUseDrive = true;
                OnPropertyChanged(nameof(IsUseDrive));
                await SetUseVirtualDriveAsync(IsUseDrive);
            }

            _loggerService?.NLOGEvent("basic", "mount", "setmount");
            _dialogService?.ShowVirtualDriveDlg(_parent);
        }
        /// <summary>
        /// Both hooks send name and letter together. HandleUpdateBasicSettingValues assigns name
        /// then letter, so the first update carries the new name with the old letter.
        /// </summary>
        partial void OnDriveNameChanged(string value)
        {
            OnPropertyChanged(nameof(DriveFullName));
            _pipeService?.UpdateVirtualDrive(DriveName, DriveLetter);
        }
        partial void OnDriveLetterChanged(string value)
        {
            OnPropertyChanged(nameof(DriveFullName));
            _pipeService?.UpdateVirtualDrive(DriveName, DriveLetter);
        }
        /// <summary>
        /// The active location changes only when the service reports success for turning the drive
        /// on; turning it off leaves it as it was.
        /// </summary>
        private async Task SetUseVirtualDriveAsync(bool? value)
        {
            if (_pipeService is not null && await _pipeService.SetUseVirtualDrive(value) && value == true)
            {
                ActiveDriveLetter = DriveLetter ?? string.Empty;
            }
        }
        /// <summary>
        /// Logs every change, including those applied from service messages.
        /// </summary>
        partial void OnIsUseDriveChanged(bool? value)
        {
            _loggerService?.NLOGEvent("basic", "mount", "check");
        }
    }
}
