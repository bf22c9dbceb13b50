/*
 * Declares fail and conflict list calls, all void; removing all fail items takes a key list, but
 * removing all conflicts takes none.
 */
namespace StorageService.UICore.Services.Interface;

public interface ISyncErrorPipeService {
    void GetSyncFailList(int limit);
    void RemoveSyncFailItem(string key);
    void RemoveAllSyncFailList(List<string> keyList);
    void RetrySyncFailItems();
    void LocaleLocalFile(string key);
    void GetSyncConflictList(int limit);
    void RemoveSyncConflictItem(string key);
    void RemoveAllSyncConflictList();
}
