/*
 * Edits and submits manual proxy settings: type, server, port, user and password. Starting values
 * are copied from ConnectSettingsViewModel.ProxySetting when that view model is registered. Each
 * setter stores its value with validation, enables submitting, and recomputes whether the input
 * differs from that saved setting, broadcasting the result as a NotiManualProxyInfoChanged
 * message. Submit runs validation, disables the button, shows a progress dialog and calls
 * ConnectManualProxy on a worker thread. The result string is then handled on the UI thread: a
 * failure highlights the related fields, and success alerts the user and applies the proxy.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen.NLogger;
using StorageService.UICore.Common;
using StorageService.UICore.Models.Messages;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace StorageService.UICore.ViewModels.Settings
{
    /// <summary>
    /// 用于输入和校验手动代理的 IP、端口和认证信息。
    /// </summary>
    public partial class ManuallySettingsViewModel : ObservableValidator
    {
        private const string ScreenName = "proxy";

        /// <summary>
        /// These lookups use GetService and yield null when nothing is registered, so their users
        /// guard with null checks.
        /// </summary>
        private IDialogService _dialogService => Ioc.Default.GetService<IDialogService>();
        private ILoggerService _loggerService => Ioc.Default.GetService<ILoggerService>();
        private ConnectSettingsViewModel connectSettingVM => Ioc.Default.GetService<ConnectSettingsViewModel>();
        private Window? _settingParent => Ioc.Default.GetService<IWindowService>()?.GetSettingWindow();

        /// <summary>
        /// 通过此接口连接手动代理，并应用代理设置。
        /// </summary>
        private IProxyPipeService _proxyPipeService
            => Ioc.Default.GetRequiredService<IProxyPipeService>();

        /// <summary>
        /// 流量协议类型
        /// </summary>
        public string Type
        {
            get => type;
            set
            {
                // The third argument makes ObservableValidator validate Type as it is set.
                // IsCanSubmit becomes true even if the value did not change.
                SetProperty(ref type, value, true);
                IsCanSubmit = true;
                
                IsManualProxyInfoChanged = IsAnyProxyInfoChanged();
                
                // Only the exact text "HTTP/HTTPS" logs http. Any other value, including "SOCKS",
                // logs socks.
                if (value == "HTTP/HTTPS")
                {
                    _loggerService?.NLOGEvent(ScreenName, "select", "http");
                }
                else
                {
                    _loggerService?.NLOGEvent(ScreenName, "select", "socks");
                }
            }
        }


        [GeneratedRegex("[^\\x21-\\x7e]")]
        public static partial Regex ServerRegex();

        /// <summary>
        /// 服务端节点 IP
        /// </summary>
        public string Server
        {
            get => server;
            set
            {
                SetProperty(ref server, ServerRegex().Replace(value, ""), true);
                IsCanSubmit = true;
                
                IsManualProxyInfoChanged = IsAnyProxyInfoChanged();
            }
        }

        /// <summary>
        /// Matches every non-digit, so the Port setter turns "80a80" into "8080".
        /// </summary>
        [GeneratedRegex("[^\\d]")]
        public static partial Regex PortRegex();

        /// <summary>
        /// 端口
        /// </summary>
        public string Port
        {
            get => port;
            set
            {
                var digits = PortRegex().Replace(value, "");

                // Truncation comes before SetProperty, so change notification and validation see
                // the stored text. For example, "1234567" is stored and shown as "12345".
                if (digits.Length > 5)
                {
                    digits = digits.Substring(0, 5);
                }
                SetProperty(ref port, digits, true);

                IsCanSubmit = true;
                
                IsManualProxyInfoChanged = IsAnyProxyInfoChanged();
            }
        }

        /// <summary>
        /// 认证账户
        /// </summary>
        public string User
        {
            get => user;
            set
            {
                SetProperty(ref user, value, true);
                IsCanSubmit = true;
                
                IsManualProxyInfoChanged = IsAnyProxyInfoChanged();
            }
        }

        /// <summary>
        /// 认证密码
        /// </summary>
        public string Pwd
        {
            get => pwd;
            set
            {
                SetProperty(ref pwd, value, true);
                IsCanSubmit = true;
                
                IsManualProxyInfoChanged = IsAnyProxyInfoChanged();
            }
        }

        private string type = "HTTP/HTTPS";
        private string server = string.Empty;
        private string port = string.Empty;
        private string user = string.Empty;
        private string pwd = string.Empty;

        private bool canSubmit;
        private bool isManualProxyInfoChanged;
        public bool IsCanSubmit
        {
            get => canSubmit;
            set
            {
                if (canSubmit == value)
                {
                    return;
                }
                SetProperty(ref canSubmit, value);
            }
        }
        /// <summary>
        /// 发送消息，判断当前输入框的值是否是重新配置代理的值。
        /// </summary>
        public bool IsManualProxyInfoChanged
        {
            get => isManualProxyInfoChanged;
            set
            {
                // The message goes out on every assignment, even when the value is unchanged.
                // WeakReferenceMessenger delivers it synchronously before the field is updated, so
                // a handler that reads this property during Send still sees the previous value.
                WeakReferenceMessenger.Default.Send(new NotiManualProxyInfoChanged(value));
                SetProperty(ref isManualProxyInfoChanged, value);
            }
        }

        [ObservableProperty]
        private Brush backgroundServerPort;
        [ObservableProperty]
        private Brush backgroundUserPassword;

        private Visibility isRecVisible;
        public Visibility IsRecVisible
        {
            get { return isRecVisible; }
            set { SetProperty(ref isRecVisible, value); }
        }

        public ObservableCollection<string> ComboBoxItems
        {
            // A new collection is built on every get, holding the fixed strings "HTTP/HTTPS" and
            // "SOCKS"; the Type setter compares against the first.
            get { return new() { "HTTP/HTTPS", "SOCKS" }; }
        }

        public ICommand SubmitCommand { get; }

        public ManuallySettingsViewModel()
        {
            SubmitCommand = new RelayCommand(Submit);

            IsRecVisible = Visibility.Visible;

            // 每次打开连接设置窗口时，刷新此tab的显示内容，否则若有新的值发生，依旧显示默认值。
            BackgroundServerPort = Brushes.Transparent;
            BackgroundUserPassword = Brushes.Transparent;

            // If check manually, show recently info.
            if (connectSettingVM is not null)
            {
                var proxySetting = connectSettingVM.ProxySetting;

                // The fields are assigned directly so the setters don't log a select event, strip
                // characters or validate. The OnPropertyChanged calls below then update the
                // bindings.
                type = proxySetting.ProxyType;
                server = proxySetting.ServerIp;
                port = proxySetting.ServerPort;
                user = proxySetting.UserId;
                pwd = proxySetting.Password;

                IsCanSubmit = true;
                // The values were just copied from the same ProxySetting that
                // IsAnyProxyInfoChanged compares against, so this normally broadcasts false.
                IsManualProxyInfoChanged = IsAnyProxyInfoChanged();
                
                OnPropertyChanged(nameof(Type));
                OnPropertyChanged(nameof(Server));
                OnPropertyChanged(nameof(Port));
                OnPropertyChanged(nameof(User));
                OnPropertyChanged(nameof(Pwd));
            }
        }

        /// <summary>
        /// Called to explicitly initialize current view's setting.
        /// </summary>
        public void Initialize()
        {
            IsCanSubmit = false;
            // Sends the message directly instead of setting IsManualProxyInfoChanged, so the
            // stored flag keeps its value.
            WeakReferenceMessenger.Default.Send(new NotiManualProxyInfoChanged(false));
        }

        private bool IsAnyProxyInfoChanged()
        {
            if (connectSettingVM is null)
                return false;

            // A difference in any one field makes the result true. Comparison is ordinal string
            // equality, so a saved port "8080" against input "08080" counts as changed.
            return Type != connectSettingVM.ProxySetting.ProxyType ||
                   Server != connectSettingVM.ProxySetting.ServerIp ||
                   Port != connectSettingVM.ProxySetting.ServerPort ||
                   User != connectSettingVM.ProxySetting.UserId ||
                   Pwd != connectSettingVM.ProxySetting.Password;
        }

        /// <summary>
        /// 将用户界面的代理配置参数提交给 ProxyPipeService，连接成功后应用代理。
        /// </summary>
        private void Submit()
        {
            _loggerService?.NLOGEvent(ScreenName, "confirm", "save");

            // Validates every property, including fields the user never edited.
            ValidateAllProperties();

            // Submitting stays disabled until the continuation re-enables it on the UI thread,
            // which prevents a second submission while connecting.
            IsCanSubmit = false;

            var popProgressWindow = _dialogService?.ShowProgressDialog(true, null, _settingParent);
            // The connection runs off the UI thread so the progress dialog can show. The
            // continuation is not marshalled to the UI thread, which is why the UI work below goes
            // through the dispatcher.
            Task.Run<string>(()=> _proxyPipeService?.ConnectManualProxy(Type, Server, Port, User, Pwd)).ContinueWith((t) =>
            {
                // A null result or a faulted task, including when the pipe service is unavailable,
                // is treated as a connection failure.
                string connectProxyResult = "connect_failed";
                if (t.IsCompletedSuccessfully && t.Result is not null)
                {
                    connectProxyResult = t.Result;
                }

                // Invoke blocks the continuation thread until the UI work has finished.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsCanSubmit = true;
                    _dialogService?.ShowProgressDialog(false, popProgressWindow);
                    // Each result clears both highlights first, so only the fields behind this
                    // result's failure stay marked.
                    BackgroundServerPort = Brushes.Transparent;
                    // Each result first clears both highlights, so a field marked by an earlier
                    // failure loses its mark.
                    BackgroundUserPassword = Brushes.Transparent;
                    // 鉴权失败时的处理。
                    if (connectProxyResult == "auth_failed")
                    {
                        // The new brush marks the user and password fields as the cause of the
                        // failure.
                        BackgroundUserPassword = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fff4f4"));
                        _dialogService?.Alert(Resources.hybrid_proxy_failuserpass_title, Resources.hybrid_proxy_failuserpass, _settingParent, true);
                        return;
                    }
                    // 服务器代理连接失败。
                    if (connectProxyResult == "connect_failed")
                    {
                        // The new brush marks the server and port fields, including when the
                        // result was null or the task faulted.
                        BackgroundServerPort = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fff4f4"));
                        _dialogService?.Alert(Resources.hybrid_proxy_failproxyserver_title, Resources.hybrid_proxy_failproxyserver, _settingParent, true);
                        return;
                    }
                    // 服务器代理连接成功。
                    if (connectProxyResult == "success")
                    {
                        _dialogService?.Alert(LocalizedString.GetString("hybrid_proxy_rerun"), "", _settingParent);
                        // The proxy is applied only after a successful connection, following the
                        // rerun alert.
                        _proxyPipeService?.ApplyProxy();
                    }
                }));
            });
        }
    }
}
