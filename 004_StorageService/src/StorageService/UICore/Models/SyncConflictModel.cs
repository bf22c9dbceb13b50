using System.Collections.Generic;

namespace StorageService.UICore.Models
{
    /// <summary>
    /// One page of sync conflicts; Total is the engine's full count, which may exceed Items. Each
    /// item gives the two conflicting names and their dates as display strings.
    /// </summary>
    public class SyncConflictModel
    {
        public List<SyncConflictItemModel>? Items { get; set; }
        public int Total { get; set; }
    }

    public class SyncConflictItemModel
    {
        public string Key { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string Name1 { get; set; } = string.Empty;
        public string Name2 { get; set; } = string.Empty;
        public string Time1 { get; set; } = string.Empty;
        public string Time2 { get; set; } = string.Empty;
    }
}
