/*
 * Backs a dialog for choosing the name and letter of a mounted virtual drive. The constructor asks
 * through a messenger request for the current drive info, keeps it as initial values, then lists
 * the drive letters that are free. Edits to either field set IsApplyEnable by comparing both
 * fields with those initial values. OK sends an update message carrying the current values and
 * closes the window with a true result; Cancel closes it with false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen.NLogger;
using StorageService.UICore.Models.Messages;
using StorageService.UICore.Models.Settings;
using StorageService.UICore.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace StorageService.UICore.ViewModels.Settings
{
    public partial class VirtualDriveViewModel : ObservableRecipient
    {
        private ObservableCollection<string> driveAvailibleLetter;
        public ObservableCollection<string> DriveAvailibleLetter
        {
            get
            {
                return driveAvailibleLetter;
            }
            set
            {
                driveAvailibleLetter = value;
                OnPropertyChanged();
            }
        }

        public ICommand CancelCommand { get; }
        public ICommand OkCommand { get; }

        private ILoggerService _loggerService => Ioc.Default.GetService<ILoggerService>();
        /// <summary>
        /// Initial values used by the change handlers to decide whether Apply is enabled; they stay
        /// empty when the request gets no response.
        /// </summary>
        private string initDriveLettter = string.Empty;
        private string initDriveName = string.Empty;

        [ObservableProperty]
        private string driveLetter = string.Empty;

        [ObservableProperty]
        private string driveName = string.Empty;

        [ObservableProperty]
        private bool? isApplyEnable = false;



        public VirtualDriveViewModel()
        {
            CancelCommand = new RelayCommand<object>(OnCloseClick);
            OkCommand = new RelayCommand<object>(OnOkClick);
            // Must run after GetDriveInfo, because the letter filter reads DriveLetter to keep the
            // current letter selectable.
            GetDriveInfo();
            GetAvilableDriveLetter();
        }

        private void GetAvilableDriveLetter()
        {
            DriveAvailibleLetter = new ObservableCollection<string>();
            // A drive whose name contains the current letter is dropped from the used set, so the
            // mounted drive's letter stays in the list. With no letter set, every drive counts as
            // used.
            var usedLetters = new HashSet<char>(
                DriveInfo.GetDrives()
                    .Where(d => DriveLetter.Length == 0 || !d.Name.Contains(DriveLetter))
                    .Select(d => d.Name[0])
            );
            // Letters are offered W to Z first, then D to V; A, B and C are never offered. Each
            // entry is formatted as the letter followed by a colon.
            var allLetters = "WXYZDEFGHIJKLMNOPQRSTUV".ToCharArray();

            foreach (var letter in allLetters)
            {
                if (!usedLetters.Contains(letter))
                {
                    DriveAvailibleLetter.Add($"{letter}:");
                }
            }
        }

        /// <summary>
        /// Nothing happens unless the command parameter is a Window.
        /// </summary>
        private void OnCloseClick(object parent)
        {
            if (parent != null)
            {
                Window window = parent as Window;
                if (window != null)
                {
                    window.DialogResult = false;
                    window.Close();
                }
            }
        }

        private void OnOkClick(object parent)
        {
            if (parent != null)
            {
                Window window = parent as Window;
                if (window != null)
                {
                    _loggerService?.NLOGEvent("mountset", "confirm", "save");
                    VirtualDriveInfo info = new VirtualDriveInfo(DriveName, DriveLetter);
                    // The update is sent before the window closes, and the values are passed on
                    // without any checks here.
                    WeakReferenceMessenger.Default.Send(new VirtualDriveUpdateMessages(info));
                    window.DialogResult = true;
                    window.Close();
                }
            }
        }

        private void GetDriveInfo()
        {
            // HasReceivedResponse is checked before Response is read, because no recipient may
            // have replied to the request.
            var message = WeakReferenceMessenger.Default.Send<GetVirtualDriveInfoMessages>();
            if (message != null && message.HasReceivedResponse)
            {
                VirtualDriveInfo driveInfo = message.Response;
                initDriveName = driveInfo.DriveName;
                initDriveLettter = driveInfo.DriveLetter;
                // update UI
                DriveLetter = initDriveLettter;
                DriveName = initDriveName;
            }
        }

        /// <summary>
        /// Apply is enabled while either field differs from its first value, so editing one field
        /// back does not disable Apply while the other still differs.
        /// </summary>
        partial void OnDriveLetterChanged(string oldValue, string newValue)
        {
            // A null letter counts as unchanged. Example: initial "Z:" with the name untouched;
            // choosing "Y:" enables Apply, and choosing "Z:" again disables it.
            if ((newValue != null && !newValue.Equals(initDriveLettter)) || DriveName != initDriveName)
            {
                IsApplyEnable = true;
            }
            else
            {
                IsApplyEnable = false;
            }
        }
        /// <summary>
        /// Mirror of the letter handler, with the roles of the name and the letter swapped.
        /// </summary>
        partial void OnDriveNameChanged(string oldValue, string newValue)
        {
            if ((newValue != null && !newValue.Equals(initDriveName)) || DriveLetter != initDriveLettter)
            {
                IsApplyEnable = true;
            }
            else
            {
                IsApplyEnable = false;
            }
        }
    }
}
