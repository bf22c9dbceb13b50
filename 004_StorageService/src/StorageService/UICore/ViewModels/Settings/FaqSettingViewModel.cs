/*
 * Fills the settings FAQ list from FAQ link data. The constructor subscribes to FaqLinksModel
 * messages first. It then fills the list from the links cache held by SettingsViewModel if that
 * cache has entries, and otherwise asks the FAQ pipe service for the links. Each received message
 * rebuilds the list on the WPF dispatcher, turning each link's question key into localized text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Common;
using StorageService.UICore.Models.Settings;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace StorageService.UICore.ViewModels.Settings;

public partial class FaqSettingViewModel : BaseViewModel
{
    private readonly IFaqPipeService _faqPipeService;

    public ObservableCollection<FaqItemViewModel> questionList { get; set; } = new ObservableCollection<FaqItemViewModel>();

    [ObservableProperty]
    private string titleMain = LocalizedString.GetString("IDS_SETTINGS_MENU_FAQ_TITLE");

    public FaqSettingViewModel(IFaqPipeService faqPipeService)
    {
        _faqPipeService = faqPipeService;
        // Register FaqLink 推送消息（上下文由 this 提供）。
        WeakReferenceMessenger.Default.Register<object, FaqLinksModel>(this, OnFaqLinksReceived);

        // GetService yields null when SettingsViewModel is not registered, and a null or empty
        // cache falls through to the pipe request.
        var cached = Ioc.Default.GetService<SettingsViewModel>()?.FaqLinksCache;
        if (cached is not null && cached.Count > 0)
        {
            Rebuild(cached);
            // Returning here means a populated cache never causes a pipe request.
            return;
        }
        _faqPipeService.RequestFaqLinks();
    }

    /// <summary>
    /// 处理推送来的 FAQ 链接列表，在 WPF UI 线程重建 questionList。
    /// </summary>
    internal void OnFaqLinksReceived(object recipient, FaqLinksModel msg)
    {
        var items = msg?.Items;
        // A null message or a message without items leaves the current list untouched.
        if (items is null) return;

        // questionList raises collection notifications that WPF bindings expect on the UI thread.
        // BeginInvoke queues the rebuild without waiting for it.
        Application.Current.Dispatcher.BeginInvoke(() => Rebuild(items));
    }

    public void Rebuild(IReadOnlyList<FaqLinkItem> items)
    {
        // Clearing before re-adding replaces the whole list, so repeated messages never duplicate
        // entries, and an empty item list leaves it empty.
        questionList.Clear();
        foreach (var item in items)
        {
            var localText = LocalizedString.GetString(item.QuestionKey);
            questionList.Add(new FaqItemViewModel(item.Id, localText, item.Url));
        }
    }
}
