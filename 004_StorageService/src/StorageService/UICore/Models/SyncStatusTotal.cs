/*
 * Overall sync state: Done, Syncing, Paused or Fail.
 */
namespace StorageService.UICore.Models;

public enum SyncStatusTotal
{
    Done,
    Syncing,
    Paused,
    Fail
}
