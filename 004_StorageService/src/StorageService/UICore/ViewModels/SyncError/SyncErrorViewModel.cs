/*
 * Holds the selected sync-error tab as an integer index, which is compared and set by casting a
 * SyncErrorTab value to int.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using StorageService.UICore.Services.Interface;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.Models;
using StorageService.UICore.Services;

namespace StorageService.UICore.ViewModels.SyncError
{
    public partial class SyncErrorViewModel : BaseViewModel
    {
        [ObservableProperty]
        private int tabSelectedIndex;

        [ObservableProperty]
        private SyncErrorTab defaultTab;

        public bool NavigateTo(SyncErrorTab page)
        {
            // If this tab is already selected, it returns false and skips the assignment, so
            // callers can tell whether a switch happened.
            if(TabSelectedIndex == (int)page)
            {
                return false;
            }
            TabSelectedIndex = (int)page;
            return true;
        }
    }
}
