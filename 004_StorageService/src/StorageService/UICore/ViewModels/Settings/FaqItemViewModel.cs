/*
 * Holds one FAQ entry's id, question text and link as observable properties, and exposes an
 * OpenLink command that passes the link to the navigation service from the default service
 * container. An empty or null link makes the command do nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using StorageService.UICore.Services;

namespace StorageService.UICore.ViewModels.Settings
{
    public partial class FaqItemViewModel : BaseViewModel
    {
        /// <summary>
        /// The service is looked up from the container on every access, and GetRequiredService
        /// throws when none is registered.
        /// </summary>
        private static INavigateService _navigateService
            => Ioc.Default.GetRequiredService<INavigateService>();

        [ObservableProperty]
        private string id = string.Empty;

        [ObservableProperty]
        private string question = string.Empty;

        [ObservableProperty]
        private string url = string.Empty;

        public FaqItemViewModel() { }

        public FaqItemViewModel(string id, string question, string url)
        {
            Id = id;
            Question = question;
            Url = url;
        }

        [RelayCommand]
        private void OpenLink()
        {
            if (string.IsNullOrEmpty(Url))
            {
                return;
            }

            _navigateService?.NavigateTo(Url);
        }
    }
}
