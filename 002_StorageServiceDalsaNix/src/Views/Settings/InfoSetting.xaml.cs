/*
 * Page showing information settings, with the InfoSettingViewModel from the Ioc container as its
 * DataContext. The lookup throws if the type is not registered.
 */
using StorageService.UICore.ViewModels.Settings;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Settings
{
    /// <summary>
    /// InfoSetting.xaml 的交互逻辑
    /// </summary>
    public partial class InfoSetting : Page
    {
        public InfoSetting()
        {
            InitializeComponent();
            DataContext = Ioc.Default.GetRequiredService<InfoSettingViewModel>();
        }
    }
}
