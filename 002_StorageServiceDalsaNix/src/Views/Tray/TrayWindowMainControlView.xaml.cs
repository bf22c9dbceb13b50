using CommunityToolkit.Mvvm.DependencyInjection;
using CalriRen.NLogger;
using StorageService.UICore.ViewModels;
using System.Windows;

namespace StorageService.DalsaNix.Views.Tray;
public partial class TrayWindowMainControlView
{
    public TrayWindowMainControlView()
    {
        InitializeComponent();
        DataContext = Ioc.Default.GetService<TrayWindowMainControlViewModel>();
        // The singleton view model's menu items go to the next view of this kind; a menu item can
        // sit in one menu only, so this view's menu lets go of them once the view is gone.
        Unloaded += (_, _) => TrayWindowContext.ItemsSource = null;
    }

    /// <summary>
    /// The popup menu does not inherit the DataContext, so it is copied in on each click.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        TrayWindowContext.IsOpen = true;
        TrayWindowContext.DataContext = DataContext;

        // The menu items are rebuilt on every open so they reflect the current state.
        if (TrayWindowContext.DataContext is TrayWindowMainControlViewModel tvm)
        {
            tvm.RefreshContextMenu();
        }
    }

    private void TrayWindowContext_Opened(object sender, RoutedEventArgs e)
    {
        Ioc.Default.GetRequiredService<ILoggerService>().NLOGEvent("tray", "icon", "sysmenu");
    }
}
