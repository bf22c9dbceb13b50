using System.Collections.Generic;

namespace StorageService.UICore.Models.Settings
{
    /// <summary>
    /// A single boolean setting, identified by its SettingType string.
    /// </summary>
    public class SettingModels
    {
        public bool Value {  get; set; }
        public string SettingType { get; set; } = string.Empty;
    }

    /// <summary>
    /// Items is not initialized here and may be null until assigned.
    /// </summary>
    public class FaqLinksModel
    {
        public List<FaqLinkItem> Items { get; set; }
    }

    /// <summary>
    /// One FAQ entry: QuestionKey is a resource key for the question text, Url the page it opens.
    /// </summary>
    public class FaqLinkItem
    {
        public string Id { get; set; } = string.Empty;
        public string QuestionKey { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
    }
}
