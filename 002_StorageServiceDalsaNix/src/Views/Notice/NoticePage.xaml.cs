/*
 * Page that loads its XAML and binds to a NoticeViewModel from the Ioc container, which throws if
 * that view model is unregistered.
 */
using System.Windows.Controls;

using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;

namespace StorageService.DalsaNix.Views.Notice;
public partial class NoticePage : Page
{
    public NoticePage()
    {
        InitializeComponent();
        DataContext = Ioc.Default.GetRequiredService<NoticeViewModel>();
    }

}
