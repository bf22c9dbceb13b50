/*
 * Sends sync-failure and sync-conflict commands over the pipe as one-way notifications, each
 * through a new PipeManager. Payloads are passed as already-serialized JSON strings or raw keys,
 * not model objects, so the payload shape differs per action. List requests carry a count limit,
 * and removal requests carry keys.
 */
using StorageService.UICore.Comm;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.ViewModels.Settings;
using System.Collections.Generic;
using System.Text.Json;

namespace Services.PipeService
{
    public class SyncErrorPipeService : ISyncErrorPipeService
    {
        public void GetSyncFailList(int limit)
        {
            var data = new
            {
                count = limit
            };
            // With limit 20 the payload is the string {"count":20}; GetSyncConflictList builds the
            // same shape.
            var str = JsonSerializer.Serialize(data);

            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("getSyncFailList", str);
        }

        public void RemoveAllSyncFailList(List<string> keyList)
        {
            string str = JsonSerializer.Serialize(keyList);

            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("removeAllSyncFailList", str);
        }

        public void RemoveSyncFailItem(string key)
        {
            
            var pipeManager = new PipeManager();
            // A single key is wrapped in an array, so key "k1" is sent as ["k1"], matching the
            // list format of RemoveAllSyncFailList.
            var jsonStr = JsonSerializer.Serialize(new string[] { key });
            pipeManager.Notify<object>("removeSyncFailItem", jsonStr);
        }
        public void RetrySyncFailItems()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("retrySyncFailItems", null);
        }

        public void LocaleLocalFile(string key)
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("localeLocalFile", key);
        }

        public void GetSyncConflictList(int limit)
        {
            var data = new
            {
                count = limit
            };
            var str = JsonSerializer.Serialize(data);

            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("getSyncConflictList", str);
        }

        public void RemoveSyncConflictItem(string key)
        {
            var pipeManager = new PipeManager();
            // Here the key goes unwrapped, unlike RemoveSyncFailItem, as does LocaleLocalFile's
            // key.
            pipeManager.Notify<object>("removeSyncConflictItem", key);
        }

        public void RemoveAllSyncConflictList()
        {
            var pipeManager = new PipeManager();
            pipeManager.Notify<object>("removeAllSyncConflictList", null);
        }
    }
}
