/*
 * Drives the settings window from messenger traffic. The constructor subscribes to tab,
 * login-status and FAQ-link messages, then asks the FAQ pipe service for links, which come back
 * later as a FaqLinksModel message. Tab messages set SelectedPage and ask the window service to
 * show or hide the settings window, and login messages set Status. Both of those handlers queue
 * their work on the UI dispatcher, so the bound properties and the window call run on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen.NLogger;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Models.Settings;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.ViewModels.Settings
{
    public partial class SettingsViewModel : BaseViewModel
    {
        private readonly IWindowService _windowService;

        public enum SettingsPageIndex
        {
            BasicSetting,
            SyncSetting,
            FileNotification,
            Connect,
            Information,
            FrequencyQuestion,
        }

        public enum UserStatus
        {
            Login,
            Logout,
        }

        [ObservableProperty]
        private SettingsPageIndex selectedPage;

        /// <summary>
        /// Holds the latest FAQ link list. Each message replaces it rather than adding to it, and
        /// it stays null until a message arrives or when the message or its Items is null.
        /// </summary>
        private List<FaqLinkItem>? _faqLinksCache;

        public IReadOnlyList<FaqLinkItem>? FaqLinksCache => _faqLinksCache;

        /// <summary>
        /// Resolved from the container on every access. GetService returns null when nothing is
        /// registered, and the constructor then skips the request.
        /// </summary>
        private IFaqPipeService? _faqPipeService => Ioc.Default.GetService<IFaqPipeService>();

        [ObservableProperty]
        private string wndTitle = Resources.title_settings;

        [ObservableProperty]
        private UserStatus status = UserStatus.Logout;

        public SettingsViewModel(IWindowService windowService)
        {
            _windowService = windowService;
            WeakReferenceMessenger.Default.Register<SettingTabModel>(this, OnSettingTabReceived);
            WeakReferenceMessenger.Default.Register<LoginStatus>(this, OnLoginStatusReceived);
            WeakReferenceMessenger.Default.Register<FaqLinksModel>(this, OnFaqLinksReceived);
            _faqPipeService?.RequestFaqLinks();
        }

        /// <summary>
        /// Unlike the other two handlers, this one is not dispatched; it only swaps the cached
        /// reference on the sender's thread.
        /// </summary>
        internal void OnFaqLinksReceived(object recipient, FaqLinksModel msg)
        {
            _faqLinksCache = msg?.Items;
        }

        internal void OnSettingTabReceived(object recipient, SettingTabModel settingTab)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SettingsPageIndex? tab = null;
                switch (settingTab.TabID)
                {
                    case "TabBasic":
                        SelectedPage = SettingsPageIndex.BasicSetting;
                        tab = SelectedPage;
                        break;
                    case "TabSync":
                        SelectedPage = SettingsPageIndex.SyncSetting;
                        tab = SelectedPage;
                        break;
                    case "TabFileNoti":
                        SelectedPage = SettingsPageIndex.FileNotification;
                        tab = SelectedPage;
                        break;
                    case "TabConnect":
                        SelectedPage = SettingsPageIndex.Connect;
                        tab = SelectedPage;
                        break;
                    case "TabInfo":
                        SelectedPage = SettingsPageIndex.Information;
                        tab = SelectedPage;
                        break;
                    case "TabFrequentQuestion":
                        SelectedPage = SettingsPageIndex.FrequencyQuestion;
                        tab = SelectedPage;
                        break;
                }
                // An unknown TabID leaves tab null. A show request is then dropped, but a hide
                // request still goes through with a null tab. Example: "TabSync" with IsShow true
                // selects SyncSetting and calls ShowSettingsWindow(SyncSetting, true), while an
                // unknown ID with IsShow false calls ShowSettingsWindow(null, false).
                if (!tab.HasValue && settingTab.IsShow)
                {
                    return;
                }
                _windowService.ShowSettingsWindow(tab, settingTab.IsShow);
            }));
        }

        internal void OnLoginStatusReceived(object recipient, LoginStatus loginStatus)
        {
            // Any value other than a login maps to Logout, so the enum only ever reflects the
            // latest message.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (loginStatus.IsLogin)
                {
                    Status = UserStatus.Login;
                }
                else
                {
                    Status = UserStatus.Logout;
                }
            }));
        }
    }
}
