/*
 * Tray window placed at the bottom-right of the work area once loaded, reporting deactivation to
 * its view model.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.ViewModels;
using System.Windows;

namespace StorageService.DalsaNix.Views.Tray;

public partial class TrayWindowView
{
    public TrayWindowView()
    {
        InitializeComponent();
        DataContext = Ioc.Default.GetService<TrayWindowViewModel>();
    }

    protected override void OnAfterBaseWindowLoaded()
    {       
        Rect workArea = SystemParameters.WorkArea;
        // Uses Width and Height as set; for example, a right edge of 1920 and a Width of 360 give
        // Left 1555, leaving a 5-pixel gap.
        Left = workArea.Right - Width - 5d;
        Top = workArea.Bottom - Height - 5d;
    }

    private void Window_Deactivated(object sender, EventArgs e)
    {
        (DataContext as TrayWindowViewModel)?.TrayWindowDeactivatedCommand.Execute(null);
    }
}
