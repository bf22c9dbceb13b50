/*
 * Carries total and completed item counts for sync progress.
 */
using System.Text.Json.Serialization;

namespace StorageService.UICore.Models
{
    internal class SyncProgressModel
    {
        public int TotalCount { get; set; }
        public int CompletedCount { get; set; }
    }
}
