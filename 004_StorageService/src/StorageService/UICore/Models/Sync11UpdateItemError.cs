/*
 * Records a failed sync item update with its error message and both the local and cloud paths.
 */
namespace StorageService.UICore.Models
{
    public class Sync11UpdateItemError
    {
        public string? errorMsg { get; set; }
        public string? computerSyncPath { get; set; }
        public string? cloudSyncPath { get; set; }

        /// <summary>
        /// True when any of the three strings is null or empty, so an entry needs all three filled
        /// to count as valid.
        /// </summary>
        public bool IsInvalid()
        {
            return string.IsNullOrEmpty(errorMsg) || string.IsNullOrEmpty(computerSyncPath) || string.IsNullOrEmpty(cloudSyncPath);
        }
    }
}
