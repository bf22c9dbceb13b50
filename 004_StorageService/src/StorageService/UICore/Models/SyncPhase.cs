/*
 * Coarse sync stages, from Initial through Pending and Syncing to an ending.
 */
namespace StorageService.UICore.Models;

public enum SyncPhase
{
    Initial,
    Pending,
    Syncing,
    Done,
    Canceled,
    Failed,
}
