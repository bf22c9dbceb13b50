/*
 * Page that frames the sync failure and conflict pages, which are resolved from the service
 * container and navigated once. Each time it turns visible after loading, it opens the default tab
 * or refreshes the current one.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.ViewModels.SyncError;
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.SyncError;

public partial class SyncErrorPage
{
    /// <summary>
    /// Field initializers run before the constructor, so both pages exist before
    /// InitializeComponent; a missing registration throws here.
    /// </summary>
    private readonly SyncFailPage syncFailPage = Ioc.Default.GetRequiredService<SyncFailPage>();
    private readonly SyncConflictPage syncConflictPage = Ioc.Default.GetRequiredService<SyncConflictPage>();
    private SyncErrorViewModel viewModel;

    public SyncErrorPage(SyncErrorViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        this.viewModel = viewModel;

        syncFailNavFrame.Navigate(syncFailPage);
        syncConflictNavFrame.Navigate(syncConflictPage);

        IsVisibleChanged += SyncErrorPage_IsVisibleChanged;
    }

    private void SyncErrorPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            if (IsLoaded)
            {
                // When NavigateTo returns false, the frame of the selected tab is refreshed if it
                // is loaded; any index but Conflict picks the fail frame.
                if (!viewModel.NavigateTo(viewModel.DefaultTab))
                {
                    if (viewModel.TabSelectedIndex == (int)SyncErrorTab.Conflict)
                    {
                        if (syncConflictNavFrame.IsLoaded)
                        {
                            syncConflictNavFrame.Refresh();
                        }
                    }
                    else
                    {
                        if (syncFailNavFrame.IsLoaded)
                        {
                            syncFailNavFrame.Refresh();
                        }
                    }
                }
            }
        }
    }
}
