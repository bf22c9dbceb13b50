/*
 * Sync states numbered 0 (Complete) to 5 (NoCfg) by declaration order.
 */
namespace StorageService.UICore.Models.Enum;
public enum SyncState {
    Complete,
    Failed,
    Pause,
    Inprogress,
    NoConnection,
    NoCfg
};
