/*
 * Page that shows FAQ content, using a FaqSettingViewModel from the Ioc container as its
 * DataContext. The lookup throws if that view model is not registered.
 */
using StorageService.UICore.ViewModels.Settings;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Settings
{
    /// <summary>
    /// FaqSetting.xaml 的交互逻辑
    /// </summary>
    public partial class FaqSetting : Page
    {
        public FaqSetting()
        {
            InitializeComponent();
            DataContext = Ioc.Default.GetRequiredService<FaqSettingViewModel>();
        }
    }
}
