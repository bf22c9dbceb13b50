/*
 * Manual connection settings page that keeps its PasswordBox and ManuallySettingsViewModel.Pwd in
 * sync by hand. Pressing Enter in the password box runs the submit button's command.
 */
using StorageService.UICore.ViewModels.Settings;
using StorageService.DalsaNix.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace StorageService.DalsaNix.Views.Settings
{
    public partial class ManualSettingsPage : Page
    {
        private ManuallySettingsViewModel viewModel;
        public bool IsNavigating { get; set; }

        public ManualSettingsPage()
        {
            InitializeComponent();
            DataContext = viewModel = Ioc.Default.GetRequiredService<ManuallySettingsViewModel>();

            SelectedType.ItemsSource = viewModel.ComboBoxItems;
            // Setting Password raises PasswordChanged while the box has no keyboard focus. So the
            // handler only pulls Pwd back here and does not write to the view model.
            InputPwd.Password = viewModel.Pwd;
            viewModel.Initialize();
        }
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is not PasswordBox passwordBox) return;

            // What the user types flows to the view model. Changes made without keyboard focus are
            // overwritten with Pwd.
            if (passwordBox.IsKeyboardFocused)
            {
                viewModel.Pwd = passwordBox.Password;
            }
            else if (passwordBox.Password != viewModel.Pwd)
            {
                passwordBox.Password = viewModel.Pwd;
            }
        }

        private void InputPwd_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (BtnSubmit.IsEnabled && BtnSubmit.Command != null && BtnSubmit.Command.CanExecute(BtnSubmit.CommandParameter))
                {
                    BtnSubmit.Command.Execute(BtnSubmit.CommandParameter);
                }
            }
        }
    }
}
