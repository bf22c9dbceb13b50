/*
 * Window whose frame shows the SyncErrorPage resolved from the service container at construction;
 * resolution throws if the page is not registered.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.Common;
using StorageService.UICore.ViewModels.SyncError;
using StorageService.DalsaNix;
using System.Windows;

namespace StorageService.DalsaNix.Views.SyncError;

public partial class SyncErrorWindow
{
    public SyncErrorWindow()
    {
        InitializeComponent();
        SyncErrorPage syncErrorPage = Ioc.Default.GetRequiredService<SyncErrorPage>();
        navframe.Navigate(syncErrorPage);
    }
}
