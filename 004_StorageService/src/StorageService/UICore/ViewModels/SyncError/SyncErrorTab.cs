/*
 * Two sync error tabs: Fail is 0 and Conflict is 1.
 */
using StorageService.UICore.Models.Enum;

namespace StorageService.UICore.ViewModels.SyncError;

public enum SyncErrorTab {
    Fail,
    Conflict
};
