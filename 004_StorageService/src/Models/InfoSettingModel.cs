/*
 * Holds three byte counts as longs, two flags and a device id; the id starts empty and
 * UsePrivateDrive starts true.
 */
namespace Models
{
    public class InfoSettingModel
    {
        public long FreeBytes { get; set; }
        public long TotalBytes { get; set; }
        public long UsedBytes { get; set; }
        public bool UpgradeStatus { get; set; }
        public string DeviceId { get; set; } = string.Empty;
        public bool UsePrivateDrive { get; set; } = true;
    }
}
