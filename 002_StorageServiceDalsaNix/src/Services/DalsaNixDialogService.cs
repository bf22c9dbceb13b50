using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Win32;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Services;
using StorageService.UICore.ViewModels.Dialogs;
using StorageService.DalsaNix.Views;
using StorageService.DalsaNix.Views.Dialogs;
using StorageService.DalsaNix.Views.Progress;
using StorageService.DalsaNix.Views.Sendlog;
using StorageService.DalsaNix.Views.Settings;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace StorageService.DalsaNix.Services
{
    /// <summary>
    /// Shows the app's dialogs. A dialog is modal to its parent and answers true when the user
    /// confirms; a null parent leaves it ownerless, centred on the screen.
    /// </summary>
    class DalsaNixDialogService : IDialogService
    {
        /// <summary>
        /// Resolved on use, because GuiTestWindow creates this service directly.
        /// </summary>
        private static IWindowService WindowService => Ioc.Default.GetRequiredService<IWindowService>();

        public bool ShowModalDialog(BaseDialogViewModel viewModel, Window? parent = null)
        {
            return new ModelConfirmDialog(viewModel, parent).ShowDialog() == true;
        }

        public bool ShowCommonDialogWithTitleBar(BaseDialogViewModel viewModel, Window? parent = null)
        {
            return new CommonDialogWithTitleBar(viewModel, parent).ShowDialog() == true;
        }

        public bool ShowRedIconDialog(ErrorRedIconConfirmDialogViewModel viewModel, Window? parent = null)
        {
            return new ErrorRedIconConfirmDialog(viewModel, parent).ShowDialog() == true;
        }

        public bool ShowSyncSettingErrorDialog(SyncSettingsErrorDialogViewModel viewModel, Window? parent = null)
        {
            return new SyncSettingsErrorDialog(viewModel, parent).ShowDialog() == true;
        }

        public bool ShowSettingMainDlg(string title, string content = "", DialogStyle style = DialogStyle.UseBtnOk)
        {
            // Owned by the settings window once it has loaded, ownerless before.
            return ShowDlg(title, content, style, WindowService.GetSettingWindow());
        }

        public bool ShowDlg(string title, string content = "", DialogStyle style = DialogStyle.UseBtnOk, Window? parrent = null)
        {
            return ShowCommonDialogWithTitleBar(NewDialog(title, content, style), parrent);
        }

        public bool ShowAutoUnsyncAlert(string pcName, string remoteName, string cause, string deleteMsg)
        {
            var viewModel = new SyncSettingsErrorDialogViewModel();
            viewModel.setNecessaryData(pcName, remoteName, cause);
            // The removal question closes the reason lines, just above the buttons that answer it.
            viewModel.SeconContentList.Add(deleteMsg);
            return ShowSyncSettingErrorDialog(viewModel, WindowService.GetSettingWindow());
        }

        public Window? ShowProgressDialog(bool isShow, Window progressWindow, Window? parent = null)
        {
            // Modeless, so the caller can start the work it waits for; the caller hands the window
            // back with isShow false to close it.
            if (!isShow)
            {
                progressWindow?.Close();
                return null;
            }

            var window = progressWindow as ProgressWindow ?? Ioc.Default.GetRequiredService<ProgressWindow>();
            if (parent != null)
                window.SetOwnerWindow(parent);
            window.Show();
            return window;
        }

        public bool Confirm(string title, string content = "", Window? parent = null)
        {
            return ShowModalDialog(NewDialog(title, content, DialogStyle.UseBtnCancelOk), parent);
        }

        public bool ConfirmAndBlockWnd(string wndName, string title, string content = "", Window? parent = null)
        {
            var dialog = new ModelConfirmDialog(NewDialog(title, content, DialogStyle.UseBtnCancelOk), parent);
            // While the dialog is open, a request to show the named window raises the dialog
            // instead; the entry goes when the dialog closes.
            WindowService.AddBlockingWindow(wndName, dialog);
            try
            {
                return dialog.ShowDialog() == true;
            }
            finally
            {
                WindowService.RemoveBlockingWindow(wndName);
            }
        }

        public void Alert(string title, string content = "", Window? parent = null, bool hasCloseButton = true)
        {
            var viewModel = NewDialog(title, content, DialogStyle.UseBtnOk);
            viewModel.SetCloseBtnVisibility(hasCloseButton);
            ShowCommonDialogWithTitleBar(viewModel, parent);
        }

        public string ShowFolderPickerDlg(Window? parent, string startPath = "")
        {
            var dialog = new OpenFolderDialog { InitialDirectory = startPath };
            return dialog.ShowDialog(parent) == true ? dialog.FolderName : string.Empty;
        }

        public void ShowUpdateAlert(ErrorRedIconConfirmDialogViewModel viewModel, Window? parent = null)
        {
            // Shown without waiting, but it disables every other window and asks the engine to
            // block its own until it is closed or hidden.
            new ErrorRedIconConfirmDialog(viewModel, parent, true).Show();
        }

        public void NavigateProxySettingType(string type)
        {
            Ioc.Default.GetService<ConnectSettingsPage>()?.NavigatePage(type);
        }

        public (bool OK, string Id, string Password) ShowAuthenticationDlg(string username = "", string password = "", Window? parent = null)
        {
            var window = Ioc.Default.GetRequiredService<AuthenticationWindow>();
            window.Owner = parent;
            window.InitializeUsernamePassword(username, password);
            var isOk = window.ShowDialog() == true;
            return (isOk, window.GetUsername(), window.GetPassword());
        }

        public bool ShowMessageDlg(BaseDialogViewModel viewModel, bool doModal = false, IntPtr ownerHwnd = 0)
        {
            // The engine's dialogs: a span-coloured title gets the styled dialog, a red-icon model
            // its dialog, any other the common one.
            DalsaNixBaseDialog dialog = viewModel switch
            {
                StyleDialogViewModel styleViewModel => new StyleMessageDialog(styleViewModel),
                ErrorRedIconConfirmDialogViewModel redIconViewModel => new ErrorRedIconConfirmDialog(redIconViewModel, null, doModal),
                _ => new CommonDialogWithTitleBar(viewModel),
            };
            if (ownerHwnd != IntPtr.Zero)
                new WindowInteropHelper(dialog).Owner = ownerHwnd;

            // A modeless dialog answers through the view model's commands; the call returns false.
            if (doModal)
                return dialog.ShowDialog() == true;
            dialog.Show();
            return false;
        }

        public bool ShowSendlogMessageDlg(BaseDialogViewModel viewModel)
        {
            var sendlogWindow = Application.Current.Windows.OfType<SendlogWindow>().FirstOrDefault();
            return ShowCommonDialogWithTitleBar(viewModel, sendlogWindow);
        }

        public void ShowVirtualDriveDlg(Window? parent = null)
        {
            // Modal: the window's OK and Cancel set DialogResult, which only a dialog may.
            var window = Ioc.Default.GetRequiredService<VirtualDriveWindows>();
            if (parent != null)
                window.SetParent(parent);
            window.ShowDialog();
        }

        private static BaseDialogViewModel NewDialog(string title, string content, DialogStyle style)
        {
            return new BaseDialogViewModel(style) { TitleStr = title, ContentStr = content };
        }
    }
}
