/*
 * Code-behind for a WPF page that loads its XAML and takes its ConditionalAccessPolicyViewModel
 * from the CommunityToolkit Ioc container, which throws if that view model is unregistered.
 */
using System.Windows.Controls;

using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore;
using StorageService.UICore.Models;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;
using StorageService.DalsaNix.Views.Dialogs;

namespace StorageService.DalsaNix.Views.ConditionalAccessPolicy;
public partial class ConditionalAccessPolicyPage : Page
{
    public ConditionalAccessPolicyPage()
    {
        InitializeComponent();
        DataContext = Ioc.Default.GetRequiredService<ConditionalAccessPolicyViewModel>();
    }

}
