/*
 * Backs the dialog that pairs a local folder with a remote folder, and also shows an existing
 * pairing in review mode. The local folder comes from a picker loop checked by the sync pipe
 * service, and the remote fields are set through UpdateRemoteFolder. Confirm checks both paths,
 * sends the add request on a background task and appends the new item to Sync11ViewModel's list.
 * On failure it alerts and clears only the rejected fields. Cancel and the window's Closing event
 * share one check that asks before discarding entered data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CalriRen.NLogger;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Properties;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels.Settings.Sync11;
using System.Windows;
using System.ComponentModel;

namespace StorageService.UICore.ViewModels.Settings.Sync11
{
    public partial class Sync11AddViewModel : BaseViewModel
    {
        private readonly ILoggerService _loggerService;

        [ObservableProperty]
        private string header2 = "";

        [ObservableProperty]
        private string content2 = "";

        [ObservableProperty]
        private string description1 = string.Empty;

        [ObservableProperty]
        private string description2 = string.Empty;

        [ObservableProperty]
        private string folderLocal = "";

        [ObservableProperty]
        private string pathLocal = "";

        [ObservableProperty]
        private string folderRemote = "";

        [ObservableProperty]
        private string pathRemote = "";

        [ObservableProperty]
        private bool isAddMode = true;

        /// <summary>
        /// Keeps the local path that Confirm rejected, so the next picker opens there if the
        /// directory still exists. ResetData clears it.
        /// </summary>
        private string cacheLocalPathIfValidateError { get; set; } = string.Empty;

        /// <summary>
        /// Last-resort start folder for the picker, used when neither PathLocal nor the cached
        /// rejected path applies.
        /// </summary>
        public string PrevSelectPath { get; set; } = string.Empty;

        /// <summary>
        /// Both delegates are invoked null-conditionally, so an unset delegate makes closing a
        /// no-op and passes a null owner window to dialogs.
        /// </summary>
        public Action CloseWindowDelegate { get; set; }
        public Func<Window> GetWindowDelegate { get; set; }

        public string Description3 { get => Properties.Resources.alert_add_mapping_sub_3; }

        /// <summary>
        /// Resolved from the container on each access, as are the dialog and pipe services below.
        /// </summary>
        private Sync11ViewModel sync11Main => Ioc.Default.GetRequiredService<Sync11ViewModel>();
        private Sync11ItemViewModel reviewItem { get; set; }
        private IDialogService dialogService { get => Ioc.Default.GetRequiredService<IDialogService>(); }
        private ISync11PipeService _pipeService { get => Ioc.Default.GetRequiredService<ISync11PipeService>(); }


        public Sync11AddViewModel(ILoggerService loggerService)
        {
            _loggerService = loggerService;
            // Only when the resource text splits into at least two lines are the descriptions
            // filled; lines past the second are ignored, and otherwise both stay empty.
            var arrSub2 = Resources.alert_add_mapping_sub_2.Split('\n');
            if (arrSub2.Length > 1)
            {
                Description1 = arrSub2[0].Trim();
                Description2 = arrSub2[1].Trim();
            }
        }

        [RelayCommand]
        private void SelectLocalFolder()
        {
            _loggerService.NLOGEvent("add.folder", "select", "selectlocal");
            // Start folder precedence is the current PathLocal, then the cached rejected path if
            // it still exists, then PrevSelectPath.
            var defaultSelectFldPath = PrevSelectPath;
            if (!string.IsNullOrEmpty(PathLocal))
            {
                defaultSelectFldPath = PathLocal;
            }
            else if (!string.IsNullOrEmpty(cacheLocalPathIfValidateError)
                && System.IO.Directory.Exists(cacheLocalPathIfValidateError))
            {
                defaultSelectFldPath = cacheLocalPathIfValidateError;
            }
            // Reopens the picker after every error, starting at the folder just tried, until a
            // valid folder is accepted or the user cancels.
            while (true)
            {
                var mainWnd = GetWindowDelegate?.Invoke();
                var fldPath = dialogService.ShowFolderPickerDlg(mainWnd, defaultSelectFldPath);

                // An empty or whitespace result means the picker was cancelled, and the existing
                // fields are left unchanged.
                if (string.IsNullOrWhiteSpace(fldPath))
                {
                    break;
                }
                defaultSelectFldPath = fldPath;

                var validateResult = _pipeService.ValidateLocalPath(fldPath);
                // The pipe returns "ok" on success; any other value is treated as a resource key,
                // and the raw text is shown if no resource matches.
                if (string.Equals(validateResult, "ok"))
                {
                    string folderName = System.IO.Path.GetFileName(fldPath);
                    // GetFileName is empty for a drive root such as "C:\", so roots fall through
                    // to the common error. "D:\Docs" is accepted as folder "Docs".
                    if (!string.IsNullOrWhiteSpace(folderName))
                    {
                        FolderLocal = folderName;
                        PathLocal = fldPath;
                        break;
                    }

                    dialogService.ShowDlg(Resources.alert_select_fld_commonerror,
                        "", DialogStyle.UseBtnOk, mainWnd);
                }
                else
                {
                    var errorMessage = Resources.ResourceManager.GetString(validateResult, Resources.Culture) ?? validateResult;
                    dialogService.ShowDlg(errorMessage, "", DialogStyle.UseBtnOk, mainWnd);
                }
            }
        }

        [RelayCommand]
        private void SelectRemoteFolder()
        {
            _loggerService.NLOGEvent("add.folder", "select", "selecserver");
            var windowService = Ioc.Default.GetRequiredService<IWindowService>();
            var mainWnd = GetWindowDelegate?.Invoke();

            // Opens the remote picker with an empty start path; this method does not read its
            // result.
            windowService?.ShowSync11SelectFolderDlg(mainWnd, "");
        }

        [RelayCommand]
        private void OnConfirm()
        {
            // In review mode nothing is validated or sent; Confirm just clears the fields,
            // restores add mode and closes.
            if (!IsAddMode)
            {
                ResetData();
                IsAddMode = true;
                CloseWindowDelegate?.Invoke();
                return;
            }
            var validateResult = _pipeService.IsPathValid(PathLocal, PathRemote);
            List<string> errors = new List<string>();
            // Bit flags for the rejected side: 1 for the server path, 2 for the local path, 3 for
            // both.
            int wrongType = 0;
            if (!string.Equals(validateResult.serverPathError, "ok"))
            {
                wrongType |= 1;
                errors.Add(validateResult.serverPathError);
            }

            if (!string.Equals(validateResult.localPathError, "ok"))
            {
                wrongType |= 2;
                // The local error is listed only if it differs from the server error by key and by
                // localized text, so identical messages show once. That is how a single error can
                // still carry wrongType 3.
                if (!string.Equals(validateResult.localPathError, validateResult.serverPathError)
                    && Resources.ResourceManager.GetString(validateResult.localPathError) !=
                    Resources.ResourceManager.GetString(validateResult.serverPathError))
                {
                    errors.Add(validateResult.localPathError);
                }
            }

            if (!errors.Any())
            {
                // The pipe call is not awaited, so the list entry below is added before the server
                // side confirms the pairing. The paths are copied first, because ResetData below
                // may clear them before the task runs.
                string pathLocal = PathLocal, pathRemote = PathRemote;
                Task.Run(() =>
                {
                    _pipeService.AddSyncItem(pathLocal, pathRemote);
                });
                // The new row is built from the current fields before ResetData clears them.
                var syncItem = new Sync11ItemViewModel(FolderLocal, PathLocal, FolderRemote, PathRemote, false, true, false, "");
                sync11Main.AddSyncItem(syncItem);
                ResetData();
                CloseWindowDelegate?.Invoke();
            }
            else
            {
                var mainWnd = GetWindowDelegate?.Invoke();
                // With one message, the fields cleared follow the flags. Example: both paths
                // rejected with the same text gives wrongType 3, one alert, and all four fields
                // cleared.
                if (errors.Count == 1)
                {
                    dialogService.Alert(Resources.ResourceManager.GetString(errors[0], Resources.Culture), "", mainWnd, true);
                    if (wrongType == 1)
                    {
                        PathRemote = "";
                        FolderRemote = "";
                    }
                    else if (wrongType == 2)
                    {
                        cacheLocalPathIfValidateError = PathLocal;
                        PathLocal = "";
                        FolderLocal = "";
                    }
                    else if (wrongType == 3)
                    {
                        cacheLocalPathIfValidateError = PathLocal;

                        PathLocal = "";
                        FolderLocal = "";
                        PathRemote = "";
                        FolderRemote = "";
                    }
                }
                else if (errors.Count == 2)
                {
                    dialogService.Alert(Resources.ResourceManager.GetString(errors[0], Resources.Culture), "", mainWnd, true);
                    PathRemote = "";
                    FolderRemote = "";
                    dialogService.Alert(Resources.ResourceManager.GetString(errors[1], Resources.Culture), "", mainWnd, true);

                    cacheLocalPathIfValidateError = PathLocal;
                    PathLocal = "";
                    FolderLocal = "";
                }
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            // A declined prompt keeps the dialog open with its data intact.
            if (IsCancelClosing()) return;
            ResetData();
            CloseWindowDelegate?.Invoke();
        }

        /// <summary>
        /// Switches to review mode, so Confirm only closes, and copies the item's four fields for
        /// display.
        /// </summary>
        public virtual void ReviewItem(Sync11ItemViewModel item)
        {
            reviewItem = item;
            IsAddMode = false;
            FolderLocal = reviewItem.FolderLocal;
            PathLocal = reviewItem.PathLocal;
            FolderRemote = reviewItem.FolderRemote;
            PathRemote = reviewItem.PathRemote;
        }

        /// <summary>
        /// Does not touch IsAddMode; callers restore it separately.
        /// </summary>
        public void ResetData()
        {
            FolderLocal = "";
            PathLocal = "";
            FolderRemote = "";
            PathRemote = "";
            cacheLocalPathIfValidateError = "";
        }

        public virtual void UpdateRemoteFolder(string folderName, string folderPath)
        {
            FolderRemote = folderName;
            PathRemote = folderPath;
        }

        private bool IsCancelClosing()
        {
            // In add mode, the prompt appears only when at least one field holds data; an empty
            // form closes without asking.
            if (IsAddMode)
            {
                if (!string.IsNullOrEmpty(FolderLocal)
                    || !string.IsNullOrEmpty(PathLocal)
                    || !string.IsNullOrEmpty(FolderRemote)
                    || !string.IsNullOrEmpty(PathRemote))
                {
                    var mainWnd = GetWindowDelegate?.Invoke();
                    if (!dialogService.ShowDlg(Resources.alert_mapping_cancel, "", DialogStyle.UseBtnCancelOk, mainWnd))
                    {
                        return true;
                    }
                }
            }
            // Leaving review mode here means the next opening starts in add mode.
            if (!IsAddMode)
            {
                IsAddMode = true;
            }

            return false;
        }

        /// <summary>
        /// Setting e.Cancel keeps the window open. Because Cancel and Confirm reset the fields
        /// before calling CloseWindowDelegate, a closing check that runs afterwards finds an empty
        /// form and does not prompt again.
        /// </summary>
        public void ContainerWnd_Closing(object sender, CancelEventArgs e)
        {
            if (IsCancelClosing())
            {
                e.Cancel = true;
                return;
            }
            ResetData();
        }
    }
}
