/*
 * Hosts a username and password prompt bound to an AuthenticationWindowViewModel. Callers fill the
 * fields with InitializeUsernamePassword, show the window with ShowDialog, then read GetUsername
 * and GetPassword after it returns. The OK button, or Enter in the password box, sets DialogResult
 * to true and closes the window, and Cancel sets it to false. The view model is both the
 * DataContext and the switch for the password placeholder.
 */
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels.Settings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StorageService.DalsaNix.Views.Settings
{
    /// <summary>
    /// AuthenticationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuthenticationWindow : DalsaNixWindowBase
    {
        private AuthenticationWindowViewModel viewModel;
        public AuthenticationWindow(AuthenticationWindowViewModel data)
        {
            // The view model is assigned before InitializeComponent, so bindings created while the
            // markup loads already have their source.
            DataContext = viewModel = data;
            InitializeComponent();
            PreferClose = true;
            Loaded += AuthenticationWindow_Loaded;
        }
        private void AuthenticationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (null == Owner)
            {
                // This runs only when no owner has been set by the time the window has loaded.
                WindowUtility.SetModelessWindow(this);
            }
        }
        public bool? ShowDialog()
        {
            if (Owner == null)
            {
                // The responsive style is applied only to ownerless windows, and only when the OS
                // build number is 22000 or higher.
                var style = (Style)Application.Current.FindResource("ResponsiveWindow");
                if (style != null && Environment.OSVersion.Version.Build >= 22000)
                {
                    this.Style = style;
                }
            }
            return base.ShowDialog();
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any text in the password box hides the placeholder, and clearing the box shows it
            // again.
            if (string.Empty != InputPwd.Password)
            {
                viewModel.IsPlaceHolderVisble = Visibility.Collapsed;
            }
            else
            {
                viewModel.IsPlaceHolderVisble = Visibility.Visible;
            }
        }
        public string GetUsername()
        {
            return InputUser.Text;
        }
        public string GetPassword()
        {
            return InputPwd.Password;
        }
        public void InitializeUsernamePassword(string username, string password)
        {
            InputUser.Text = username;
            InputPwd.Password = password;
        }

        private void InputPwd_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter confirms the same way the OK button does, but only when the event comes
                // from a PasswordBox.
                if (sender is PasswordBox passwordBox)
                {
                    DialogResult = true;
                    Close();
                }
            }
        }
    }
}
