/*
 * Page showing failed sync items. It gives SyncFailViewModel delegates for querying its hosting
 * window and that window's visibility, and asks the view model for the failure list when the page
 * loads.
 */
using StorageService.UICore.ViewModels.SyncError;
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.SyncError
{
    public partial class SyncFailPage : Page
    {
        /// <summary>
        /// Looked up on every access. It is null while the page is not hosted in a window, and
        /// GetWindowVisibility then returns null.
        /// </summary>
        private Window window => Window.GetWindow(this);
        public SyncFailPage(SyncFailViewModel viewModel)
        {
            InitializeComponent();
            viewModel.GetWindowVisibilityDelegate += GetWindowVisibility;
            viewModel.GetWindowDelegate += GetWindow;
            DataContext = viewModel;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SyncFailViewModel)?.GetSyncFailList();
        }

        private Visibility? GetWindowVisibility()
        {
            return window?.Visibility;
        }

        private Window GetWindow()
        {
            return window;
        }
    }
}
