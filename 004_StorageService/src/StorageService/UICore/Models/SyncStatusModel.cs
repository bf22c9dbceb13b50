/*
 * Pairs an overall sync status with the combined count of failures and conflicts.
 */
using System.Text.Json.Serialization;

namespace StorageService.UICore.Models
{
    internal class SyncStatusModel
    {
        public SyncStatusTotal Status { get; set; }
        public int FailAndConflictCount { get; set; }
    }
}
