/*
 * Settings page that sends a getLogInList notification through a new PipeManager each time it
 * loads. It also handles language changes from the combo box. A new language is written to
 * BasicSettingsViewModel.LanguageStr only after an OK-only alert dialog has been shown and has not
 * returned false.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.ViewModels.Settings;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels.Dialogs;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Models;
using System.Windows;
using System.Windows.Controls;
using StorageService.UICore.Properties;

namespace StorageService.DalsaNix.Views.Settings
{
    /// <summary>
    /// BasicSettingsPage.xaml 的交互逻辑
    /// </summary>
    public partial class BasicSettingsPage : Page
    {
        private BasicSettingsViewModel viewModel;
        private readonly IDialogService _dialogService;
        public BasicSettingsPage(BasicSettingsViewModel model, IDialogService dialogService)
        {
            DataContext = viewModel = model;
            InitializeComponent();
            Loaded += BasicSettingsPage_Loaded;
            _dialogService = dialogService;
        }

        private void BasicSettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            new PipeManager().Notify<object>("getLogInList", null);
        }

        private void SelectLanguageChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing the language that is already current only resyncs the combo text and stops.
            // This also covers the selection that this handler itself restores below.
            if (viewModel?.LanguageStr == cbLanguage.SelectedItem.ToString())
            {
                cbLanguage.Text = viewModel?.LanguageStr;
                return;
            }
            var dialog = new BaseDialogViewModel(DialogStyle.UseBtnOk)
            {
                TitleStr = StorageService.UICore.Properties.Resources.alert_set_language,
            };
            // Only an explicit false reverts the combo box. If _dialogService is null, the
            // comparison is false and the new language is applied without any dialog.
            if (_dialogService?.ShowCommonDialogWithTitleBar(dialog, Window.GetWindow(this)) == false)
            {
                cbLanguage.Text = viewModel?.LanguageStr;
                cbLanguage.SelectedItem = viewModel?.LanguageStr;
                return;
            }
            viewModel.LanguageStr = cbLanguage.SelectedItem.ToString();
        }
    }
}
