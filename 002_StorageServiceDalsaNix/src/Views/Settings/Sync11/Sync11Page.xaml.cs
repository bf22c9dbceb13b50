/*
 * Shows the sync settings view by binding a Sync11ViewModel, resolved from the container as the
 * field initializes, as the page's DataContext.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.ViewModels.Settings.Sync11;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Settings.Sync11
{
    /// <summary>
    /// Interaction logic for Sync11Page.xaml
    /// </summary>
    public partial class Sync11Page : Page
    {
        Sync11ViewModel viewModel = Ioc.Default.GetRequiredService<Sync11ViewModel>();

        public Sync11Page()
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
