/*
 * Backs the onboarding window with localized title and guide text and fixed layout sizes, and it
 * routes the window's actions to other services. The start command opens the basic settings page
 * in the settings window only when the conditional access check passes. Either way it then closes
 * the window through CloseWindowDelegate, which the view is expected to assign. Closing the window
 * notifies the onboarding pipe service. ShowWindow queues the window's opening on the dispatcher
 * so it can be called from any thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CalriRen.NLogger;
using StorageService.UICore.Common;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels.Settings;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace StorageService.UICore.ViewModels
{
    public partial class OnboardViewModel : BaseViewModel
    {
        [ObservableProperty]
        private Brand brand;

        private IOnboardPipeService _pipeService => Ioc.Default.GetRequiredService<IOnboardPipeService>();
        /// <summary>
        /// Starts as null and is invoked with ?., so a start click with no delegate assigned does
        /// nothing.
        /// </summary>
        public Action? CloseWindowDelegate { get; set; } = null!;
        public string WindowTitle
        {
            get { return LocalizedString.GetAppTitle(); }
        }

        public string OnboardingTitle
        {
            get {  return LocalizedString.GetString("popup_initial_guidance_title"); }
        }
        public string OnboardingGuide
        {
            get
            {
                return LocalizedString.GetString("popup_initial_guidance_desc");
            }
        }

        /// <summary>
        /// Fixed sizes: the window is 670 high and the page inside it is 644.
        /// </summary>
        public int OnboardingWindowHeight
        {
            get
            {
                return 670;
            }
        }
        public int OnboardingPageHeight
        {
            get
            {
                return 644;
            }
        }

        public int UpperHeight
        {
            get
            {
                return 243;
            }
        }

        [RelayCommand]
        private void StartButton()
        {
            // GetService returns null if the policy view model is not registered, and null == true
            // is false, so in that case the settings window is not opened.
            if(Ioc.Default.GetService<ConditionalAccessPolicyViewModel>()?.CheckConditionalAccessPolicy() == true)
            {
                Ioc.Default.GetRequiredService<IWindowService>()?.ShowSettingsWindow(SettingsViewModel.SettingsPageIndex.BasicSetting, true);
            }
            this.CloseWindowDelegate?.Invoke();
        }
        /// <summary>
        /// Matches the Window.Closing handler signature. It never sets e.Cancel, so the close
        /// always proceeds.
        /// </summary>
        public void OnClose(object? sender, CancelEventArgs e)
        {
            _pipeService.CloseOnboardDialog();
        }
        public void ShowWindow(Brand brand = Brand.ZENDAVO)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                Ioc.Default.GetRequiredService<IWindowService>()?.ShowOnboardWindow(brand);
            });
        }
    }
}
