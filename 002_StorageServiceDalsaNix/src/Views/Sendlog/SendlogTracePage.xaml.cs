/*
 * Page that shows the log trace, bound to the SendlogViewModel passed to its constructor.
 */
using StorageService.UICore.ViewModels;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Sendlog
{
    /// <summary>
    /// SendlogTracePage.xaml 的互動邏輯
    /// </summary>
    public partial class SendlogTracePage : Page
    {

        public SendlogTracePage(SendlogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
