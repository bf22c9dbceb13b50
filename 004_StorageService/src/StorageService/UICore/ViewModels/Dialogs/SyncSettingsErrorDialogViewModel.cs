/*
 * Backs the dialog shown when sync settings are lifted, and lays its text out in three string
 * lists: first, second and below. setNecessaryData builds the title and every line from localized
 * resources plus the names and cause passed in. The Set methods instead replace whole lists.
 */
using System.Collections.ObjectModel;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Properties;

namespace StorageService.UICore.ViewModels.Dialogs
{
    public class SyncSettingsErrorDialogViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// The lists start empty rather than null, so setNecessaryData can add to them at once; the
        /// ?. there covers a setter having assigned null.
        /// </summary>
        private ObservableCollection<string> firstContentList = new ObservableCollection<string>();
        public ObservableCollection<string> FirstContentList
        {
            get
            {
                return firstContentList;
            }
            set
            {
                firstContentList = value;
                OnPropertyChanged(nameof(FirstContentList));
            }
        }

        private ObservableCollection<string> seconContentList = new ObservableCollection<string>();
        public ObservableCollection<string> SeconContentList
        {
            get
            {
                return seconContentList;
            }
            set
            {
                seconContentList = value;
                OnPropertyChanged(nameof(SeconContentList));
            }
        }

        private ObservableCollection<string> bellowContentList = new ObservableCollection<string>();
        public ObservableCollection<string> BellowContentList
        {
            get
            {
                return bellowContentList;
            }
            set
            {
                bellowContentList = value;
                OnPropertyChanged(nameof(BellowContentList));
            }
        }

        /// <summary>
        /// These hold the composed lines and are written and read only in setNecessaryData.
        /// </summary>
        private string pcFileName { get; set; } = string.Empty;
        private string remoteFileName { get; set; } = string.Empty;
        private string disableCause { get; set; } = string.Empty;

        public SyncSettingsErrorDialogViewModel(DialogStyle style = DialogStyle.UseBtnCancelOk) : base(style)
        { }

        public void SetTitle(string title)
        {
            TitleStr = title;
        }

        public void SetFirstContent(ObservableCollection<string> contents)
        {
            FirstContentList = contents;
        }

        public void SetSecondContent(ObservableCollection<string> contents)
        {
            SeconContentList = contents;
        }

        public void SetBelowContent(ObservableCollection<string> contents)
        {
            BellowContentList = contents;
        }

        /// <summary>
        /// Appends to the current lists without clearing them, so a second call repeats every line,
        /// and lists passed to the Set methods get these lines added to them.
        /// </summary>
        public void setNecessaryData(string pcName, string remoteName, string cause)
        {
            // "$A$" in the resource string is replaced by the name, taken as plain text.
            pcFileName = Resources.alert_lift_sync_2.Replace("$A$", pcName);
            remoteFileName = Resources.alert_lift_sync_3.Replace("$A$", remoteName);
            // The cause follows the resource label after a single space.
            disableCause = string.Format("{0} {1}", Resources.alert_lift_sync_4, cause);

            // Setting the title fires the base class hook, which does nothing in this class.
            TitleStr = Resources.alert_lift_sync_1;
            FirstContentList?.Add(pcFileName);
            FirstContentList?.Add(remoteFileName);

            SeconContentList?.Add(disableCause);
            SeconContentList?.Add(Resources.alert_lift_sync_5);

            BellowContentList?.Add(Resources.alert_lift_sync_7);
            BellowContentList?.Add(Resources.alert_lift_sync_8);
            BellowContentList?.Add(Resources.alert_lift_sync_9);
        }

    }
}
