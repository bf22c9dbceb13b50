/*
 * Runs a two-page onboarding flow driven by WeakReferenceMessenger. It starts on OnboardPage1 and
 * moves to OnboardPage2 on a navigation message whose TargetPage is "Page2". A completion message
 * closes the window. OnboardWindowOpened is sent only after both handlers are registered. On
 * close, it opens the settings window on the sync page when the user is signed in and the access
 * policy check passes.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;
using StorageService.UICore.ViewModels.Settings;
using Models.Messages;
using StorageService.DalsaNix.Views.Progress;
using System.Windows;

namespace StorageService.DalsaNix.Views.Onboard
{
    /// <summary>
    /// OnboardWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OnboardWindowV2 : DalsaNixWindowBase
    {
        public OnboardWindowV2()
        {
            InitializeComponent();
            PreferClose = true;
            this.titleBar.Wnd = this;
            // Closing from the title bar always closes the window and reports true; OnClosed then
            // decides whether settings are shown.
            this.titleBar.OnCloseCallback = () =>
            {
                this.Close();
                return true;
            };
            DataContext = Ioc.Default.GetRequiredService<OnboardViewModelV2>();
            mainFrame.Navigate(Ioc.Default.GetRequiredService<OnboardPage1>());
            // Weak registrations do not keep the window alive. Because registering happens before
            // OnboardWindowOpened is sent, any navigation or completion message sent while that
            // message is handled is already received.
            WeakReferenceMessenger.Default.Register<OnboardNavigationMessage>(this, OnReceiveOnboardNavigationMessage);
            WeakReferenceMessenger.Default.Register<OnboardCompleteMessage>(this, OnReceiveOnboardCompleteMessage);
            WeakReferenceMessenger.Default.Send(new OnboardWindowOpened());
        }

        private void OnReceiveOnboardNavigationMessage(object sender, OnboardNavigationMessage e)
        {
            if (e == null) return;
            // Any other TargetPage value, including null, is ignored and the current page stays.
            if (e.TargetPage == "Page2")
            {
                mainFrame.Navigate(Ioc.Default.GetRequiredService<OnboardPage2>());
            }
        }


        private void OnReceiveOnboardCompleteMessage(object sender, OnboardCompleteMessage e)
        {
            if (e == null) return;
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // A missing AppStateModel counts as not signed in, because null compared with true is
            // false.
            bool isLogin = Ioc.Default.GetService<UICore.Models.AppStateModel>()?.IsLogin == true;
            // Settings open on the folder sync page only when signed in and passing the access policy
            // check.
            bool isPassConditionalAccess = Ioc.Default.GetService<ConditionalAccessPolicyViewModel>()?.CheckConditionalAccessPolicy() == true;
            if (isLogin && isPassConditionalAccess)
            {
                Ioc.Default.GetRequiredService<UICore.Services.IWindowService>()?.ShowSettingsWindow(SettingsViewModel.SettingsPageIndex.SyncSetting);
            }
            // The base handler runs after the settings window has been requested.
            base.OnClosed(e);
        }
    }
}
