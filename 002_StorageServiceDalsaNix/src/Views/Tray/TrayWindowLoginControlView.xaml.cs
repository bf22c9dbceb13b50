using CommunityToolkit.Mvvm.DependencyInjection;
using CalriRen.NLogger;
using StorageService.UICore.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Tray;
public partial class TrayWindowLoginControlView : UserControl
{
    public TrayWindowLoginControlView()
    {
        InitializeComponent();
        DataContext = Ioc.Default.GetService<TrayWindowLoginControlViewModel>();
        // The singleton view model's menu items go to the next view of this kind; a menu item can
        // sit in one menu only, so this view's menu lets go of them once the view is gone.
        Unloaded += (_, _) => TrayWindowContext.ItemsSource = null;
    }

    /// <summary>
    /// The view model is assigned when the menu opens because a popup menu is not in the control's
    /// tree and does not inherit its DataContext.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        TrayWindowContext.IsOpen = true;
        TrayWindowContext.DataContext = DataContext;
    }

    /// <summary>
    /// Logs a usage event each time the tray context menu opens.
    /// </summary>
    private void TrayWindowContext_Opened(object sender, RoutedEventArgs e)
    {
        Ioc.Default.GetRequiredService<ILoggerService>().NLOGEvent("tray", "icon", "sysmenu");
    }
}
