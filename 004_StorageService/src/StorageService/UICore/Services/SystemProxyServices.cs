/*
 * Reacts to system-proxy change and proxy authentication-failure messages by walking the user
 * through dialogs and asking the pipe service to connect, apply or drop the proxy. Both handlers
 * set the shared isWorking flag and return early while it is set, and their dialogs run on the UI
 * dispatcher. OnConnectSystemProxy calls the pipe on a worker thread. Back on the UI thread, it
 * then applies the proxy, reports a server failure, or asks for credentials and calls itself
 * again. Declining a prompt leads to ResetSystemProxy, which switches settings to no proxy and
 * disconnects.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Common;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Messages;
using StorageService.UICore.Properties;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels.Settings;
using System.Windows;

namespace StorageService.UICore.Services
{
    public class SystemProxyServices
    {
        private bool isWorking = false;
        /// <summary>
        /// These three are resolved from the container on each use, so a missing registration gives
        /// null and the ?. calls on it do nothing.
        /// </summary>
        private IDialogService? _dialogService => Ioc.Default.GetService<IDialogService>();
        private Window? settingParent => Ioc.Default.GetService<IWindowService>()?.GetSettingWindow();
        private IProxyPipeService? _pipeService => Ioc.Default.GetService<IProxyPipeService>();

        public SystemProxyServices()
        {
            // WeakReferenceMessenger holds this instance weakly, so the handlers stop firing once
            // nothing else keeps the service alive.
            WeakReferenceMessenger.Default.Register<NotiSystemProxyChanged>(this, HandleSystemProxyChanged);
            WeakReferenceMessenger.Default.Register<NotiAuthenticationFail>(this, HandleSystemProxyAuthenFailed);
        }
        private void HandleSystemProxyChanged(object sender, NotiSystemProxyChanged e)
        {
            // While a prompt flow is running, further change messages are ignored.
            if (isWorking) return;
            isWorking = true;
            var proxyInfo = e.Value;
            // Dialogs need the UI thread, and BeginInvoke returns at once, so the handler doesn't
            // wait for the user.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool confirm = _dialogService?.Confirm(Resources.hybrid_proxy_change, "", settingParent) ?? false;
                if (confirm)
                {
                    // Falls back to the proxy info sent with the message when the pipe returns
                    // null or the request fails.
                    var task = Task.Run(async () => (await GetSystemProxyInfo()) ?? proxyInfo).ContinueWith(r => r.IsCompletedSuccessfully ? r.Result : proxyInfo);
                    // Reading Result blocks the UI thread until the pipe replies; the else branch
                    // is reached only when both the pipe result and the message payload are null.
                    if (task.Result is { } systemInfo)
                    {
                        // A blank proxy skips connecting: the user is told to rerun, and Explorer
                        // is restarted through the pipe.
                        if (systemInfo.IsProxyBlank)
                        {
                            _dialogService?.Alert(LocalizedString.GetString("hybrid_proxy_rerun"), "", settingParent, false);
                            _pipeService?.RestartExplorer();
                            return;
                        }
                        // The system credentials are tried first without the progress dialog.
                        OnConnectSystemProxy(systemInfo.SystemProxyUserId, systemInfo.SystemProxyPassword, false);
                    }
                    else
                    {
                        _dialogService?.Alert(Resources.hybrid_proxy_failproxyserver_title, Resources.hybrid_proxy_failproxyserver, settingParent);
                        isWorking = false;
                    }
                }
                else
                {
                    ResetSystemProxy();
                }
            }));
        }
        private Task<SystemProxyModel?>? GetSystemProxyInfo()
        {
            return _pipeService?.GetSystemProxyInfo();
        }

        private void HandleSystemProxyAuthenFailed(object sender, NotiAuthenticationFail e)
        {
            if (isWorking) return;
            isWorking = true;
            var proxyInfo = e.Value;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A blank proxy takes the same rerun-and-restart path as in the change handler,
                // and a null payload does nothing.
                if (proxyInfo is not null && proxyInfo.IsProxyBlank)
                {
                    _dialogService?.Alert(LocalizedString.GetString("hybrid_proxy_rerun"), "", settingParent, false);
                    _pipeService?.RestartExplorer();
                    return;
                }
                if (proxyInfo is not null)
                {
                    string userId = proxyInfo?.SystemProxyUserId ?? string.Empty;
                    string userPassword = proxyInfo?.SystemProxyPassword ?? string.Empty;

                    // The dialog is prefilled with the credentials from the message, or left empty
                    // when they are absent.
                    var result = _dialogService!.ShowAuthenticationDlg(userId, userPassword, settingParent);
                    if (result.OK)
                    {
                        // Credentials the user enters are retried with the progress window shown.
                        OnConnectSystemProxy(result.Id, result.Password);
                    }
                    else
                    {
                        ResetSystemProxy();
                    }
                }
            }));
        }
        private void OnConnectSystemProxy(string? username = null, string? password = null, bool isShowProgress = true)
        {
            Window? progressWnd = null;
            if (isShowProgress)
            {
                progressWnd = _dialogService?.ShowProgressDialog(true, null, settingParent);
            }
            // A faulted pipe call or a null result counts as connect_failed.
            Task.Run(() => _pipeService?.ConnectSystemProxy(username, password)).ContinueWith(t =>
            {
                // Apart from success, auth_failed and connect_failed, which are handled by name,
                // any other status leads to the credential prompt.
                string status = t.IsCompletedSuccessfully && t.Result != null ? t.Result.Status : "connect_failed";
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (isShowProgress)
                    {
                        // Closes the progress window opened above by passing it back.
                        _dialogService?.ShowProgressDialog(false, progressWnd);
                    }
                    if (status != "success")
                    {
                        // auth_failed gets its own alert only when progress was shown, that is, on
                        // a retry with credentials the user entered; after the first silent
                        // attempt it goes straight to the prompt.
                        if (isShowProgress && status == "auth_failed")
                        {
                            _dialogService?.Alert(Resources.hybrid_proxy_failuserpass_title, Resources.hybrid_proxy_failuserpass, settingParent);
                        }
                        else if (status == "connect_failed")
                        {
                            _dialogService?.Alert(Resources.hybrid_proxy_failproxyserver_title, Resources.hybrid_proxy_failproxyserver, settingParent);
                            // Clearing isWorking here lets the next proxy message start a new
                            // flow.
                            isWorking = false;
                            return;
                        }
                        string userId = username ?? string.Empty;
                        string userPassword = password ?? string.Empty;
                        // Each accepted prompt calls this method again with the new credentials
                        // and a progress dialog, so the cycle repeats until success, a server
                        // failure or a cancel.
                        var result = _dialogService!.ShowAuthenticationDlg(userId, userPassword, settingParent);
                        if (result.OK)
                        {
                            OnConnectSystemProxy(result.Id, result.Password);
                        }
                        else
                        {
                            ResetSystemProxy();
                        }
                    }
                    else if (status == "success")
                    {
                        _dialogService?.Alert(LocalizedString.GetString("hybrid_proxy_rerun"), "", settingParent, false);
                        _pipeService?.ApplyProxy();
                    }
                }));
            });
        }
        /// <summary>
        /// Invoke waits for the UI updates to finish before the pipe is told to disconnect.
        /// </summary>
        private void ResetSystemProxy()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var connectVM = Ioc.Default.GetService<ConnectSettingsViewModel>();
                if (connectVM != null)
                    connectVM.IsNotUseProxyChecked = true;

                _dialogService?.NavigateProxySettingType("NoneSetting");
                _dialogService?.Alert(Resources.hybrid_proxy_Initialization, "", settingParent);
                _dialogService?.Alert(LocalizedString.GetString("hybrid_proxy_rerun"), "", settingParent, false);
            });
            _pipeService?.DisConnectProxy(true);
        }
    }
}
