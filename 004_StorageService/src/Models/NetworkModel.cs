/*
 * Wraps one boolean that System.Text.Json maps to the JSON name NetworkStatus.
 */
using System.Text.Json.Serialization;

namespace Models
{
    public class NetworkModel
    {
        [JsonPropertyName("NetworkStatus")]
        public bool NetworkStatus { get; set; }
    }
}
