namespace StorageService.UICore.Models.Settings
{
    /// <summary>
    /// Name and letter of the virtual drive, as sent over the pipe and between the drive settings.
    /// </summary>
    public class VirtualDriveInfo
    {
        public VirtualDriveInfo(string driveName, string driveLetter)
        {
            DriveName = driveName;
            DriveLetter = driveLetter;
        }

        public string DriveName { get; set; }
        public string DriveLetter { get; set; }
    }
}
