/*
 * Page bound to the OnboardViewModel passed in. The view model can close the hosting window by
 * invoking CloseWindowDelegate. OnboardPage_Closing passes the window's Closing event on to the
 * view model's OnClose, so the view model can cancel the close.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.ViewModels;
using Models.Messages;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static StorageService.UICore.ViewModels.BaseViewModel;

namespace StorageService.DalsaNix.Views.Onboard
{
    /// <summary>
    /// OnboardPage.xaml 的互動邏輯
    /// </summary>
    public partial class OnboardPage : Page
    {
        public OnboardPage(OnboardViewModel viewModel)
        {
            InitializeComponent();
            viewModel.CloseWindowDelegate += CloseWindow;
            DataContext = viewModel;
        }

        /// <summary>
        /// Looked up on each access; it is null while the page is not inside a window, which is why
        /// CloseWindow uses a null-conditional call.
        /// </summary>
        private Window window => Window.GetWindow(this);

        private void CloseWindow()
        {
            window?.Close();
        }

        public void OnboardPage_Closing(object? sender, CancelEventArgs e)
        {
            (this.DataContext as OnboardViewModel)?.OnClose(sender, e);
        }
    }
}
