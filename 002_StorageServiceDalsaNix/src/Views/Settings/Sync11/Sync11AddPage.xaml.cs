/*
 * Binds the page to a container-resolved Sync11AddViewModel and gives the view model delegates to
 * fetch and close the hosting window. The window is looked up each time rather than stored. The
 * owning window forwards its Closing event through Sync11AddPage_Closing, handing the view model
 * the CancelEventArgs.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.ViewModels.Settings.Sync11;
using StorageService.DalsaNix.UserControls;
using StorageService.DalsaNix.Views.Settings;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Settings.Sync11
{
    public partial class Sync11AddPage : Page
    {
        /// <summary>
        /// Null while the page is not inside a window, which is why CloseWindow uses a null check.
        /// </summary>
        private Window window => Window.GetWindow(this);
        private Sync11AddViewModel viewModel;

        public Sync11AddPage()
        {
            InitializeComponent();
            viewModel = Ioc.Default.GetRequiredService<Sync11AddViewModel>();
            viewModel.GetWindowDelegate += GetWindow;
            viewModel.CloseWindowDelegate += CloseWindow;
            DataContext = viewModel;
        }

        private Window GetWindow()
        {
            return window;
        }

        private void CloseWindow()
        {
            window?.Close();
        }

        public void Sync11AddPage_Closing(object sender, CancelEventArgs e)
        {
            viewModel?.ContainerWnd_Closing(sender, e);
        }
    }
}
