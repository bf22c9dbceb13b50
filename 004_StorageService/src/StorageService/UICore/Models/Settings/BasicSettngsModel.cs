/*
 * A plain settings holder with four behaviour flags, a flag controlling whether auto-login is
 * shown, and drive name and letter strings that start empty rather than null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
namespace StorageService.UICore.Models.Settings
{
    public class BasicSettngsModel 
    {
        public bool IsAutoLogin { get; set; }
        public bool IsAutoStartUp { get; set; }
        public bool IsAutoLogout { get; set; }
        public bool IsUserVirtualDrive { get; set; }

        public bool ShowAutoLogin { get; set; }

        public string DriveName { get; set; } = string.Empty; // 네트워크 드라이브 이름
        public string DriveLetter { get; set; } = string.Empty; // 가상 드라이브 문자
    }
}
