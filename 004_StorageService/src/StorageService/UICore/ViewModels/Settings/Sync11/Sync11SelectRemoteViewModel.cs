/*
 * Runs a dialog for choosing a remote folder from a tree, with the option of creating a new folder
 * through a placeholder node. Selection and placeholder state live in static members of
 * Sync11TreeFolderViewModel. This view model resets that state in its constructor and in InitData,
 * then reads it in its commands. Losing focus in the name text box records the typed name.
 * CreateFolder or Confirm turn that name into a folder, while Cancel or closing the window roll
 * back an uncommitted placeholder. Confirm validates the selected path through the pipe service,
 * hands the name and path to Sync11AddViewModel, and closes through the delegate.
 */
using System.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CalriRen.NLogger;
using StorageService.UICore.Common;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;

namespace StorageService.UICore.ViewModels.Settings.Sync11
{
    public partial class Sync11SelectRemoteViewModel : BaseViewModel
    {
        /// <summary>
        /// Both delegates are supplied by the window. If either is null, closing does nothing or
        /// dialogs get a null owner.
        /// </summary>
        public Action CloseWindowDelegate { get; set; }
        public Func<Window> GetWindowDelegate { get; set; }

        [ObservableProperty]
        private string header = "Select a DalsaNix folder to sync. The folder will be saved on your PC and synced in real time.";

        /// <summary>
        /// Holds the last name recorded by TextBoxIsLostFocus, which both CreateFolder and Confirm
        /// pass to AddFolder.
        /// </summary>
        private string newFolderName { get; set; } = string.Empty;
        public Sync11TreeFolderViewModel FolderTree { get; set; } = new Sync11TreeFolderViewModel("", "", false, true, "", true, false);

        private IDialogService dialogService => Ioc.Default.GetRequiredService<IDialogService>();
        private readonly ILoggerService _loggerService;
        private ISync11PipeService _pipeService => Ioc.Default.GetRequiredService<ISync11PipeService>();

        public Sync11SelectRemoteViewModel(ILoggerService loggerService)
        {
            _loggerService = loggerService;
            // The resource text replaces the field default, with each doubled line break collapsed
            // to one.
            Header = Properties.Resources.LW_select_fld_desc.Replace("\r\n\r\n", "\r\n"); // removing additional new line  created due to padding
            // OnError is static, so folder name errors go to whichever instance was constructed
            // last.
            Sync11TreeFolderViewModel.OnError = ShowFolderNameError;
            FolderTree.FolderName = Properties.Resources.mount_root;
            // Cleared so that pressing Confirm before any choice shows the no-selection alert.
            Sync11TreeFolderViewModel.IsSelectedNode = false;
        }

        [RelayCommand]
        private void CreateFolder()
        {
            _ = _loggerService.NLOGEvent("add.serv.folder", "add", "addnewfolder");

            // This command works in two steps. The first press adds a placeholder, and pressing
            // again while the placeholder is selected commits the recorded name.
            if (Sync11TreeFolderViewModel.SelectedNode != null && Sync11TreeFolderViewModel.SelectedNode.IsPlaceHolder)
            {
                //if placeholder node is selected, create name for new folder
                var folder = FolderTree.AddFolder(newFolderName);
                if (folder != null)
                {
                    folder.IsSelected = true;
                    Sync11TreeFolderViewModel.SelectedNode = folder;
                    // Clearing the lost-focus state here stops a later Cancel or window close from
                    // rolling back the created folder.
                    FolderTree.ResetLostFocusPlaceHolder();
                }
            }
            else
            {
                //if placeholder node is not selected, create a placeholder node
                FolderTree.AddPlaceHolder();
            }
        }


        [RelayCommand]
        private void Cancel()
        {
            // Any uncommitted placeholder is rolled back before the window closes.
            CancelTreeLostFocus();
            CloseWindowDelegate?.Invoke();
        }

        [RelayCommand]
        private void Confirm()
        {
            if (Sync11TreeFolderViewModel.SelectedNode != null && Sync11TreeFolderViewModel.SelectedNode.IsPlaceHolder)
            {
                var folder = FolderTree.AddFolder(newFolderName);
                // If creation fails, the dialog stays open and nothing is validated; the flag is
                // kept, so a later Cancel or close still settles the placeholder.
                if (folder == null) return;
                // The flag is cleared once the folder is created, so that closing the window
                // afterwards does not roll back the placeholder.
                Sync11TreeFolderViewModel.LostFocusPlaceHolder = false;
            }

            var win = GetWindowDelegate?.Invoke();

            if (Sync11TreeFolderViewModel.IsSelectedNode)
            {
                // A group folder cannot be chosen. The alert leaves the dialog open.
                if (FolderTree.IsGroupFolder())
                {
                    _ = dialogService.ShowDlg(Properties.Resources.alert_select_fld_root, "", DialogStyle.UseBtnOk, win);
                    return;
                }

                // No local path is given, and only the server result is checked. Any value other
                // than "ok" is used as a localized string key.
                var validateRes = _pipeService.IsPathValid("", FolderTree.GetSelectedPath());
                if (!string.Equals(validateRes.serverPathError, "ok"))
                {
                    _ = dialogService.ShowDlg(LocalizedString.GetString(validateRes.serverPathError), "", DialogStyle.UseBtnOk, win);
                    return;
                }

                Ioc.Default.GetRequiredService<Sync11AddViewModel>()?.UpdateRemoteFolder(FolderTree.GetSelectedFolderName(), FolderTree.GetSelectedPath());
                CloseWindowDelegate?.Invoke();
            }
            else
            {
                _ = dialogService.ShowDlg(Properties.Resources.alert_noselect_fld, "", DialogStyle.UseBtnOk, win);
            }
        }

        public virtual void TextBoxIsLostFocus(string folderName)
        {
            // For example, typing "Reports" and leaving the box sets the flag and stores "Reports"
            // in both names. Cancel then rolls it back, while Confirm commits it.
            Sync11TreeFolderViewModel.LostFocusPlaceHolder = true;
            Sync11TreeFolderViewModel.TemporaryName = folderName;
            newFolderName = folderName;
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Does the same rollback as Cancel. The close itself is never cancelled.
            CancelTreeLostFocus();
        }
        private void CancelTreeLostFocus()
        {
            // True only while typed text has left focus and no commit has cleared the flag since.
            if (Sync11TreeFolderViewModel.LostFocusPlaceHolder)
            {
                FolderTree.ResetLostFocusPlaceHolder();
                FolderTree.OnCancelButtonPress();
            }
        }
        public virtual void ShowFolderNameError(string msg)
        {
            var win = GetWindowDelegate?.Invoke();
            _ = dialogService.ShowDlg(msg, "", DialogStyle.UseBtnOk, win);
        }

        public virtual void InitData(string startPath = "")
        {
            // An empty start path keeps the tree's existing StartPath.
            if (!string.IsNullOrEmpty(startPath))
            {
                FolderTree.StartPath = startPath;
            }
            // Only SelectedNode is cleared here. IsSelectedNode is reset in the constructor.
            Sync11TreeFolderViewModel.SelectedNode = null;
            FolderTree.IsExpanded = true;
        }
    }
}
