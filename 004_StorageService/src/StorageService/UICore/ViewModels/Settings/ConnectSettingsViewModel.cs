/*
 * Drives a three-way proxy choice (no proxy, system proxy, manual proxy) on a settings page.
 * Initialize reads the saved setting through the proxy pipe service, copies its flags into the
 * three check properties, and Refresh shows the matching sub-page through the dialog service. The
 * no-proxy and system-proxy commands first ask before discarding pending manual-proxy edits, which
 * are flagged by a messenger notification. Each command then either reverts the checks or
 * navigates and acts through the pipe service. A system-proxy connection runs on a worker thread
 * and reports back on the UI dispatcher, prompting for credentials after an authentication
 * failure.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen.NLogger;
using StorageService.UICore.Common;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Messages;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.ViewModels.Settings
{
    public partial class ConnectSettingsViewModel : ObservableObject
    {
        #region ALL Properties
        /// <summary>
        /// Last setting read from the pipe service; the commands return early while it is null and
        /// restore the checks from its flags when the user backs out.
        /// </summary>
        [ObservableProperty]
        private ConnectSettingModel proxySetting;

        private const string ScreenName = "proxy";
        /// <summary>
        /// Set from NotiManualProxyInfoChanged messages and cleared by Refresh or by a confirmed
        /// discard in CanNavigate.
        /// </summary>
        private bool _isManualProxyChanged;
        /// <summary>
        /// These services are resolved from the container on every access rather than cached;
        /// GetService may yield null, hence the null-conditional calls, while the pipe service uses
        /// GetRequiredService.
        /// </summary>
        private IDialogService _dialogService => Ioc.Default.GetService<IDialogService>();
        private ILoggerService _loggerService => Ioc.Default.GetService<ILoggerService>();
        private Window _settingParent => Ioc.Default.GetService<IWindowService>()?.GetSettingWindow();
        private IProxyPipeService _pipeService => Ioc.Default.GetRequiredService<IProxyPipeService>();

        [ObservableProperty]
        private bool isNotUseProxyChecked = true;
        [ObservableProperty]
        private bool isSystemProxyChecked;
        [ObservableProperty]
        private bool isManualProxyChecked;
        #endregion

        #region Constructor
        public ConnectSettingsViewModel()
        {
            // Registrations go through the weak-reference messenger, so they do not keep this view
            // model alive on their own.
            WeakReferenceMessenger.Default.Register<NotiManualProxyInfoChanged>(this, HandleManualProxyInfoUpdated);
            WeakReferenceMessenger.Default.Register<LoginStatus>(this, OnLoginStatusReceived);
        }
        #endregion
        private void HandleManualProxyInfoUpdated(object sender, NotiManualProxyInfoChanged e)
        {
            _isManualProxyChanged = e.Value;
        }

        /// <summary>
        /// Returns true at once when no manual edits are pending; otherwise asks the user, clearing
        /// the flag on consent, or forces the checks back to manual and returns false so the caller
        /// stays on the manual page.
        /// </summary>
        private bool CanNavigate()
        {
            if (!_isManualProxyChanged)
            {
                return true;
            }

            if (_dialogService?.Confirm(Resources.discard_setting_confirm, string.Empty, _settingParent) == true)
            {
                _isManualProxyChanged = false;
                return true;
            }
            else
            {
                // Discard the changes made on the Connect page
                IsManualProxyChecked = true;
                IsNotUseProxyChecked = false;
                IsSystemProxyChecked = false;
                return false;
            }
        }

        public bool HasSettingChangedByUser()
        {
            // && binds tighter than ||, so this is true when edits are pending, or when a setting
            // is loaded and the manual check no longer matches its saved flag.
            return _isManualProxyChanged || ProxySetting != null && IsManualProxyChecked != ProxySetting.UseManualProxy;
        }

        public virtual async Task Initialize()
        {
            // The flags are copied here and again in Refresh, which also clears the pending-edit
            // flag and navigates to the sub-page.
            ProxySetting = await _pipeService?.GetProxySetting();
            if (ProxySetting != null)
            {
                IsNotUseProxyChecked = ProxySetting.NotUseProxy;
                IsSystemProxyChecked = ProxySetting.UseSystemProxy;
                IsManualProxyChecked = ProxySetting.UseManualProxy;
            }
            Refresh();
        }

        [RelayCommand]
        private void NotUseProxy()
        {
            // The event is logged before the null check, so it is recorded even when the command
            // then does nothing.
            _loggerService?.NLOGEvent(ScreenName, "check", "unset");

            if (ProxySetting == null)
            {
                return;
            }

            if (!CanNavigate())
            {
                return;
            }

            // Turning off an active proxy needs confirmation; declining restores all three checks
            // from the stored setting. Accepting navigates, shows two alerts, then disconnects,
            // passing whether the system proxy was the one in use.
            if (ProxySetting.UseSystemProxy || ProxySetting.UseManualProxy)
            {
                var status = _dialogService?.Confirm(Resources.hybrid_proxy_off, string.Empty, _settingParent);
                if (status != true)
                {
                    IsNotUseProxyChecked = false;
                    IsSystemProxyChecked = ProxySetting.UseSystemProxy;
                    IsManualProxyChecked = ProxySetting.UseManualProxy;
                    return;
                }

                _dialogService?.NavigateProxySettingType(nameof(ProxySettingsType.NoneSetting));
                _dialogService?.Alert(Resources.hybrid_proxy_Initialization, string.Empty, _settingParent, hasCloseButton: true);
                _dialogService?.Alert(LocalizedString.GetString(nameof(Resources.hybrid_proxy_rerun)), string.Empty, _settingParent, hasCloseButton: false);
                _pipeService?.DisConnectProxy(ProxySetting.UseSystemProxy);
                return;
            }
            // No proxy was active, so only the sub-page changes.
            _dialogService?.NavigateProxySettingType(nameof(ProxySettingsType.NoneSetting));
        }

        [RelayCommand]
        private void UseSystemProxy()
        {
            _loggerService?.NLOGEvent(ScreenName, "check", "osset");

            if (ProxySetting == null)
            {
                return;
            }

            if (!CanNavigate())
            {
                return;
            }

            //本システムと手動設定は同時に行わない
            if (ProxySetting.UseManualProxy)
            {
                // The checks are put back so the manual option, which is the one in effect, stays
                // selected.
                _dialogService?.Alert(Resources.hybrid_proxy_duplicate_setting, string.Empty, _settingParent, hasCloseButton: true);
                IsSystemProxyChecked = false;
                IsManualProxyChecked = true;
                return;
            }

            // Connecting starts only when the system proxy was not already on, so choosing it
            // again does not reconnect.
            _dialogService?.NavigateProxySettingType(nameof(ProxySettingsType.WindowSetting));

            // Far-4615_Change proxy setting method from not use the proxy setting to using system setting
            if (!ProxySetting.UseSystemProxy)
            {
                OnConnectSystemProxy();
            }
        }

        [RelayCommand]
        private void UseManualProxy()
        {
            _loggerService?.NLOGEvent(ScreenName, "check", "setproxy");

            // Unlike the other two commands, this one does not call CanNavigate before acting.
            if (ProxySetting == null)
            {
                return;
            }

            //本システムと手動設定は同時に行わない
            if (ProxySetting.UseSystemProxy)
            {
                _dialogService?.Alert(Resources.hybrid_proxy_duplicate_setting, string.Empty, _settingParent, hasCloseButton: true);
                IsSystemProxyChecked = true;
                IsManualProxyChecked = false;
                return;
            }

            _dialogService?.NavigateProxySettingType(nameof(ProxySettingsType.Manually));
        }

        /// <summary>
        /// First called with no credentials. Example: the result is auth_failed with
        /// UseInputAuthInfo false, so the user is prompted and the method calls itself with the
        /// entered account; if that attempt also fails with UseInputAuthInfo true, an alert is
        /// shown and the checks fall back to no proxy.
        /// </summary>
        private void OnConnectSystemProxy(string username = null, string password = null)
        {
            if (ProxySetting == null)
            {
                return;
            }

            // The progress window is opened here on the UI thread and closed inside the dispatcher
            // callback once the connection attempt finishes.
            var progressWnd = _dialogService?.ShowProgressDialog(true, null, _settingParent);

            Task.Run(() => _pipeService?.ConnectSystemProxy(username, password)).ContinueWith(t =>
            {
                // connect_failed is the default, so a faulted or canceled task, or a null result,
                // is reported as a server connection failure.
                var result = nameof(ConnectProxyStatus.connect_failed);
                var useInputAuthInfo = false;

                if (t.IsCompletedSuccessfully && t.Result != null)
                {
                    result = t.Result.Status;
                    useInputAuthInfo = t.Result.UseInputAuthInfo;
                }

                // The continuation runs on a thread-pool thread, and dialogs and bound properties
                // must be touched on the UI thread, so the handling is marshalled there and waited
                // for.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _dialogService?.ShowProgressDialog(false, progressWnd, null);

                    if (result == nameof(ConnectProxyStatus.auth_failed))
                    {
                        if (useInputAuthInfo)
                        {
                            _dialogService?.Alert(Resources.hybrid_proxy_failuserpass_title, Resources.hybrid_proxy_failuserpass, _settingParent, hasCloseButton: true);
                            IsNotUseProxyChecked = true;
                            IsSystemProxyChecked = false;
                            IsManualProxyChecked = false;
                        }
                        else
                        {
                            var (status, account, password) = _dialogService.ShowAuthenticationDlg(ProxySetting.SystemProxyUserId, ProxySetting.SystemProxyPassword, _settingParent);

                            if (status)
                            {
                                OnConnectSystemProxy(account, password);
                            }
                            else
                            {
                                IsNotUseProxyChecked = true;
                                IsSystemProxyChecked = false;
                                IsManualProxyChecked = false;
                            }
                        }
                    }
                    else if (result == nameof(ConnectProxyStatus.connect_failed))
                    {
                        _dialogService?.Alert(Resources.hybrid_proxy_failproxyserver_title, Resources.hybrid_proxy_failproxyserver, _settingParent, hasCloseButton: true);

                        IsNotUseProxyChecked = true;
                        IsSystemProxyChecked = false;
                        IsManualProxyChecked = false;
                    }
                    else if (result == nameof(ConnectProxyStatus.success))
                    {
                        // On success the checks are left as the user set them, and the alert comes
                        // before the pipe service is asked to apply the proxy; a status other than
                        // the three names only closes the progress window.
                        _dialogService?.Alert(LocalizedString.GetString(nameof(Resources.hybrid_proxy_rerun)), string.Empty, _settingParent, hasCloseButton: false);

                        // Send message to Core for reregister proxy
                        _pipeService?.ApplyProxy();
                    }
                });
            });
        }

        /// <summary>
        /// Navigation follows the first checked option in the order none, system, manual; when none
        /// is checked, no navigation happens.
        /// </summary>
        public void Refresh()
        {
            _isManualProxyChanged = false;

            if (ProxySetting != null)
            {
                IsNotUseProxyChecked = ProxySetting.NotUseProxy;
                IsSystemProxyChecked = ProxySetting.UseSystemProxy;
                IsManualProxyChecked = ProxySetting.UseManualProxy;
            }

            if (IsNotUseProxyChecked)
            {
                _dialogService?.NavigateProxySettingType(nameof(ProxySettingsType.NoneSetting));
            }
            else if (IsSystemProxyChecked)
            {
                _dialogService?.NavigateProxySettingType(nameof(ProxySettingsType.WindowSetting));
            }
            else if (IsManualProxyChecked)
            {
                _dialogService?.NavigateProxySettingType(nameof(ProxySettingsType.Manually));
            }
        }

        internal void OnLoginStatusReceived(object recipient, LoginStatus loginStatus)
        {
            // BeginInvoke queues the refresh on the UI thread without waiting, since the message
            // may arrive on another thread.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                Refresh();
            });
        }
    }
}
