/*
 * Page for file notification settings, bound to a FileNotiSettingViewModel taken from the Ioc
 * container.
 */
using StorageService.UICore.ViewModels.Settings;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Settings
{
    /// <summary>
    /// FileNotiSetting.xaml 的交互逻辑
    /// </summary>
    public partial class FileNotiSetting : Page
    {
        public FileNotiSetting()
        {
            InitializeComponent();
            DataContext = Ioc.Default.GetRequiredService<FileNotiSettingViewModel>();
            // Refresh is called on a second lookup, which is the bound instance only if the
            // container hands out a single shared instance.
            var vm = Ioc.Default.GetRequiredService<FileNotiSettingViewModel>();
            vm.Refresh();
        }
    }
}
