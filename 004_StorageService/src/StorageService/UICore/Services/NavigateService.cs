/*
 * Opens web links and local folders through the shell, and opens the virtual drive in Explorer
 * after making sure it is mounted. NavigateDriveToExplorer asks the tray pipe service whether the
 * drive is in use. If it is not, the method asks the user to confirm and then asks the pipe to
 * enable the drive. On success it opens the drive's folder and broadcasts a useDrive setting
 * message. A one-slot semaphore lets only one drive navigation run at a time.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Models.Enum;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Settings;
using StorageService.UICore.Properties;
using System.Diagnostics;
using System.IO;
using System.Windows;
using StorageService.UICore.Services.Interface;
using CommunityToolkit.Mvvm.Messaging;

namespace StorageService.UICore.Services
{
    public class NavigateService : INavigateService
    {
        /// <summary>
        /// It has one slot and is taken without waiting, so a second request during a navigation
        /// returns Processing instead of queueing.
        /// </summary>
        private readonly SemaphoreSlim _navigationSemaphore = new SemaphoreSlim(1, 1);
        public void NavigateTo(string url)
        {
            // Only absolute http or https URLs are opened; anything else is ignored without a
            // message.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }
        public bool NavigateToLocalLocation(string location)
        {
            // A path that doesn't exist returns false without starting a process.
            if (!Directory.Exists(location))
            {
                return false;
            }

            Process.Start(new ProcessStartInfo() { FileName = location, UseShellExecute = true, Verb = "open" });
            return true;
        }
        public async Task<NavigateStatus> NavigateDriveToExplorer(string letter, Window parent)
        {
            // WaitAsync(0) returns false at once when the slot is held, and the settings window's
            // blocking dialog is brought forward so the user sees the pending prompt.
            if (!await _navigationSemaphore.WaitAsync(0))
            {
                Ioc.Default.GetService<IWindowService>()?.BringBlockDialogToFront("SettingsWindow");
                return NavigateStatus.Processing;
            }

            var navigateStatus = NavigateStatus.Failed;
            try
            {
                var pipeService = Ioc.Default.GetRequiredService<ITrayHomePipeService>();
                var driveMounted = await pipeService.GetIsUseDrive();
                // Needs a reply whose Detail is true; a null reply, a null Detail or false goes to
                // the confirm branch.
                if (driveMounted is { Detail: not null } && driveMounted.Detail is true)
                {
                    // The return value of NavigateToLocalLocation is ignored, so the status
                    // follows the mount reply only.
                    NavigateToLocalLocation(letter);
                    WeakReferenceMessenger.Default.Send(new SettingModels { SettingType = "useDrive", Value = true });
                    navigateStatus = NavigateStatus.Succeeded;
                }
                else
                {
                    var dialogService = Ioc.Default.GetRequiredService<IDialogService>();
                    var isConfirmed = dialogService?.ConfirmAndBlockWnd("SettingsWindow", Resources.ALERT_CONFIRM_MOUNT_FOLDER_OPEN, "", parent);
                    // Declining, or a null result, leaves the status at Failed.
                    if (isConfirmed == true)
                    {
                        driveMounted = await pipeService.SetUseVirtualDrive();
                        if (driveMounted is { Detail: not null } && driveMounted.Detail is true)
                        {
                            NavigateToLocalLocation(letter);
                            WeakReferenceMessenger.Default.Send(new SettingModels { SettingType = "useDrive", Value = true });
                            navigateStatus = NavigateStatus.Succeeded;
                        }
                    }
                }
            }
            finally
            {
                // Released in finally, so an exception from the pipe or the dialog doesn't leave
                // later calls stuck at Processing.
                _navigationSemaphore.Release();
            }

            return navigateStatus;
        }
    }
}
