/*
 * Backs the folder sync settings page. It loads sync items from the pipe service off the UI
 * thread, shows them in Sync11ListItems and keeps the checkboxes, the select-all box and the
 * Add/Remove buttons consistent. Each listed item is tracked in one of two hash sets, checked or
 * unchecked, and every add, remove, check and select-all path moves items between them before the
 * button flags are recomputed. Item callbacks report checkbox and enable changes back here, and
 * enable changes are pushed to the pipe service. Messenger handlers registered in the constructor
 * react to login changes, validation requests and per-item sync errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen.NLogger;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.ViewModels.Settings.Sync11;

public partial class Sync11ViewModel : BaseViewModel
{
    /// <summary>
    /// Receives the NLOGEvent calls for toggle, add and delete actions, and the error logged when a
    /// sync error matches no listed item.
    /// </summary>
    private readonly ILoggerService _loggerService;

    #region Property of xaml

    [ObservableProperty] private string content1 = string.Empty;

    /// <summary>
    /// Text before and after the count marker in the localized total string, filled once by
    /// InitStringTotal.
    /// </summary>
    [ObservableProperty] private string refixCountCfg = "";
    [ObservableProperty] private string suffixCountCfg = "";

    /// <summary>
    ///     Indicates whether to show the remove button (Remove).
    ///     The remove button is displayed while at least one item is checked.
    /// </summary>
    [ObservableProperty] private bool isShowRemoveBtn;

    /// <summary>
    ///     Indicates whether to show the add button.
    ///     Displayed when no item or more than one item is checked.
    /// </summary>
    [ObservableProperty] private bool isShowAddBtn = true;

    /// <summary>
    /// Backing field for IsNoCfg; it starts true so the empty state shows until a load finds items.
    /// </summary>
    private bool isNoCfg = true;

    /// <summary>
    /// Kept as the inverse of IsNoCfg by that property's setter.
    /// </summary>
    [ObservableProperty] private bool isHasCfg = true;
    #endregion Property of xaml

	[ObservableProperty] private ObservableCollection<Sync11ItemViewModel> _sync11ListItems;
	/// <summary>
	/// Set once the constructor finishes and never reset here, so it reports whether an instance
	/// has been built.
	/// </summary>
	public static bool IsCreated { get; private set; }

	/// <summary>
	/// Resolved from the container on every access rather than stored.
	/// </summary>
	private IDialogService? dialogService => Ioc.Default.GetRequiredService<IDialogService>();

    /// <summary>
    ///     Tracking collection of selected (checked) items.
    /// </summary>
    private HashSet<Sync11ItemViewModel> listCheckItems { get; set; } = [];

    /// <summary>
    ///     Tracking collection of unselected (unchecked) items.
    /// </summary>
    private HashSet<Sync11ItemViewModel> listUnCheckItems { get; set; } = [];

    /// <summary>
    ///     Provides access to the Sync11 pipe service.
    /// </summary>
    private ISync11PipeService _pipeService => Ioc.Default.GetRequiredService<ISync11PipeService>();

    #region Property Binding xaml

    public bool IsNoCfg
    {
        get => isNoCfg;
        set
        {
            SetProperty(ref isNoCfg, value);
            IsHasCfg = !value;
        }
    }

    /// <summary>
    ///     Indicates whether all items are selected.
    ///     - When selecting all items, calls `IsShowRemoveBtn` to display the remove button (Remove).
    ///     - When deselecting all items, hides the remove button.
    /// </summary>
    public bool IsSelectAll
    {
        get => isSelectAll;
        set
        {
            SetProperty(ref isSelectAll, value);
            // Programmatic assignments set isInternalUpdate first so only the bound value changes;
            // the flag is consumed here so the next user click reaches the items again.
            if (isInternalUpdate)
            {
                isInternalUpdate = false;
                return;
            }

            IsShowRemoveBtn = value;
            if (value)
            {
                // Iterates a copy so the loop is unaffected by any change to the set made while
                // IsChecked is being set.
                foreach (var item in listUnCheckItems.ToList())
                {
                    item.IsChecked = value;
                    listCheckItems.Add(item);
                }

                // After the loop every item is checked, so the unchecked set is emptied wholesale.
                listUnCheckItems.Clear();
            }
            else
            {
                foreach (var item in listCheckItems.ToList())
                {
                    item.IsChecked = value;
                    listUnCheckItems.Add(item);
                }

                listCheckItems.Clear();
            }
        }
    }

    #endregion Property Binding xaml

    #region Property
    private bool isSelectAll;

    private bool isInternalUpdate { get; set; }

    #endregion Property

    public Sync11ViewModel(ILoggerService loggerService)
    {
        _loggerService = loggerService;
        WeakReferenceMessenger.Default.Register<Sync11RefreshList>(this, OnSyncRefreshList);
        WeakReferenceMessenger.Default.Register<Sync11UpdateItemError>(this, OnSyncItemError);
        
        Content1 = Resources.LW_setting_folder_sync_desc;

        InitStringTotal();

        // Items call back through this static delegate to remove themselves; because it is static,
        // the most recently constructed instance receives those calls.
        Sync11ItemViewModel.RemoveItemCB = RemoveSyncItem;

        // The list must exist before RefreshSyncList, which reads its Count.
        Sync11ListItems = [];

        RefreshSyncList();

        WeakReferenceMessenger.Default.Register<LoginStatus>(this, OnLoginStatusChanged);
		IsCreated = true;
    }

    private void OnLoginStatusChanged(object recipient, LoginStatus loginStatus)
    {
        // Runs on the dispatcher because it changes the bound collection.
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            if (loginStatus.IsLogin)
            {
                // Loads only when the list is empty, so a repeated login does not duplicate items.
                RefreshSyncList();
                return;
            }

            // Logout drops both tracking sets along with the list, so no references to old items
            // remain here.
            listCheckItems.Clear();
            listUnCheckItems.Clear();
            Sync11ListItems.Clear();
        });
    }

    /// Extracts the prefix and suffix parts from the localized "Total" text format.
    /// Example: "Total $A$ items" → refixCountCfg = "Total", suffixCountCfg = "items"
    private void InitStringTotal()
    {
        var totalFormat = Resources.setting_folder_sync_total; // e.g., "Total $A$ items"

        // Only the first '$' is used; if none occurs, both parts keep their previous values.
        for (var i = 0; i < totalFormat.Length; i++)
        {
            if (totalFormat[i] == '$')
            {
                // Extract text before "$A$"
                RefixCountCfg = totalFormat[..i];

                // Extract text after "$A$" (skipping the "$A$" literal string)
                // The marker is assumed to be exactly three characters; a format ending right
                // after a shorter marker would put the index past the end and throw.
                var index = i + 3; // "$A$".Length == 3
                SuffixCountCfg = totalFormat[index..];
                return;
            }
        }
    }

    public void RefreshSyncList()
    {
        // A non-empty list is taken as already loaded, and nothing is fetched.
        if (Sync11ListItems.Count != 0) return;

        // The pipe query runs on the thread pool; results are applied on the dispatcher because
        // Sync11ListItems is bound to the view.
        Task.Run(() =>
        {
            var items = _pipeService.GetListItems();
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // An overlapping load may have filled the list meanwhile; it is not filled twice.
                if (Sync11ListItems.Count != 0) return;
                foreach (var item in items) Sync11ListItems.Add(item);

                foreach (var item in Sync11ListItems)
                {
                    // ??= attaches a handler only when the item has none, so an item that already
                    // carries one is not wired twice.
                    item.CheckedChange ??= OnCheckedChange;
                    item.StatusChange ??= OnStatusChange;
                    // Each item's saved check state decides which tracking set it starts in.
                    if (item.IsChecked) listCheckItems.Add(item);
                    else listUnCheckItems.Add(item);
                }

                // Recomputes the empty state, select-all and both buttons from the new counts.
                InternalUpdateUI();
            });
        });
    }

    /// <summary>
    ///     Handles the event when an item's checkbox state changes.
    ///     - Manages UI state for "Select All" checkbox, "Add" button, and "Remove" button.
    /// </summary>
    /// <param name="sender">The Sync11ItemViewModel instance being modified.</param>
    private void OnCheckedChange(object sender)
    {
        if (sender is Sync11ItemViewModel viewModel)
        {
            if (viewModel.IsChecked)
            {
                IsShowRemoveBtn = true;
                listCheckItems.Add(viewModel);
                listUnCheckItems.Remove(viewModel);

                // When the last unchecked item is checked, select-all turns on with the internal
                // flag set, so the setter does not loop over the items again.
                if (listUnCheckItems.Count == 0)
                {
                    isInternalUpdate = true;
                    IsSelectAll = true;
                }
            }
            else
            {
                // Unchecking any item clears select-all; the internal flag keeps the other checked
                // items checked.
                isInternalUpdate = true;
                IsSelectAll = false;
                listUnCheckItems.Add(viewModel);
                listCheckItems.Remove(viewModel);

                if (listCheckItems.Count == 0)
                {
                    IsShowRemoveBtn = false;
                }
            }

            // Add is hidden only when exactly one item is checked: 0 checked shows it, 1 hides it,
            // 2 shows it.
            IsShowAddBtn = listCheckItems.Count > 1 || listCheckItems.Count == 0;
        }
    }

    private void OnStatusChange(object sender)
    {
        var item = (Sync11ItemViewModel)sender;

        // The log event records the new enable state before that state is pushed to the pipe
        // service.
        if (item.IsEnable) _loggerService.NLOGEvent("sync", "sync.toggle", "startsync");
        else _loggerService.NLOGEvent("sync", "sync.toggle", "stopsync");

        _pipeService.UpdateItem(item);

        // Only turning sync off shows a notice, queued on the dispatcher so this handler returns
        // first.
        if (!item.IsEnable)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                dialogService?.ShowSettingMainDlg(Resources.alert_unsync_togleoff_done_1,
                    Resources.alert_unsync_togleoff_done_2, DialogStyle.UseBtnOk);
            });
        }
    }
    #region Command of xaml

    [RelayCommand]
    private void Remove()
    {
        _loggerService.NLOGEvent("sync", "del.btn", "delsync");

        var title = string.Empty;
        var sub = string.Empty;

        // With select-all on, the delete-all wording is used; otherwise the checked count replaces
        // the marker, e.g. 3 checked items turn "$A$" into "3".
        if (IsSelectAll)
        {
            title = Resources.alert_delete_mapping_all_1;
            sub = Resources.alert_delete_mapping_all_2;
        }
        else
        {
            title = Regex.Replace(Resources.alert_delete_mapping_1, "\\$A\\$", listCheckItems.Count.ToString());
            sub = Resources.alert_delete_mapping_2;
        }
        
        // Cancelling leaves the list, the sets and the pipe service untouched.
        if (!dialogService.ShowSettingMainDlg(
                title,
                sub,
                DialogStyle.UseBtnCancelOk))
            return;

        // The pipe service is told first; then handlers are detached so removed items no longer
        // call back into this view model.
        _pipeService.RemoveItems(listCheckItems);

        foreach (var item in listCheckItems)
        {
            item.StatusChange -= OnStatusChange;
            item.CheckedChange -= OnCheckedChange;

            Sync11ListItems.Remove(item);
        }

        IsNoCfg = Sync11ListItems.Count == 0;

        // Only the checked set is cleared; the unchecked set already holds the items still listed.
        listCheckItems.Clear();
        // The internal flag keeps the select-all reset from unchecking the remaining items.
        isInternalUpdate = true;
        IsSelectAll = false;
        IsShowRemoveBtn = false;
        IsShowAddBtn = true;
        
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            dialogService?.ShowSettingMainDlg(Resources.alert_unsync_delete, "", DialogStyle.UseBtnOk);
        });
    }

    [RelayCommand]
    private void Add()
    {
        _loggerService.NLOGEvent("sync", "add.btn", "addsync");

        // At most 20 sync items can be registered; an Add attempt at 20 shows the limit dialog
        // instead.
        if (Sync11ListItems.Count >= 20)
        {
            dialogService.ShowSettingMainDlg(Resources.alert_folder_sync_limit_register,
                "", DialogStyle.UseBtnOk);
            return;
        }

        // PrevSelectPath on the resolved add view model is cleared before the dialog is shown.
        var addView = Ioc.Default.GetRequiredService<Sync11AddViewModel>();
        addView.PrevSelectPath = "";

        Ioc.Default.GetRequiredService<IWindowService>()?.ShowSync11AddDlg();
    }
    #endregion Command of xaml

    /// <summary>
    ///     Adds a sync item from the Add dialog.
    /// </summary>
    public virtual void AddSyncItem(Sync11ItemViewModel item)
    {
        // New items go to the top of the list and join the unchecked set.
        item.CheckedChange += OnCheckedChange;
        item.StatusChange += OnStatusChange;
        Sync11ListItems.Insert(0, item);
        listUnCheckItems.Add(item);

        // Adding an unchecked item turns select-all off through InternalUpdateUI.
        InternalUpdateUI();

        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            dialogService?.ShowSettingMainDlg(Resources.alert_mapping_complete_title,
                Resources.alert_mapping_complete_sub, DialogStyle.UseBtnOk);
        });
    }

    /// <summary>
    /// Removes a sync item.
    /// </summary>
    public virtual void RemoveSyncItem(Sync11ItemViewModel item)
    {
        // Target of RemoveItemCB; the item leaves the pipe service, both sets and the list, and
        // its handlers are detached.
        _pipeService.RemoveInvalidItem(item);

        item.StatusChange -= OnStatusChange;
        item.CheckedChange -= OnCheckedChange;
        Sync11ListItems.Remove(item);
        listCheckItems.Remove(item);
        listUnCheckItems.Remove(item);

        InternalUpdateUI();
    }

    private void InternalUpdateUI()
    {
        IsNoCfg = Sync11ListItems.Count == 0;
        // This programmatic select-all update must not check or uncheck items.
        isInternalUpdate = true;
        IsSelectAll = Sync11ListItems.Count == listCheckItems.Count;
        IsShowAddBtn = listCheckItems.Count > 1 || listCheckItems.Count == 0;
        IsShowRemoveBtn = listCheckItems.Count != 0;
    }

    #region DesktopMessage

    private void OnSyncRefreshList(object recipient, Sync11RefreshList message)
    {
        // The request only triggers validation in the pipe service; the list is not reloaded here.
        _pipeService.ValidateAllItemsSync11();
    }
    
    private void OnSyncItemError(object recipient, Sync11UpdateItemError message)
    {
        // Messages without an error text are ignored.
        if (message.errorMsg == null) return;

        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            var found = false;

            foreach (var item in Sync11ListItems)
            {
                // Items are matched by local path only, and only the first match is blocked.
                if (item.PathLocal != message.computerSyncPath)
                    continue;

                found = true;

                // errorMsg is first looked up as a resource key in the current culture; if no such
                // resource exists, the raw text is shown.
                item.BlockSyncCause = Resources.ResourceManager.GetString(message.errorMsg, Resources.Culture) ?? message.errorMsg;
                item.IsBlockSync = true;
                item.ForceStop();

                break;
            }

            if (!found)
            {
                // With no matching item, the error is only logged with both paths.
                _loggerService.Error(
                    $"Failed to find Sync Setting {message.computerSyncPath} <-> {message.cloudSyncPath}, off reason : {message.errorMsg}");
            }
        });
    }

    public virtual void DisableAllSyncItems()
    {
        foreach (var item in Sync11ListItems)
        {
            // Only enabled items are stopped and sent to the pipe service; disabled ones are left
            // as they are.
            if (item.IsEnable)
            {
                item.ForceStop();
                _pipeService.UpdateItem(item);
            }
        }
    }

    #endregion DesktopMessage
}
