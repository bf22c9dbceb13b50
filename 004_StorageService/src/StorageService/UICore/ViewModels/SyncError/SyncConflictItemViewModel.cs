/*
 * Holds one sync conflict row for display: the file name, the two conflicting names and their
 * times as preformatted strings, plus a hidden key that the list view model uses to remove the
 * item and to detect duplicates. Each field is a generated observable property, so bound views
 * refresh on change.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace StorageService.UICore.ViewModels.SyncError
{
    /// <summary>
    /// 同期競合ViewModel
    /// </summary>
    public partial class SyncConflictItemViewModel : BaseViewModel
    {
        /// <summary>
        /// 表示項目
        /// </summary>
        [ObservableProperty]
        private string fileName = string.Empty;

        [ObservableProperty]
        private string oldFileName = string.Empty;

        [ObservableProperty]
        private string newFileName = string.Empty;

        [ObservableProperty]
        private string oldFileDate = string.Empty;

        [ObservableProperty]
        private string newFileDate = string.Empty;

        /// <summary>
        /// 非表示項目
        /// </summary>
        [ObservableProperty]
        private string key = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SyncConflictItemViewModel()
        {
        }

        /// <summary>
        /// Assigns the backing fields directly, so no change notifications are raised while the row
        /// is being built.
        /// </summary>
        public SyncConflictItemViewModel(string key, string fileName, string oldFileName, string newFileName, string oldFileDate, string newFileDate)
        {
            this.key = key;
            this.fileName = fileName;
            this.oldFileName = oldFileName;
            this.newFileName = newFileName;
            this.oldFileDate = oldFileDate;
            this.newFileDate = newFileDate;
        }
    }
}
