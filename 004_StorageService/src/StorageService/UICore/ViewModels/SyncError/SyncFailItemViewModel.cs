/*
 * Represents one failed sync entry in the list, with its key, name, description and help link. It
 * exposes commands that open the help link and ask the pipe service to locate the entry's local
 * file by its key.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CalriRen.NLogger;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.ViewModels.SyncError
{
    public partial class SyncFailItemViewModel: BaseViewModel
    {
        /// <summary>
        /// Resolved from the default Ioc container on every access rather than stored.
        /// </summary>
        private ISyncErrorPipeService _pipeService => Ioc.Default.GetRequiredService<ISyncErrorPipeService>();

        [ObservableProperty]
        private string fileName = string.Empty;

        [ObservableProperty]
        private string description = string.Empty;

        [ObservableProperty]
        private string helperUrl = string.Empty;

        [ObservableProperty]
        private string key = string.Empty;

        [ObservableProperty]
        private bool isDirectory = false;

        public SyncFailItemViewModel() { }

        public SyncFailItemViewModel(string key, string fileName, string description, string helperUrl = "", bool isDirectory = false)
        {
            // Assigning the backing fields directly sets the initial values without raising
            // PropertyChanged.
            this.key = key;
            this.fileName = fileName;
            this.description = description;
            this.helperUrl = helperUrl;
            this.isDirectory = isDirectory;
        }

        [RelayCommand]
        private void OpenHelperUrl()
        {
            Ioc.Default.GetRequiredService<INavigateService>().NavigateTo(this.HelperUrl);
            // After navigating to HelperUrl, it records a help-click event with the logger.
            Ioc.Default.GetRequiredService<ILoggerService>().NLOGEvent("syncfailedlist", "failed", "help");
        }

        [RelayCommand]
        private void LocaleLocalFile()
        {
            _pipeService.LocaleLocalFile(this.Key);
        }
    }
}
