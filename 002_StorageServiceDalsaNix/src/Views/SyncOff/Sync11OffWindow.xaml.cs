/*
 * Window that hands close requests from its title bar to the view model, which also gets a
 * reference to the window.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.ViewModels.SyncOff;
using System.Windows;

namespace StorageService.DalsaNix.Views.SyncOff;

public partial class Sync11OffWindow
{
    /// <summary>
    /// Resolved in a field initializer, so it exists before InitializeComponent.
    /// </summary>
    private Sync11OffViewModel _vm = Ioc.Default.GetRequiredService<Sync11OffViewModel>();

    public Sync11OffWindow()
    {
        InitializeComponent();
        titleBar.OnCloseCallback = OnClose;
        titleBar.Wnd = this;
        this.DataContext = _vm;
        _vm.Wnd = this;
    }

    private bool OnClose()
    {
        _vm.OnClose();
        return true;
    }
}
