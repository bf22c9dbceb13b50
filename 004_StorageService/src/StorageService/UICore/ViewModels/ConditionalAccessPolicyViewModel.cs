/*
 * Drives the conditional access window and a related error dialog from messenger messages. Each
 * handler marshals its work onto the WPF dispatcher so that UI changes run on the UI thread. A
 * policy message fills in the description and shows the window, which also disables all sync
 * items. A domain message shows an error dialog whose OK button logs out. The Refresh and Logout
 * commands hide the window before sending their pipe request.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Models;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using System.Windows;
using StorageService.UICore.ViewModels.Dialogs;
using StorageService.UICore.ViewModels.Settings.Sync11;

namespace StorageService.UICore.ViewModels
{
    public partial class ConditionalAccessPolicyViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved on every access, not cached; GetRequiredService throws when nothing is
        /// registered.
        /// </summary>
        private IWindowService _windowService => Ioc.Default.GetRequiredService<IWindowService>();

        private IDialogService _dialogService => Ioc.Default.GetRequiredService<IDialogService>();

        private ICAPPipeService _pipeService
            => Ioc.Default.GetRequiredService<ICAPPipeService>();

        /// <summary>
        /// [ObservableProperty] generates the public bindable properties; the starting texts come
        /// from localized resources.
        /// </summary>
        [ObservableProperty] private string title = Resources.exp_conditional_access_title;

        [ObservableProperty] private string description = Resources.exp_conditional_access_sub;

        [ObservableProperty] private string refreshButton = Resources.exp_conditional_access_re;

        [ObservableProperty] private string logoutButton = Resources.IDS_LOGIN_SWITCH_ACCOUNT;

        public ConditionalAccessPolicyViewModel() : base()
        {
            // Weak registration does not keep this view model alive.
            WeakReferenceMessenger.Default.Register<ConditionalAccessPolicyModel>(this, OnCAPReceived);

            WeakReferenceMessenger.Default.Register<DomainAclModel>(this, OnDomainAclReceived);
        }

        [RelayCommand]
        private void RefreshAction()
        {
            _windowService.ShowCAPWindow(false);
            _pipeService.Refresh();
        }

        [RelayCommand]
        private void LogoutAction()
        {
            _windowService.ShowCAPWindow(false);
            _pipeService.Logout();
        }

        private void OnDomainAclReceived(object recipient, DomainAclModel message)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // GetService yields null when the dialog is unregistered; in that case the ?.
                // calls are skipped and ShowUpdateAlert receives null.
                var dialog = Ioc.Default.GetService<ErrorRedIconConfirmDialogViewModel>();

                dialog?.SetDialogStyle(Models.Enum.DialogStyle.UseBtnOk);
                dialog?.SetCloseBtnVisibility(false);
                dialog?.SetContentSyle(Models.Enum.DialogContentStyle.UseContentOnly);
                dialog?.SetTitle(Resources.IDS_WEB_LOGIN_ERROR14.Replace("{{ip}}", message.Description));
                // The close button is hidden, and OK requests logout over the pipe.
                dialog?.SetOKCommand(() =>
                {
                    _pipeService.Logout();
                });
                _dialogService.ShowUpdateAlert(dialog);
            });

        }

        private void OnCAPReceived(object recipient, ConditionalAccessPolicyModel message)
        {
            // WPF Dispatcher 사용 시 Application 인스턴스 필요
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // The template is re-read from resources each time, so a second message replaces
                // the earlier value instead of finding no placeholder left.
                Description = Resources.exp_conditional_access_sub.Replace("{{ip}}", message.Description);
                ShowConditionalAccessPolicy(true);
            });
        }

        public virtual void ShowConditionalAccessPolicy(bool show)
        {
            _windowService.ShowCAPWindow(show);

            // Only showing disables the sync items, and that work is queued on the dispatcher;
            // hiding leaves them unchanged.
            if (show)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    Ioc.Default.GetRequiredService<Sync11ViewModel>().DisableAllSyncItems();
                });
            }
        }

        public virtual bool CheckConditionalAccessPolicy()
        {
            return _pipeService.CheckAccess();
        }

    }
}
