/*
 * Window for sending logs that shows the trace page or the info page, following the view model's
 * CurrentPage. Every close, from the title bar or through Closing, first asks the view model's
 * CheckCancelAction. The window closes itself once IsCloseWnd turns true. Detail logging is
 * switched on when it loads, and it is centred over the settings window passed in.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.ViewModels;
using StorageService.UICore.ViewModels.Settings;
using StorageService.DalsaNix.Views.Progress;
using System.Windows;

namespace StorageService.DalsaNix.Views.Sendlog
{
    /// <summary>
    /// SendlogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SendlogWindow : DalsaNixWindowBase
    {
        private Settings.SettingsWindow mainSetting;
        private SendlogViewModel viewModel;

        public SendlogWindow(SendlogViewModel sendLogViewModel, Settings.SettingsWindow window)
        {
            InitializeComponent();
            PreferClose = true;
#pragma warning disable CA1416 // 驗證平台相容性
            // Builds below 22000, which are pre-Windows 11, get a style without rounded corners.
            if (Environment.OSVersion.Version.Build < 22000) Style = (Style)Application.Current.FindResource("ResponsiveWindowNoRound");
#pragma warning restore CA1416 // 驗證平台相容性
            Closing += SendlogWindow_Closing;
            mainSetting = window;
            viewModel = sendLogViewModel;
            TitleBar.OnCloseCallback = () => viewModel.CheckCancelAction();
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            // The initial page is set from the current value, because PropertyChanged only reports
            // later changes.
            SetContentPage(viewModel.CurrentPage);
            Loaded += SendlogWindow_Loaded;
        }

        private void SendlogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.TurnOnDetailLog();
        }

        private void SendlogWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is cancelled whenever CheckCancelAction returns false, which also covers
            // closes started by the view model through IsCloseWnd.
            e.Cancel = !viewModel.CheckCancelAction();
        }

        private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The cases compare against property name strings, so they must match the view model's
            // property names exactly.
            switch (e.PropertyName)
            {
                case "CurrentPage":
                    SetContentPage(viewModel.CurrentPage);
                    break;
                case "IsCloseWnd":
                    // Close raises Closing, so CheckCancelAction is asked again and can still
                    // cancel the close.
                    if (viewModel.IsCloseWnd) Close();
                    break;
            }
        }

        /// <summary>
        /// Any page value other than Trace shows the info page.
        /// </summary>
        private void SetContentPage(SendlogType page)
        {
            if (page == SendlogType.Trace)
            {
                var tracePage = Ioc.Default.GetRequiredService<SendlogTracePage>();
                navframe.Navigate(tracePage);
            }
            else
            {
                var infoPage = Ioc.Default.GetRequiredService<SendlogInfoPage>();
                navframe.Navigate(infoPage);
            }
        }

        /// <summary>
        /// Centres on the settings window using a fixed 500 by 487 size. For example, settings at
        /// Top 50 with Height 887 give Top = 50 + (887 − 487) / 2 = 250.
        /// </summary>
        protected override void OnAfterBaseWindowLoaded()
        {
            if (this.mainSetting == null) return;
            this.Left = mainSetting.Left + (mainSetting.Width - 500) / 2;
            this.Top = mainSetting.Top + (mainSetting.Height - 487) / 2;
        }
    }
}
