/*
 * Three independent on/off switches, all false until set, with no logic.
 */
namespace Models
{
    public class FileInfoSettingModel
    {
        public bool FileUpdateNoti { get; set; }
        public bool LockUnlockNoti { get; set; }
        public bool InviteMemberNoti { get; set; }
    }
}
