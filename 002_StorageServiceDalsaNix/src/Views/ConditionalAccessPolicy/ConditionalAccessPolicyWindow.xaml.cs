/*
 * Window that shows ConditionalAccessPolicyPage, resolved from the Ioc container, inside its
 * navigation frame and opens centred on the screen.
 */
using System.Windows;

using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.Services;
using StorageService.DalsaNix.Views.Dialogs;
using StorageService.DalsaNix.Views.Notice;

namespace StorageService.DalsaNix.Views.ConditionalAccessPolicy;
public partial class ConditionalAccessPolicyWindow : DalsaNixWindowBase
{

    public ConditionalAccessPolicyWindow()
    {
        InitializeComponent();
        var instance = Ioc.Default.GetService<ConditionalAccessPolicyPage>();
        navframe.Navigate(instance);
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    /// <summary>
    /// Hides, rather than closes, every other window of the application and leaves this one
    /// visible.
    /// </summary>
    void HideOtherWindows()
    {
        foreach (Window window in Application.Current.Windows)
        {
            if (window != this)
            {
                window.Hide();
            }
        }
    }
}
