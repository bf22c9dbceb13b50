/*
 * Hosts the send-log information view, taking its SendlogViewModel through the constructor and
 * binding it as the page's DataContext.
 */
using StorageService.UICore.ViewModels;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Sendlog
{
    /// <summary>
    /// Interaction logic for SendlogInfoPage.xaml
    /// </summary>
    public partial class SendlogInfoPage : Page
    {
        public SendlogInfoPage(SendlogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

    }
}
