/*
 * Keeps the user name and password typed into an authentication window, plus the visibility of the
 * password field's placeholder, as properties that raise change notifications for binding.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace StorageService.UICore.ViewModels.Settings
{
    /// <summary>
    /// Authentication 用のViewModel
    /// </summary>
    public partial class AuthenticationWindowViewModel : ObservableObject
    {
        #region ALL Properties

        // User
        [ObservableProperty]
        private string user;
        // Password
        [ObservableProperty]
        private string password;

        private Visibility isPlaceHolderVisble;

        /// <summary>
        /// パスワード TextBox の Watermark
        /// </summary>
        public Visibility IsPlaceHolderVisble
        {
            get { return isPlaceHolderVisble; }
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set { SetProperty(ref isPlaceHolderVisble, value); }
        }
        #endregion

    }
}
