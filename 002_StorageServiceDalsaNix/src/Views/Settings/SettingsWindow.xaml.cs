/*
 * Builds the settings window around a SettingsPage resolved from the container. Closing through
 * the title bar goes through OnCloseCallback, which lets the user keep or discard unsaved
 * connect-setting edits.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels.Settings;
using StorageService.DalsaNix.Views.Settings;
using System.Windows;

namespace StorageService.DalsaNix.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : DalsaNixWindowBase
    {
        /// <summary>
        /// Becomes true once any instance has been constructed and is never reset in this class.
        /// </summary>
        public static bool IsCreated { get; private set; } = false;

        public SettingsWindow()
        {
            InitializeComponent();
            titleBar.OnCloseCallback = OnCloseCallback;

            var settingsPage = Ioc.Default.GetRequiredService<SettingsPage>();
            navframe.Navigate(settingsPage);
            IsCreated = true;
        }

        /// <summary>
        /// The title bar closes the window only when this returns true. If there is no connect view
        /// model, no user change or no dialog service, closing goes ahead; otherwise the user's
        /// answer decides.
        /// </summary>
        private bool OnCloseCallback()
        {
            var connectVM = Ioc.Default.GetService<ConnectSettingsViewModel>();
            if (connectVM?.HasSettingChangedByUser() == true)
            {
                var dialogService = Ioc.Default.GetService<IDialogService>();
                if (dialogService != null)
                {
                    if (dialogService.Confirm(UICore.Properties.Resources.Setting_Close_NotSaving, "", this) == true)
                    {
                        //確定關閉，回復勾選前的資料
                        connectVM.Refresh();
                        return true;
                    }
                    else
                        return false;
                }
            }

            return true;
        }


    }
}
