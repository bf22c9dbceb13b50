/*
 * Page with no code-behind logic, used by ConnectSettingsPage as its default frame content.
 */
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Settings
{
    /// <summary>
    /// LandingPage.xaml 的交互逻辑
    /// </summary>
    public partial class LandingPage : Page
    {
        public LandingPage()
        {
            InitializeComponent();
        }
    }
}
