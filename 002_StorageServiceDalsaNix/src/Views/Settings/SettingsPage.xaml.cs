/*
 * Runs the settings side menu and swaps the content frame between settings pages, each resolved
 * from the Ioc container when its menu button is checked. Every Checked handler first asks
 * IsCanNavigate, which refuses to reopen the page already shown and, when leaving the connect page
 * with unsaved user edits, asks the user before allowing the switch. The _nagigateFromOutside flag
 * marks navigations started by code, either the initial selection or NavigateTo, so that these are
 * not written to the event log. Each handler that navigates clears the flag afterwards.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CalriRen.NLogger;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels.Settings;
using StorageService.DalsaNix.Views.Settings.Sync11;
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Settings
{
    public partial class SettingsPage : Page
    {
        /// <summary>
        /// The menu button of the page currently shown, compared by reference in IsCanNavigate;
        /// null until the first navigation.
        /// </summary>
        private object lastPage;
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// True while a navigation is being triggered by code rather than a click, so that
        /// navigation is not logged.
        /// </summary>
        private bool _nagigateFromOutside;
        /// <summary>
        /// Resolved as a field initializer, before the constructor body runs, so InitSettingMenu
        /// can read Status.
        /// </summary>
        SettingsViewModel viewModel = Ioc.Default.GetRequiredService<SettingsViewModel>();

        public SettingsPage(ILoggerService loggerService)
        {
            InitializeComponent();
            DataContext = viewModel;
            _loggerService = loggerService;
            // Must follow InitializeComponent, because it sets IsChecked on buttons named in the
            // XAML.
            InitSettingMenu();
        }


        /// <summary>
        /// Picks the first page: Signed-out users land on the information page, everyone else on basic
        /// settings. Setting IsChecked raises Checked, which performs the navigation.
        /// </summary>
        private void InitSettingMenu()
        {
            // The first page is chosen by code, so its navigation is not logged.
            _nagigateFromOutside = true;

            if (viewModel.Status == SettingsViewModel.UserStatus.Logout)
                information.IsChecked = true;
            else
                basicSetting.IsChecked = true;
        }

        private void NavigateBasicSettingPage(object sender, RoutedEventArgs e)
        {
            if (!IsCanNavigate(basicSetting))
                return;
            // Only user clicks reach the log; the three strings identify the menu item that was
            // clicked.
            if (!_nagigateFromOutside)
                _loggerService.NLOGEvent("settings", "lnb", "basicset");
            var newPage = Ioc.Default.GetRequiredService<BasicSettingsPage>();
            pageContent.Navigate(newPage);
            _nagigateFromOutside = false;
        }

        private void NavigateSyncSettingPage(object sender, RoutedEventArgs e)
        {
            if (!IsCanNavigate(syncSetting))
            {
                return;
            }

            if (!_nagigateFromOutside)
                _loggerService.NLOGEvent("settings", "lnb", "syncset");
            var newPage = Ioc.Default.GetRequiredService<Sync11Page>();
            pageContent.Navigate(newPage);
            _nagigateFromOutside = false;
        }

        private void NavigateInfoSettingPage(object sender, RoutedEventArgs e)
        {
            if (!IsCanNavigate(information))
            {
                return;
            }

            if (!_nagigateFromOutside)
                _loggerService.NLOGEvent("settings", "lnb", "infotab");
            var newPage = Ioc.Default.GetRequiredService<InfoSetting>();
            pageContent.Navigate(newPage);
            // The info view model is refreshed every time this tab opens. When
            // NavigateTo(Information) led here, it has already refreshed once before checking the
            // button.
            var infoSettingVM = Ioc.Default.GetRequiredService<InfoSettingViewModel>();
            infoSettingVM.Refresh();
            _nagigateFromOutside = false;
        }

        private void NavigateFileNotiSettingPage(object sender, RoutedEventArgs e)
        {
            if (!IsCanNavigate(fileNotice))
            {
                return;
            }

            if (!_nagigateFromOutside)
                _loggerService.NLOGEvent("settings", "lnb", "notiset");
            var newPage = Ioc.Default.GetRequiredService<FileNotiSetting>();
            pageContent.Navigate(newPage);
            _nagigateFromOutside = false;
        }

        private void NavigateConnectSettingPage(object sender, RoutedEventArgs e)
        {
            if (!IsCanNavigate(connect))
            {
                return;
            }

            if (!_nagigateFromOutside)
                _loggerService.NLOGEvent("settings", "lnb", "proxyset");
            var newPage = Ioc.Default.GetRequiredService<ConnectSettingsPage>();
            pageContent.Navigate(newPage);
            _nagigateFromOutside = false;
        }

        private void NavigateFaqSettingPage(object sender, RoutedEventArgs e)
        {
            if (!IsCanNavigate(freQuestion))
            {
                return;
            }

            // The FAQ page is never logged; like the others it clears the outside-navigation flag.
            var newPage = Ioc.Default.GetRequiredService<FaqSetting>();
            pageContent.Navigate(newPage);
            _nagigateFromOutside = false;
        }

        /// <summary>
        /// Returns whether the content frame may switch to the page of navigateObject, and records
        /// it as lastPage when it may. For example, when connect is shown with unsaved edits and
        /// the user clicks syncSetting, confirming discards the edits and allows the switch;
        /// declining keeps the connect page.
        /// </summary>
        private bool IsCanNavigate(object navigateObject)
        {
            // Reselecting the page already shown does nothing.
            if (lastPage == navigateObject)
                return false;

            if (lastPage == connect)
            {
                var viewModel = Ioc.Default.GetRequiredService<ConnectSettingsViewModel>();

                if (viewModel.HasSettingChangedByUser())
                {
                    var dialogService = Ioc.Default.GetService<IDialogService>();
                    // Confirming discards the connect page's edits through Refresh and lets the
                    // switch go ahead.
                    if (dialogService.Confirm(UICore.Properties.Resources.Setting_save_tabmoving, "", Window.GetWindow(this)))
                    {
                        viewModel.Refresh();
                        lastPage = navigateObject;
                        return true;
                    }

                    //不切換
                    connect.IsChecked = true;
                    // Rechecking connect restores the menu selection. The Checked event this
                    // raises is rejected by IsCanNavigate, because lastPage is still connect, so
                    // no new navigation happens.
                    return false;
                }
            }

            // Reached when the switch needs no confirmation, including any switch away from a page
            // other than connect.
            lastPage = navigateObject;

            return true;
        }

        /// <summary>
        /// Opens a settings page from code by checking its menu button; the resulting Checked
        /// handler performs the navigation without logging it.
        /// </summary>
        public void NavigateTo(SettingsViewModel.SettingsPageIndex page)
        {
            _nagigateFromOutside = true;

            switch (page)
            {
                case SettingsViewModel.SettingsPageIndex.SyncSetting:
                    syncSetting.IsChecked = true;
                    break;
                case SettingsViewModel.SettingsPageIndex.FileNotification:
                    fileNotice.IsChecked = true;
                    break;
                case SettingsViewModel.SettingsPageIndex.Connect:
                    connect.IsChecked = true;
                    break;
                case SettingsViewModel.SettingsPageIndex.Information:
                    // GetService tolerates a missing registration here, so the refresh is simply
                    // skipped when there is no view model.
                    var viewModel = Ioc.Default.GetService<InfoSettingViewModel>();
                    viewModel?.Refresh();
                    information.IsChecked = true;
                    break;
                case SettingsViewModel.SettingsPageIndex.FrequencyQuestion:
                    freQuestion.IsChecked = true;
                    break;
                // Any other index, including basic settings itself, opens the basic settings page.
                default:
                    basicSetting.IsChecked = true;
                    break;
            }
        }
    }


}
