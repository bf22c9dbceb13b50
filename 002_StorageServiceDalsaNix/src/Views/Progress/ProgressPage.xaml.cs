/*
 * Page bound to ProgressViewModel, resolved from the container.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Progress
{
    /// <summary>
    /// ProgressPage.xaml 的互動邏輯
    /// </summary>
    public partial class ProgressPage : Page
    {
        public ProgressPage()
        {
            InitializeComponent();
            DataContext = Ioc.Default.GetRequiredService<ProgressViewModel>();
        }
    }
}
