/*
 * Two booleans that System.Text.Json maps to JSON properties of the same names.
 */
using System.Text.Json.Serialization;

namespace Models
{
    public class TraySettingContextMenuModel
    {
        [JsonPropertyName("IsSyncStop")]
        public bool IsSyncStop { get; set; }

        [JsonPropertyName("HaveActiveSyncFolder")]
        public bool HaveActiveSyncFolder { get; set; }
    }
}
