/*
 * Holds the personal-use flag and total and free byte counts for the tray window.
 */
namespace StorageService.UICore.Models
{
    public class TrayWindowModel
    {
        public bool UsePersonal { get; set; }
        public long TotalBytes { get; set; }
        public long FreeBytes { get; set; }
    }
}
