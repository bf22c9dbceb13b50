using System.Collections.Generic;

namespace StorageService.UICore.Models
{
    /// <summary>
    /// One page of failed sync items; Total is the engine's full count, which may exceed Items.
    /// </summary>
    public class SyncFailModel
    {
        public List<SyncFailItemModel>? Items { get; set; }
        public int Total { get; set; }
    }

    public class SyncFailItemModel
    {
        public string Key { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Link { get; set; } = string.Empty;
        public bool IsDirectory { get; set; }
    }
}
