/*
 * Turns notice messages from the WeakReferenceMessenger into bindable UI state and window or
 * dialog calls, and sends the user's choices back through INoticePipeService. Each incoming
 * handler queues its work on the WPF dispatcher. Incoming lists go into NoticeList and open the
 * notice window. Incoming details and update alerts both end in _SetNoticeDetailContent, which
 * sets the detail page's URL, UUID and button flags before the detail window opens. SelectedNotice
 * links a detail view to DoUpgrade, and a logout empties the list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen.NLogger;
using StorageService.UICore.Common;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels.Dialogs;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace StorageService.UICore.ViewModels
{
    public partial class NoticeViewModel : BaseViewModel
    {
        /// <summary>
        /// Services are looked up in the Ioc container on every access rather than cached, so the
        /// container must be configured before any member that uses them runs.
        /// </summary>
        private IWindowService _windowService => Ioc.Default.GetRequiredService<IWindowService>();
        private IDialogService _dialogService => Ioc.Default.GetRequiredService<IDialogService>();
        private INoticePipeService _pipeService => Ioc.Default.GetRequiredService<INoticePipeService>();

        [ObservableProperty]
        string noticeTitle = Resources.IDS_TITLE_NOTICE;
        [ObservableProperty]
        string noticeDetailCancel = Resources.IDS_LATER;
        [ObservableProperty]
        string noticeDetailOK = Resources.IDS_NOTICE_UPDATEVIEW;
        [ObservableProperty]
        string noticeListNoItem = Resources.NOTICE_NOITEM;
        [ObservableProperty]
        bool noticeDetailOKStatus = true;
        [ObservableProperty]
        bool noticeDetailCancelStatus = true;
        [ObservableProperty]
        bool noticeDetailBorderStatus = true;
        [ObservableProperty]
        string noticeDetailContent = string.Empty;
        [ObservableProperty]
        string noticeDetailUuid = string.Empty;
        [ObservableProperty]
        private NoticeModel selectedNotice;
        [ObservableProperty]
        private NoticeModel alertNotice;
        public ObservableCollection<NoticeModel> NoticeList { get; set; } = new ObservableCollection<NoticeModel>();

        public NoticeViewModel()
        {
            // The handlers can run on whatever thread sends the message, which is why each one
            // marshals its work to the dispatcher before touching bound properties or windows.
            WeakReferenceMessenger.Default.Register<List<NoticeModel>>(this, OnNoticeListReceived);
            WeakReferenceMessenger.Default.Register<NoticeDetailModel>(this, OnNoticeDetailReceived);
            WeakReferenceMessenger.Default.Register<NoticeAlertModel>(this, OnNoticeAlertReceived);
            WeakReferenceMessenger.Default.Register<LoginStatus>(this, OnLoginStatusReceived);
        }
        private void OnNoticeAlertReceived(object recipient, NoticeAlertModel message)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // A non-forced alert uses the ordinary update text; a Forced alert switches the
                // text here and later restricts the dialog's buttons.
                string content = Resources.IDS_NOTICE_UPDATE;
                if (message.Type == (int)NoticeType.Forced)
                {
                    content = Resources.IDS_NOTICE_FORCE_UPDATE;
                }
                ErrorRedIconConfirmDialogViewModel errorRedIconConfirmDialogViewModel = Ioc.Default.GetRequiredService<ErrorRedIconConfirmDialogViewModel>();
                errorRedIconConfirmDialogViewModel.SetContentSyle(DialogContentStyle.UseContentAndHyperlink);
                errorRedIconConfirmDialogViewModel.SetTitle(Resources.IDS_NOTICE_AVAILABLE);
                errorRedIconConfirmDialogViewModel.SetContent(new List<string>() { content });
                errorRedIconConfirmDialogViewModel.SetHyperlink(Resources.IDS_NOTICE_DETAILS, "");
                errorRedIconConfirmDialogViewModel.SetOKButtonStr(Resources.IDS_NOTICE_UPDATEVIEW);
                errorRedIconConfirmDialogViewModel.SetCancelButtonStr(Resources.IDS_LATER);
                errorRedIconConfirmDialogViewModel.PersistOnCloseAll = true;
                if (message.Type == (int)NoticeType.Forced)
                {
                    // For a Forced alert the dialog shows only the OK button and hides its close
                    // button.
                    errorRedIconConfirmDialogViewModel.SetDialogStyle(DialogStyle.UseBtnOk);
                    errorRedIconConfirmDialogViewModel.SetCloseBtnVisibility(false);
                }
                // The hyperlink builds a SelectedNotice that carries only the alert's UUID, so
                // that DoUpgrade, triggered from the detail window, has a non-null notice to pass
                // to the pipe service.
                errorRedIconConfirmDialogViewModel.HyperLinkCommand = new RelayCommand(() =>
                {
                    SelectedNotice = new NoticeModel();
                    SelectedNotice.Uuid = message.Uuid;
                    this._SetNoticeDetailContent(message.Url, message.Uuid, message.Type);
                    this._windowService.ShowNoticeDetail(true);
                });
                errorRedIconConfirmDialogViewModel.ExtendedOkCommand = new RelayCommand(() =>
                {
                    _pipeService.UpgradeVersion(message);
                });
                // Choosing "later" sends the alert back to the pipe service to renew its popup
                // time instead of upgrading.
                errorRedIconConfirmDialogViewModel.ExtendedCancelCommand = new RelayCommand(() =>
                {
                    _pipeService.RenewNoticePopupTime(message);
                });
                _dialogService.ShowUpdateAlert(errorRedIconConfirmDialogViewModel);
            });
        }
        private void OnNoticeDetailReceived(object recipient, NoticeDetailModel message)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                _SetNoticeDetailContent(message.Url, message.Uuid, message.Type);
                _windowService.ShowNoticeDetail(true);
            });
        }
        private void OnNoticeListReceived(object recipient, List<NoticeModel> message)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // A null or empty list clears the collection; otherwise the received items are
                // added after any existing ones in the order received. The notice window opens in
                // both cases.
                if (message == null || message.Count == 0)
                {
                    NoticeList.Clear();
                }
                else
                {
                    foreach (var notice in message)
                    {
                        NoticeList.Add(notice);
                    }
                }
                _windowService.ShowNoticeWindow(true);
            });
        }

        /// <summary>
        /// Maps the notice type to the three visibility flags. For Important, all three are false.
        /// For Forced, OK and the border are true but Cancel is false. Any other value sets all
        /// three to true.
        /// </summary>
        private void _SetNoticeDetailContent(string url, string uuid, int type)
        {
            NoticeDetailContent = url;
            NoticeDetailUuid = uuid;
            if (type == (int)NoticeType.Important)
            {
                NoticeDetailOKStatus = false;
                NoticeDetailCancelStatus = false;
                NoticeDetailBorderStatus = false;
            }
            else if (type == (int)NoticeType.Forced)
            {
                NoticeDetailOKStatus = true;
                NoticeDetailCancelStatus = false;
                NoticeDetailBorderStatus = true;
            }
            else
            {
                NoticeDetailOKStatus = true;
                NoticeDetailCancelStatus = true;
                NoticeDetailBorderStatus = true;
            }
        }
        /// <summary>
        /// Only the first notice with a matching UUID is marked read; an unknown UUID changes
        /// nothing.
        /// </summary>
        public void RemoveNewMark(string uuid)
        {
            var notice = NoticeList.FirstOrDefault(n => n.Uuid == uuid);
            if (notice != null)
            {
                notice.IsRead = true;
            }
        }

        public void ShowNoticeList(bool show)
        {
            _windowService.ShowNoticeWindow(show);
        }
        public void ShowNoticeDetail(bool show)
        {
            _windowService.ShowNoticeDetail(show);
        }

        /// <summary>
        /// Records the clicked notice as SelectedNotice so a later DoUpgrade targets it, clears its
        /// new mark, then asks the pipe service to show its detail.
        /// </summary>
        [RelayCommand]
        private void OpenNoticeDetail(NoticeModel notice)
        {
            SelectedNotice = notice;
            RemoveNewMark(notice.Uuid);
            _pipeService.ShowNoticeDetail(notice);
        }

        /// <summary>
        /// When SelectedNotice is null, the upgrade request is skipped and only an error is logged;
        /// the detail window is closed either way.
        /// </summary>
        [RelayCommand]
        private void DoUpgrade()
        {
            if (SelectedNotice != null)
            {
                _pipeService.UpgradeVersion(SelectedNotice);
            }
            else
            {
                Ioc.Default.GetRequiredService<ILoggerService>().Error("SelectedNotice is null");
            }
            _windowService.ShowNoticeDetail(false);
        }
        /// <summary>
        /// Only a logout clears the list; a login status leaves existing notices in place.
        /// </summary>
        internal void OnLoginStatusReceived(object recipient, LoginStatus loginStatus)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (!loginStatus.IsLogin)
                {
                    NoticeList.Clear();
                }
            });
        }
    }
}
