/*
 * First onboarding page, bound to OnboardViewModelV2 from the container, the same service type
 * that OnboardPage2 and OnboardWindowV2 resolve.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels;
using Models.Messages;
using System.Windows;
using System.Windows.Controls;

namespace StorageService.DalsaNix.Views.Onboard
{
    /// <summary>
    /// OnboardPage.xaml 的互動邏輯
    /// </summary>
    public partial class OnboardPage1 : Page
    {
        public OnboardPage1()
        {
            InitializeComponent();
            DataContext = Ioc.Default.GetRequiredService<OnboardViewModelV2>();
        }
    }
}
