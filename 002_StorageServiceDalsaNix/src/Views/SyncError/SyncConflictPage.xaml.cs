/*
 * Page that has its view model load the conflict list and lends it the hosting window.
 */
using StorageService.UICore.ViewModels.SyncError;
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.SyncError;
public partial class SyncConflictPage
{
    private Window? window => Window.GetWindow(this);

    public SyncConflictPage(SyncConflictViewModel viewModel)
    {
        InitializeComponent();
        viewModel.GetWindowDelegate += GetWindow;
        DataContext = viewModel;
    }

    /// <summary>
    /// Runs on each Loaded event, so the list is fetched again whenever the page returns.
    /// </summary>
    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        (DataContext as SyncConflictViewModel)?.GetSyncConflictList();
    }

    private Window? GetWindow()
    {
        return window;
    }
}
