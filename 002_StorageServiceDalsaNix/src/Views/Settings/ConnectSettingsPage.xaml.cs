/*
 * Settings page that initializes its ConnectSettingsViewModel before binding to it and refreshes
 * it each time the page loads. NavigatePage switches the content frame to a page chosen by a
 * setting type string.
 */
using StorageService.UICore.ViewModels.Settings;
using CommunityToolkit.Mvvm.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace StorageService.DalsaNix.Views.Settings
{
    /// <summary>
    /// ConnectSettingsPage.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectSettingsPage : Page
    {
        private ConnectSettingsViewModel viewModel;
        public ConnectSettingsPage(ConnectSettingsViewModel vm)
        {
            // Initialize runs before the view model becomes the DataContext, so the first bindings
            // see it already initialized.
            vm.Initialize();
            DataContext = viewModel = vm;
            InitializeComponent();
            Loaded += ConnectSettingsPage_Loaded;
        }

        private void ConnectSettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                viewModel.Refresh();
            });
        }
        public void NavigatePage(string type)
        {
            // When ContentFrame is null, this creates a 462 by 444 frame with hidden navigation UI
            // that starts on LandingPage, and assigns it to the field.
            if (ContentFrame == null)
            {
                ContentFrame = new Frame()
                {
                    NavigationUIVisibility = NavigationUIVisibility.Hidden,
                    Width = 462,
                    Height = 444,
                    Source = new Uri("./src/Views/Settings/LandingPage.xaml", UriKind.Relative)
                };
            }
            // Only "Manually" shows a different page. "NoneSetting", "WindowSetting" and every
            // other string show a new LandingPage.
            switch (type)
            {
                case "NoneSetting":
                    Dispatcher.Invoke(() =>
                    {
                        ContentFrame.Navigate(new LandingPage());
                    });
                    return;
                case "WindowSetting":
                    Dispatcher.Invoke(() =>
                    {
                        ContentFrame.Navigate(new LandingPage());
                    });
                    return;
                case "Manually":
                    Dispatcher.Invoke(() =>
                    {
                        // GetService returns null when ManualSettingsPage is not registered in the
                        // container.
                        ContentFrame.Navigate(Ioc.Default.GetService<ManualSettingsPage>());
                    });
                    return;
                default:
                    Dispatcher.Invoke(() =>
                    {
                        ContentFrame.Navigate(new LandingPage());
                    });
                    return;
            }
        }
    }
}
