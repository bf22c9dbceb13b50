/*
 * Backs the three file-notification checkboxes. Each property setter acts only when the value
 * actually changes: it logs a UI event and sends all three current values together to the settings
 * pipe service. Refresh reads the stored setting from the pipe service, writes the backing fields
 * directly so that loading does not echo the values back, and then raises change notifications for
 * the bindings. Refresh runs on the UI thread whenever an AccountDataModel message arrives with a
 * non-empty email.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CalriRen.NLogger;
using StorageService.UICore.Models;
using StorageService.UICore.Properties;
using StorageService.UICore.Services.Interface;
using Models;
using System.Runtime.CompilerServices;
using System.Windows;

namespace StorageService.UICore.ViewModels.Settings
{
    public partial class FileNotiSettingViewModel : BaseViewModel
    {
        #region private properties
        /// <summary>
        /// Both services are resolved on every access, and GetRequiredService throws if the service
        /// is not registered.
        /// </summary>
        private ILoggerService _loggerService => Ioc.Default.GetRequiredService<ILoggerService>();
        private ISettingPipeService _pipeService => Ioc.Default.GetRequiredService<ISettingPipeService>();
        #endregion

        #region public properties
        private bool fileUpdateNoti = false;
        /// <summary> 更新通知
        /// </summary>
        public bool FileUpdateNoti
        {
            get => fileUpdateNoti;

            set
            {
                // SetProperty returns false when the value is unchanged, so assigning the same
                // value again neither logs nor sends.
                if(SetProperty(ref fileUpdateNoti, value))
                {
                    _loggerService.NLOGEvent("noti", "check", "notiupdate");
                    // The whole setting is sent, not just this flag, so the receiver always gets
                    // all three values at once.
                    SendFileNotiSetting();
                }
            }
        }

        private bool lockUnlockNoti = false;
        /// <summary> 锁定通知
        /// </summary>
        public bool LockUnlockNoti
        {
            get => lockUnlockNoti;

            set
            {
                if(SetProperty(ref lockUnlockNoti, value))
                {
                    _loggerService.NLOGEvent("noti", "check", "notilock");                    
                    SendFileNotiSetting();
                }
            }
        }

        private bool inviteMemberNoti = false;
        /// <summary> 邀请参加通知
        /// </summary>
        public bool InviteMemberNoti
        {
            get => inviteMemberNoti;

            set
            {
                if(SetProperty(ref inviteMemberNoti, value))
                {
                    _loggerService.NLOGEvent("noti", "check", "notiinvite");
                    SendFileNotiSetting();
                }
            }
        }

        [ObservableProperty]
        private string titleFileNoti = Resources.hybrid_noti_filenoti;

        [ObservableProperty]
        private string checkboxFileUpdateNoti = Resources.hybrid_noti_uploadinfo;

        [ObservableProperty]
        private string checkboxLockUnlockNoti = Resources.hybrid_noti_lockinfo;

        [ObservableProperty]
        private string checkboxInviteMemberNoti = Resources.SETTINGS_NOTI_INVITED;
        #endregion

        #region constructor

        public FileNotiSettingViewModel()
        {
            TitleFileNoti = Resources.hybrid_noti_filenoti;

            // Register for account info push.
            WeakReferenceMessenger.Default.Register<object, AccountDataModel>(this, OnAccountDataReceived);
        }

        private void OnAccountDataReceived(object recipient, AccountDataModel message)
        {
            // Refresh raises property changes for bound values, so it is queued on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // Only an exact empty string skips the refresh. A null Email is not equal to
                // string.Empty, so it still refreshes.
                if (message.Email != string.Empty)
                {
                    Refresh();
                }
            });
        }

        /// <summary>
        /// Refresh the settings with preference data maintained by settings manager
        /// </summary>
        public void Refresh()
        {
            _loggerService.Trace("FileNotiSettingVM.Refresh() start");
            // If the pipe returns null, the fields keep their current values, but the
            // notifications below are still raised.
            var newNotiSetting = _pipeService.GetFileNotiSetting();
            if (newNotiSetting != null)
            {
                // Writing the fields directly avoids the setters. Going through the properties
                // would log an event and send the setting back to the pipe service up to three
                // times.
                fileUpdateNoti = newNotiSetting.FileUpdateNoti;
                lockUnlockNoti = newNotiSetting.LockUnlockNoti;
                inviteMemberNoti = newNotiSetting.InviteMemberNoti;
            }

            _loggerService.Information($"FileNotiSettingVM.Refresh: {this.FileUpdateNoti} | {this.LockUnlockNoti} | {this.InviteMemberNoti}");
            // Writing the fields bypasses SetProperty, so without these calls the bindings would
            // keep showing the old values.
            OnPropertyChanged(nameof(FileUpdateNoti));
            OnPropertyChanged(nameof(LockUnlockNoti));
            OnPropertyChanged(nameof(InviteMemberNoti));
        }
        #endregion

        #region private methods
        /// <summary>
        /// Send binding data to server
        /// </summary>
        private void SendFileNotiSetting()
        {
            _loggerService.Information($"SendFileNotiSetting: {this.FileUpdateNoti} | {this.LockUnlockNoti} | {this.InviteMemberNoti}");
            // The model reads the current properties. When one checkbox changes, the other two are
            // sent with their last values.
            var notiSetting = new FileInfoSettingModel
            {
                FileUpdateNoti = FileUpdateNoti,
                LockUnlockNoti = LockUnlockNoti,
                InviteMemberNoti = InviteMemberNoti
            };
            _pipeService.SetFileNotiSetting(notiSetting);
        }
        #endregion
    }
}
