/*
 * Turns each JSON message from the pipe into UI work. ProcMessage deserializes the text with
 * PipeMessageConverter into a PipeMessageModel, then picks one branch by its Action string. Most
 * branches cast Detail and broadcast it through WeakReferenceMessenger, often resolving a view
 * model from Ioc.Default first so a recipient exists. Branches that touch windows are queued to
 * the WPF dispatcher rather than run inline. Only "getLocalString" returns bytes; every other
 * action, and any unmatched one, returns null.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Models;
using CalriRen.NLogger;
using CalriRen.NPipe;
using StorageService.UICore.Common;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Models.Messages;
using StorageService.UICore.Models.Settings;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;
using StorageService.UICore.ViewModels.Dialogs;
using StorageService.UICore.ViewModels.Settings;
using StorageService.UICore.ViewModels.Settings.Sync11;
using StorageService.UICore.ViewModels.SyncError;
using StorageService.UICore.ViewModels.SyncOff;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using ZalneLix.Models.Dialog;

namespace StorageService.UICore.Comm;

public class PipeMessageHandler : INPipeMessageHandler
{
    private readonly ILoggerService _logger;
    private readonly IWindowService _windowService;

    /// <summary>
    /// _windowService comes from Ioc.Default, not a parameter, so IWindowService must be registered
    /// before this handler is built. Otherwise GetService yields null, which the later ?. calls
    /// tolerate.
    /// </summary>
    public PipeMessageHandler(ILoggerService logger)
    {
        _logger = logger;
        _windowService = Ioc.Default.GetService<IWindowService>();
    }
    /// <summary>
    /// A JSON null yields a null receiveMessage, so every ?. comparison fails and null is returned.
    /// Malformed JSON makes Deserialize throw JsonException out of this method.
    /// </summary>
    public byte[] ProcMessage(string message)
    {
        _logger.Debug(message, false);
        // The casts below only succeed if PipeMessageConverter has produced Detail as the matching
        // type for each action. A mismatch throws InvalidCastException, here or on the dispatcher
        // for queued branches.
        JsonSerializerOptions options = new()
        {
            Converters = { new PipeMessageConverter() },
        };
        PipeMessageModel? receiveMessage = JsonSerializer.Deserialize<PipeMessageModel>(message, options);
        // Login is tested on its own, outside the else-if chain that follows; since Action can
        // equal only one string, at most one branch runs. The account is stored in AppStateModel
        // before the broadcast, so recipients reading the app state already see it.
        if (receiveMessage?.Action == PipeActionString.Login && receiveMessage.Detail != null)
        {
            Ioc.Default.GetRequiredService<AppStateModel>().AccountData = ((AccountDataModel)receiveMessage.Detail);
            WeakReferenceMessenger.Default.Send((AccountDataModel)receiveMessage.Detail);
        }
        // Logout ignores Detail: it clears the stored account and broadcasts a new empty
        // AccountDataModel rather than null.
        if (receiveMessage?.Action == PipeActionString.Logout)
        {
            Ioc.Default.GetRequiredService<AppStateModel>().AccountData = null;
            WeakReferenceMessenger.Default.Send(new AccountDataModel());
        }
        else if (receiveMessage?.Action == PipeActionString.ShowTrayDialog && receiveMessage.Detail != null)
        {
            // If no TrayWindowViewModel is registered, the tray request is dropped silently.
            var trayViewModel = Ioc.Default.GetService<TrayWindowViewModel>();
            if (trayViewModel != null)
            {
                trayViewModel.ShowTrayWindow((TrayWindowModel)receiveMessage.Detail);
            }
        }
        else if (receiveMessage?.Action == PipeActionString.UpdateSyncItem && receiveMessage.Detail != null)
        {
            // Queued with BeginInvoke, so recipients get the sync item on the UI thread after
            // ProcMessage has already returned.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                WeakReferenceMessenger.Default.Send((SyncItemModel)receiveMessage.Detail);
            });
        }
        else if (receiveMessage?.Action == PipeActionString.UpdateSyncStatus && receiveMessage.Detail != null)
        {
            WeakReferenceMessenger.Default.Send((SyncStatusModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == PipeActionString.UpdateSyncProgress && receiveMessage.Detail != null)
        {
            WeakReferenceMessenger.Default.Send((SyncProgressModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == "showSettingDlg" && receiveMessage.Detail != null)
        {
            // The resolved SettingsViewModel is discarded. Resolving it only makes sure it has
            // been constructed before Send, because WeakReferenceMessenger delivers only to
            // recipients registered at that moment; later branches repeat this pattern.
            Ioc.Default.GetService<SettingsViewModel>();
            WeakReferenceMessenger.Default.Send((SettingTabModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == "setNoticeList" && receiveMessage.Detail != null)
        {
            Ioc.Default.GetService<NoticeViewModel>();
            WeakReferenceMessenger.Default.Send((List<NoticeModel>)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == "handleWindowsDisplay" && receiveMessage.Detail != null)
        {
            // Runs on the UI thread because it shows, hides or closes windows. An unrecognised
            // window name does nothing, and show is read but unused for "ALL".
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                string window = ((WindowDetail)receiveMessage.Detail).window;
                bool show = ((WindowDetail)receiveMessage.Detail).show;

                if (window == "noticeListDisplay")
                {
                    var noticeViewModel = Ioc.Default.GetService<NoticeViewModel>();
                    noticeViewModel?.ShowNoticeList(show);
                }
                else if (window == "noticeDetailDisplay")
                {
                    var noticeViewModel = Ioc.Default.GetService<NoticeViewModel>();
                    noticeViewModel?.ShowNoticeDetail(show);
                }
                else if (window == "ALL")
                {
                    // "ALL" closes every open window except those whose BaseDialogViewModel sets
                    // PersistOnCloseAll. Windows with any other DataContext, or none, are always
                    // closed.
                    foreach (Window win in Application.Current.Windows)
                    {
                        var viewModel = ((FrameworkElement)win).DataContext as BaseDialogViewModel;
                        if (viewModel == null || !viewModel.PersistOnCloseAll)
                        {
                            win.Close();

                            // After the close, the dialog's ExtendedCancelCommand also runs when
                            // it can execute; dialogs without that command are just closed.
                            if (((FrameworkElement)win).DataContext is BaseDialogViewModel vm && vm.ExtendedCancelCommand?.CanExecute(null) == true)
                                vm.ExtendedCancelCommand.Execute(null);
                        }
                    }
                }
                else if (window == "ConditionalAccessPolicyDisplay")
                {
                    var conditionalAccessPolicyViewModel = Ioc.Default.GetService<ConditionalAccessPolicyViewModel>();
                    conditionalAccessPolicyViewModel?.ShowConditionalAccessPolicy(show);
                }
            });
        }
        else if (receiveMessage?.Action == "setNoticeDetail")
        {
            if (receiveMessage.Detail != null)
            {
                Ioc.Default.GetService<NoticeViewModel>();
                WeakReferenceMessenger.Default.Send((NoticeDetailModel)receiveMessage.Detail);
            }
        }
        else if (receiveMessage?.Action == "showNoticeUpdateAlert")
        {
            if (receiveMessage.Detail != null)
            {
                Ioc.Default.GetService<NoticeViewModel>();
                WeakReferenceMessenger.Default.Send((NoticeAlertModel)receiveMessage.Detail);
            }
        }
        else if (receiveMessage?.Action == PipeActionString.RefreshSyncFail)
        {
            // Uses no Detail: the view model is asked to fetch its list again, and nothing happens
            // if it is not registered.
            var syncFailView = Ioc.Default.GetService<SyncFailViewModel>();
            syncFailView?.GetSyncFailList();
        }
        else if (receiveMessage?.Action == PipeActionString.GetSyncFailListResponse && receiveMessage.Detail != null)
        {
            WeakReferenceMessenger.Default.Send((SyncFailModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == PipeActionString.GetFaqLinksResponse && receiveMessage.Detail != null)
        {
            // The raw list is wrapped in FaqLinksModel, so recipients subscribe to that type
            // rather than to List<FaqLinkItem>.
            var items = (List<FaqLinkItem>)receiveMessage.Detail;
            WeakReferenceMessenger.Default.Send(new FaqLinksModel { Items = items });
        }
        else if (receiveMessage?.Action == PipeActionString.GetSyncConflictListResponse && receiveMessage.Detail != null)
        {
            WeakReferenceMessenger.Default.Send((SyncConflictModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == PipeActionString.InitBaseConfig && receiveMessage.Detail != null)
        {
            WeakReferenceMessenger.Default.Send((BasicSettngsModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == PipeActionString.GetLogInList)
        {
            // Uses as with no null check, so a missing or differently typed Detail still sends the
            // message, carrying a null list.
            WeakReferenceMessenger.Default.Send(new UpdateLoginListMessages(receiveMessage.Detail as List<LoginData>));
        }
        else if (receiveMessage?.Action == PipeActionString.SetSettings && receiveMessage.Detail != null)
        {
            WeakReferenceMessenger.Default.Send((SettingModels)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == PipeActionString.GoToExplorer && receiveMessage.Detail != null)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var virtualDriveInfo = (VirtualDriveInfo)receiveMessage.Detail;
                var naviService = Ioc.Default.GetService<INavigateService>();
                // The drive letter comes from the detail, and the settings window from the window
                // service is passed along, or null if that service was not resolved.
                naviService?.NavigateDriveToExplorer(virtualDriveInfo.DriveLetter, _windowService?.GetSettingWindow());
            });
        }
        else if (receiveMessage?.Action == PipeActionString.DoSendlog && receiveMessage.Detail != null)
        {
            _ = Ioc.Default.GetService<SendlogViewModel>();
            WeakReferenceMessenger.Default.Send((SendlogModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == "showOnboardDialog")
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // The brand is fixed to ZENDAVO here, whatever ProductUtil reports.
                Ioc.Default.GetRequiredService<IWindowService>().ShowOnboardWindow(Brand.ZENDAVO);
            });
        }
        else if (receiveMessage?.Action == PipeActionString.GetUpgradeStatus && receiveMessage.Detail != null)
        {
            Ioc.Default.GetService<InfoSettingViewModel>();
            WeakReferenceMessenger.Default.Send((global::Models.InfoSettingModel)receiveMessage.Detail);

        }
        else if (receiveMessage?.Action == PipeActionString.RefreshSync11Setting)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // If Sync11ViewModel already exists it is told to refresh. Otherwise it is only
                // resolved, which creates it, and no refresh message is sent.
                if (Sync11ViewModel.IsCreated)
                {
                    WeakReferenceMessenger.Default.Send(new Sync11RefreshList());
                }
                else
                {
                    Ioc.Default.GetService<Sync11ViewModel>();
                }
            });
        }
        else if (receiveMessage?.Action == PipeActionString.NotifySync11Error)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                Ioc.Default.GetService<Sync11ViewModel>();
                Ioc.Default.GetService<Sync11OffViewModel>();
                // A pattern match guards the send, so a null or other-typed Detail sends nothing
                // instead of throwing.
                if (receiveMessage.Detail is Sync11UpdateItemError item)
                {
                    WeakReferenceMessenger.Default.Send(item);
                }
            });
        }
        else if (receiveMessage?.Action == "setConditionalAccessPolicy" && receiveMessage.Detail != null)
        {
            Ioc.Default.GetService<ConditionalAccessPolicyViewModel>();
            WeakReferenceMessenger.Default.Send((ConditionalAccessPolicyModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == "showWindow" && receiveMessage.Detail != null)
        {
            var showWindowModel = (global::Models.ShowWindowModel)receiveMessage.Detail;
            // Runs on the calling thread rather than through the dispatcher, and is skipped when
            // the window service is null.
            _windowService?.ShowWindow(showWindowModel.WindowName, showWindowModel.IsShow);
        }
        else if (receiveMessage?.Action == "notifyLoginStatus" && receiveMessage.Detail != null)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                _ = Ioc.Default.GetService<Sync11OffViewModel>();
                _ = Ioc.Default.GetService<SettingsViewModel>();

                WeakReferenceMessenger.Default.Send((LoginStatus)receiveMessage.Detail);
            });
        }
        else if (receiveMessage?.Action == "refreshTraySettingContextMenuResponse" && receiveMessage.Detail != null)
        {
            WeakReferenceMessenger.Default.Send((global::Models.TraySettingContextMenuModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == "notifyNetworkChanged"
            && receiveMessage.Detail != null)
        {
            WeakReferenceMessenger.Default.Send((global::Models.NetworkModel)receiveMessage.Detail);
        }
        else if (receiveMessage?.Action == "setDomainAcl"
            && receiveMessage.Detail != null)
        {
            Ioc.Default.GetService<ConditionalAccessPolicyViewModel>();
            WeakReferenceMessenger.Default.Send((DomainAclModel)receiveMessage.Detail);

        }
        else if (receiveMessage?.Action == PipeActionString.NotiProxyChanged)
        {
            Ioc.Default.GetService<SystemProxyServices>();
            // Unlike most branches this runs even when Detail is null. Casting null succeeds, so
            // NotiSystemProxyChanged is then built with a null model.
            WeakReferenceMessenger.Default.Send(new NotiSystemProxyChanged((SystemProxyModel)receiveMessage.Detail));
        }
        else if (receiveMessage?.Action == PipeActionString.NotiProxyAuthenticateFail
            && receiveMessage.Detail != null)
        {
            Ioc.Default.GetService<SystemProxyServices>();
            WeakReferenceMessenger.Default.Send(new NotiAuthenticationFail((SystemProxyModel)receiveMessage.Detail));

        }
        else if (receiveMessage?.Action == "showMessageDlg"
            && receiveMessage.Detail != null)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                _ = Ioc.Default.GetService<MessageDialogViewModel>();
                // MessageDialogViewModel is resolved inside the dispatched action, on the UI
                // thread, so it exists before the dialog model is sent.
                WeakReferenceMessenger.Default.Send((MessageDlgModel)receiveMessage.Detail);
            });
        }
        else if (receiveMessage?.Action == "getLocalString" && receiveMessage.Detail != null)
        {
            var detail = (LocalizedStringsModel)receiveMessage.Detail;
            // The reply is the localized text encoded as UTF-8. LocalizedString falls back to the
            // key itself, so an unknown key returns the key's own bytes.
            string responseString = LocalizedString.GetString(detail.StringKey);
            return Encoding.UTF8.GetBytes(responseString);
        }
        // Reached by every other action and by unmatched ones, so none of them send reply data.
        return null;
    }
}
