/*
 * View model for the send-log window. It offers two pages: Trace, where the user records a
 * detailed reproduction, and Info, where current logs are sent as they are. While recording is on,
 * both the client and the extension log at Trace level. A DispatcherTimer turns detail logging
 * back off after a fixed interval. Sends run on a background task through the pipe service, and
 * completion comes back as a SendlogModel message. The 0/1 flag _isSending is raised before each
 * send and cleared on completion or cancel, and it blocks overlapping sends.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen.NLogger;
using StorageService.UICore.Common;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels.Dialogs;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace StorageService.UICore.ViewModels
{
    public partial class SendlogViewModel : BaseViewModel
    {
        [ObservableProperty]
        private string title = Properties.Resources.IDS_SEND_LOG;

        [ObservableProperty]
        private string traceRadioButton = Properties.Resources.IDS_SEND_LOG_REENACT;

        [ObservableProperty]
        private string infoRadioButton = Properties.Resources.IDS_SEND_LOG_JUSTSEND;

        [ObservableProperty]
        private string toggleButton = Properties.Resources.IDS_SEND_LOG_REENACT_RECORD;

        [ObservableProperty]
        private string guideDescriptionTrace = Properties.Resources.IDS_SEND_LOG_REENACT_DESC;

        [ObservableProperty]
        private string guideDescriptionStep1 = Properties.Resources.IDS_SEND_LOG_REENACT_STEP1;

        [ObservableProperty]
        private string guideDescriptionStep2 = Properties.Resources.IDS_SEND_LOG_REENACT_STEP2;

        [ObservableProperty]
        private string guideDescriptionStep3 = Properties.Resources.IDS_SEND_LOG_REENACT_STEP3;

        [ObservableProperty]
        private string guideDescriptionInfo = Properties.Resources.IDS_SEND_LOG_JUSTSEND_DESC;

        [ObservableProperty]
        private string cancelButton = Properties.Resources.IDS_BTN_TEXT_CANCEL;

        [ObservableProperty]
        private string sendlogButton = Properties.Resources.IDS_SEND_LOG;

        /// <summary>
        /// These start values match the Trace page. The navigate and cancel paths always set the
        /// two radio flags as a pair.
        /// </summary>
        [ObservableProperty]
        private bool isTraceRadioButtonChecked = true;

        [ObservableProperty]
        private bool isInfoRadioButtonChecked;

        [ObservableProperty]
        private bool traceToggleButton = true;

        [ObservableProperty]
        private Visibility sendLogVisibility;

        [ObservableProperty]
        private SendlogType currentPage = SendlogType.Trace;

        /// <summary>
        /// CancelAction sets this to the result of CheckCancelAction.
        /// </summary>
        [ObservableProperty]
        private bool isCloseWnd = false;

        /// <summary>
        /// Each access resolves the service again from Ioc.Default, and GetRequiredService throws
        /// if it is not registered.
        /// </summary>
        private IDialogService _dialogService => Ioc.Default.GetRequiredService<IDialogService>();

        private ILoggerService _loggerService => Ioc.Default.GetRequiredService<ILoggerService>();

        private ISendlogPipeService _pipeService => Ioc.Default.GetRequiredService<ISendlogPipeService>();

        private DispatcherTimer _turnOffDetailLogTimer;

        /// <summary>
        /// 0 means idle and 1 means a send is in progress. It is an int so Interlocked and Volatile
        /// can be used, because the completion callback marshals its UI work to the dispatcher.
        /// </summary>
        private int _isSending = 0;

        public string Description => LocalizedString.GetString("IDS_SEND_LOG_DESC");

        public SendlogViewModel()
        {
            // With weak registration, the messenger does not keep this view model alive.
            WeakReferenceMessenger.Default.Register<SendlogModel>(this, OnSendLogDone);
            // The interval is 1 minute when the test menu is on and 24 hours otherwise. After that
            // long, the tick turns Trace logging off.
            _turnOffDetailLogTimer = new DispatcherTimer
            {
                Interval = AppConfig.IsTestMenuOn ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(24),
            };
            _turnOffDetailLogTimer.Tick += OnTurnOffDetailLogTimer_Tick;
        }

        private void OnTurnOffDetailLogTimer_Tick(object? sender, EventArgs e)
        {
            ToogleDetailLog(false);
        }

        public void TurnOnDetailLog()
        {
            ToogleDetailLog(true);
        }

        private void TurnOffDetailLog()
        {
            ToogleDetailLog(false);
        }

        /// <summary>
        /// This single switch keeps the toggle UI, both log levels and the timer in step. Turning
        /// on restarts the timer, so each call with true pushes the auto-off back a full interval,
        /// for example to 24 hours after the latest call.
        /// </summary>
        private void ToogleDetailLog(bool isOn)
        {
            TraceToggleButton = isOn; // toggle ui
            _AdjustLoglevel(isOn); // set log level

            if (isOn)
            {
                ResetTimer(); // enable timer
            }
            else
            {
                _turnOffDetailLogTimer.Stop(); // disable timer
            }
        }

        /// <summary>
        /// Stopping before starting restarts the countdown from zero instead of leaving it running.
        /// </summary>
        private void ResetTimer()
        {
            _turnOffDetailLogTimer.Stop();
            _turnOffDetailLogTimer.Start();
        }

        /// <summary>
        /// A null message counts as a failure. The busy flag is cleared right after the dialog is
        /// queued, before it actually appears.
        /// </summary>
        private void OnSendLogDone(object? sender, SendlogModel e)
        {
            var isSendLogSuccess = false;
            if (e != null)
            {
                isSendLogSuccess = e.SendSuccess;
            }

            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (isSendLogSuccess) _HandleSuccess();
                else _HandleFailure();
            });

            System.Threading.Interlocked.Exchange(ref _isSending, 0);
        }

        /// <summary>
        /// Leaving for the Info page ends detail logging.
        /// </summary>
        [RelayCommand]
        private void NavigateInfoAction()
        {
            _loggerService.NLOGEvent("info", "check", "justsend");
            IsTraceRadioButtonChecked = false;
            IsInfoRadioButtonChecked = true;
            CurrentPage = SendlogType.Info;
            TurnOffDetailLog();
        }

        [RelayCommand]
        private void NavigateTraceAction()
        {
            _loggerService.NLOGEvent("info", "check", "reenact");
            IsTraceRadioButtonChecked = true;
            IsInfoRadioButtonChecked = false;
            CurrentPage = SendlogType.Trace;
            TurnOnDetailLog();
        }

        /// <summary>
        /// The current TraceToggleButton value is taken as the requested state: true logs
        /// startrecord and turns detail logging on, and false does the reverse.
        /// </summary>
        [RelayCommand]
        private void TraceToggleAction()
        {
            if (TraceToggleButton == true)
                _loggerService.NLOGEvent("reproduce", "recordtogle", "startrecord");
            else
                _loggerService.NLOGEvent("reproduce", "recordtogle", "stoprecord");
            ToogleDetailLog(TraceToggleButton);
        }

        /// <summary>
        /// The steps run in order. If a send is already in progress, this returns, and
        /// _IsSendingLog has already shown its dialog. If the health check fails, the failure
        /// dialog appears and nothing is sent. The Info page sends at once. The Trace page with
        /// recording on asks for consent and sends only on OK. The Trace page with recording off
        /// shows a notice and sends nothing.
        /// </summary>
        [RelayCommand]
        private void SendlogAction()
        {
            _loggerService.NLOGEvent("reproduce", "agree", "sendrecord");
            if (_IsSendingLog())
            {
                return;
            }

            if (!_HealthCheck())
            {
                _HandleFailure();
                return;
            }

            if (IsInfoRadioButtonChecked)
            {
                _ExecuteSendlog();
            }
            else if (TraceToggleButton)
            {
                var dialog = new BaseDialogViewModel(DialogStyle.UseBtnCancelOk)
                {
                    TitleStr = Properties.Resources.ALERT_COLLECT_LOGS_PRIVATE,
                    OkBtnStr = Properties.Resources.IDS_BTN_TEXT_SEND,
                    CancelBtnStr = Properties.Resources.IDS_BTN_TEXT_CANCEL,
                    ExtendedOkCommand = new RelayCommand(_ExecuteSendlog),
                };
                _dialogService.ShowSendlogMessageDlg(dialog);
            }
            else
            {
                var dialog = new BaseDialogViewModel(DialogStyle.UseBtnOk)
                {
                    TitleStr = Properties.Resources.ALERT_LOG_PRIVATE_OFF,
                    OkBtnStr = Properties.Resources.IDS_BTN_TEXT_CONFIRM,
                };
                _dialogService.ShowSendlogMessageDlg(dialog);
            }
            // Every path that passed the busy and health checks reaches this, so detail logging
            // stops once a send is requested or refused.
            TurnOffDetailLog();
        }

        [RelayCommand]
        private void CancelAction()
        {
            IsCloseWnd = CheckCancelAction();
        }

        /// <summary>
        /// Returns false while a send is in progress, which keeps the window open. Otherwise it
        /// resets the selection to the Trace page and clears the busy flag. The log level is left
        /// as it is.
        /// </summary>
        public bool CheckCancelAction()
        {
            if (_IsSendingLog())
            {
                return false;
            }

            CurrentPage = SendlogType.Trace;
            IsCloseWnd = false;
            IsTraceRadioButtonChecked = true;
            IsInfoRadioButtonChecked = false;

            System.Threading.Interlocked.Exchange(ref _isSending, 0);
            return true;
        }

        /// <summary>
        /// The client level changes only when the logger is the concrete LoggerService. The
        /// extension is told through the pipe in every case. Turning off calls ResetLogLevel
        /// instead of setting a fixed level.
        /// </summary>
        private void _AdjustLoglevel(bool isTrace)
        {
            // adjust client log level
            if (_loggerService is LoggerService nloggerService)
            {
                if (isTrace == true)
                {
                    nloggerService.Level = LogLevel.Trace;
                }
                else
                {
                    nloggerService.ResetLogLevel();
                }
            }

            // adjust extention log level
            _pipeService.AdjustLogLevel(isTrace);
        }

        private bool _HealthCheck()
        {
            // A send is attempted only when the pipe service reports the explorer side as active.
            return _pipeService.CheckExplorerActive();
        }

        /// <summary>
        /// OK leads to _ContactSupportMessage, and Cancel just closes.
        /// </summary>
        private void _HandleSuccess()
        {
            var dialog = new BaseDialogViewModel(DialogStyle.UseBtnCancelOk)
            {
                TitleStr = Properties.Resources.IDS_SEND_LOG_DONE, //日誌已送出
                OkBtnStr = Properties.Resources.IDS_BTN_TEXT_ASK,  
                CancelBtnStr = Properties.Resources.IDS_BTN_TEXT_CLOSE,
                ExtendedOkCommand = new RelayCommand(_ContactSupportMessage),
            };
            _dialogService.ShowSendlogMessageDlg(dialog);
        }

        private void _HandleFailure()
        {
            var dialog = new BaseDialogViewModel(DialogStyle.UseBtnOk)
            {
                TitleStr = Properties.Resources.IDS_SEND_LOG_FAIL,
                OkBtnStr = Properties.Resources.IDS_BTN_TEXT_CONFIRM,
            };
            _dialogService.ShowSendlogMessageDlg(dialog);
        }

        /// <summary>
        /// When the flag is 1, this also queues the "still sending" dialog, so callers only need to
        /// return.
        /// </summary>
        public bool _IsSendingLog()
        {
            if (System.Threading.Volatile.Read(ref _isSending) == 1)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var dialog = new BaseDialogViewModel(DialogStyle.UseBtnOk) //仍在回報中
                    {
                        TitleStr = Properties.Resources.ALERT_LOG_SEND_ONGOING,
                        OkBtnStr = Properties.Resources.IDS_BTN_TEXT_CONFIRM,
                    };
                    _dialogService.ShowSendlogMessageDlg(dialog);
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// The flag is raised before Task.Run, so a second send issued before the task starts is
        /// already blocked.
        /// </summary>
        [RelayCommand]
        private void _ExecuteSendlog()
        {
            // The busy flag is raised before Task.Run, so a second send issued before the task
            // starts is already blocked by _IsSendingLog.
            System.Threading.Interlocked.Exchange(ref _isSending, 1);

            // The flag is not cleared when this task ends. Only the SendlogModel message or
            // CheckCancelAction resets it.
            Task.Run(() =>
            {
                _pipeService.SendLog();
            });
        }

        [RelayCommand]
        private void _ContactSupportMessage()
        {
            _loggerService.NLOGEvent("log", "link", "helpcenter");
            // The support request also runs on the thread pool, off the UI thread.
            Task.Run(() =>
            {
                _pipeService.SupportMsg();
            });
        }

        /// <summary>
        /// Reads the login state each time it is called. While logged out, the send UI is hidden
        /// and the title is blank.
        /// </summary>
        public void RefreshSendLogVisibility()
        {
            if (!Ioc.Default.GetRequiredService<AppStateModel>().IsLogin)
            {
                SendLogVisibility = Visibility.Collapsed;
                Title = string.Empty;
            }
            else
            {
                SendLogVisibility = Visibility.Visible;
                Title = Properties.Resources.IDS_SEND_LOG;
            }
        }
    }
}
