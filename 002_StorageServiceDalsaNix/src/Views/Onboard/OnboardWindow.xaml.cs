/*
 * Window that hosts OnboardPage. It routes its own Closing event to that page, so the page's view
 * model decides whether a close goes ahead. It centres itself on screen once its content has been
 * rendered.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;
using StorageService.UICore.ViewModels.Settings;
using StorageService.DalsaNix.Views.Progress;
using System.Windows;

namespace StorageService.DalsaNix.Views.Onboard
{
    /// <summary>
    /// OnboardWindow.xaml 的互動邏輯
    /// </summary>
    public partial class OnboardWindow : DalsaNixWindowBase
    {
        public OnboardWindow()
        {
            InitializeComponent();
            PreferClose = true;
            var page = Ioc.Default.GetRequiredService<OnboardPage>();
            navframe.Navigate(page);
            // Subscribing to Closing lets OnboardViewModel.OnClose set Cancel on the event args
            // and stop the window from closing.
            Closing += page.OnboardPage_Closing;
            // Centring waits for ContentRendered, when the window's rendered size is known.
            ContentRendered += OnboardWindow_ContentRendered;
            // The window's DataContext is resolved separately from the page's view model, which
            // came in through the page's constructor.
            DataContext = Ioc.Default.GetRequiredService<OnboardViewModel>();
        }

        private void OnboardWindow_ContentRendered(object? sender, EventArgs e)
        {
            WindowUtility.CenterWindowOnScreen(this);
        }

        public Window window => this;
    }
}
