/*
 * Per-item sync states in five groups: Pending, Syncing, Done, Canceled and Failed. Each group has
 * a generic value followed by operation-specific ones, and Done adds two deletion variants. Retry
 * and Unknown come last. Values are numbered implicitly, so inserting one shifts every later
 * number.
 */
namespace StorageService.UICore.Models;

public enum SyncStatus
{
    Pending,
    PendingDownload,
    PendingUpload,
    PendingRename,
    PendingMove,
    PendingCopy,
    PendingDelete,
    PendingConflictProcessing,

    Syncing,
    Downloading,
    Uploading,
    Renaming,
    Moving,
    Copying,
    Deleting,
    ConflictProcessing,

    Done,
    Downloaded,
    Uploaded,
    Renamed,
    Moved,
    Copied,
    Deleted,
    DeletedEncryptedFile,
    DeletedRestrictedFile,
    DoneConflictProcessing,

    Canceled,
    CanceledDownload,
    CanceledUpload,
    CanceledRename,
    CanceledMove,
    CanceledCopy,
    CanceledDelete,
    CanceledConflictProcessing,

    Failed,
    FailedDownload,
    FailedUpload,
    FailedRename,
    FailedMove,
    FailedCopy,
    FailedDelete,
    FailedConflictProcessing,

    Retry,
    Unknown
}
