/*
 * Drives the tray popup window. It chooses between a sign-in template and a main template from
 * account messages, shows and activates the popup on request, and hides it when it loses focus.
 * The window is found by searching the open windows for the one whose DataContext is this
 * instance. Hiding also sends hideTrayDialog through a new PipeManager.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Comm;
using StorageService.UICore.Models;

namespace StorageService.UICore.ViewModels;

public partial class TrayWindowViewModel : ObservableObject
{
    /// <summary>
    /// Resolved from the container on every access.
    /// </summary>
    private AppStateModel appState => Ioc.Default.GetRequiredService<AppStateModel>();

    private TrayWindowMainControlViewModel vm => Ioc.Default.GetRequiredService<TrayWindowMainControlViewModel>();

    [ObservableProperty]
    private DataTemplate currentTemplate;

    [RelayCommand]
    private void TrayWindowDeactivated()
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            // If no window has this DataContext, nothing is hidden, but the notification is still
            // sent.
            var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == this);
            window?.Hide();

            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("hideTrayDialog", null);
        }, Array.Empty<object>());
    }

    public void ShowTrayWindow(TrayWindowModel tray)
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.DataContext == this);
            if (window != null)
            {
                // Topmost is set and then cleared so the window comes to the front without staying
                // above other windows.
                window.Topmost = true;
                window.Show();
                window.Activate();
                window.Topmost = false;
            }

            // The main view is refreshed only while signed in.
            if (appState.IsLogin && vm != null)
            {
                vm.Refresh(tray);
            }
        }, Array.Empty<object>());
    }

    public TrayWindowViewModel()
    {
        // The sign-in view is the default until an account with a non-empty email is known.
        CurrentTemplate = (DataTemplate)Application.Current.Resources["TrayWindowLoginTemplate"];

        WeakReferenceMessenger.Default.Register<AccountDataModel>(this, (r, m) =>
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // Only an exactly empty email selects the sign-in view; any other value, null
                // included, selects the main view.
                if (m.Email == string.Empty)
                {
                    CurrentTemplate = (DataTemplate)Application.Current.Resources["TrayWindowLoginTemplate"];
                }
                else
                {
                    CurrentTemplate = (DataTemplate)Application.Current.Resources["TrayWindowMainTemplate"];

                    if (vm != null)
                    {
                        vm.UpdateAccountData(m);
                    }
                }
            }, Array.Empty<object>());
        });

        // The engine may have signed in before the registration above; the message handler stores
        // the account before sending it, so a signed-in start opens on the main view.
        if (appState.AccountData is { } account && account.Email != string.Empty)
        {
            CurrentTemplate = (DataTemplate)Application.Current.Resources["TrayWindowMainTemplate"];
            // Unlike the message handler, this runs directly in the constructor, not through the
            // dispatcher.
            vm.UpdateAccountData(account);
        }
    }
}
